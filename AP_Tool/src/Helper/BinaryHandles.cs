/*
 * Two plain structs, each pairing an open file stream or text writer with a free flag and a flush
 * counter.
 */
using System.IO;

namespace AP_Tool.Helper
{
    internal struct BinaryHandles
    {
        public bool is_free;
        public FileStream fs;
        public int flush_count;
    }

    internal struct FileHandles
    {
        public bool is_free;
        public StreamWriter wr;
        public int flush_count;
    }
}
