using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace libFFWP
{
    /// <summary>
    /// Reads little-endian fields from a part [Start, End) of a package file; a field that runs
    /// past End throws EndOfStreamException.
    /// </summary>
    internal sealed class FFWPReader
    {
        private readonly byte[] buf;
        private readonly int Start;
        private int End;
        private int Pos;

        public FFWPReader(byte[] buf, int start, int end)
        {
            this.buf = buf;
            Start = start;
            End = end;
            Pos = start;
        }

        public bool AtEnd => Pos >= End;

        private int Next(long count)
        {
            if (count < 0 || count > End - Pos)
            {
                throw new EndOfStreamException();
            }
            int at = Pos;
            Pos += (int)count;
            return at;
        }

        public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(Next(2), 2));

        public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(buf.AsSpan(Next(4), 4));

        public ulong U64() => BinaryPrimitives.ReadUInt64LittleEndian(buf.AsSpan(Next(8), 8));

        public byte[] Bytes(long count) => buf.AsSpan(Next(count), (int)count).ToArray();

        public string Ascii(int count) => Encoding.ASCII.GetString(buf, Next(count), count);

        /// <summary>A string: u16 byte count, then UTF-8 bytes.</summary>
        public string Str()
        {
            int count = U16();
            return Encoding.UTF8.GetString(buf, Next(count), count);
        }

        /// <summary>Ends this part length bytes after its start.</summary>
        public void Limit(long length)
        {
            if (length < 0 || length > End - Start)
            {
                throw new EndOfStreamException();
            }
            End = Start + (int)length;
        }

        /// <summary>The next count bytes as a part of their own; this reader moves past them.</summary>
        public FFWPReader Take(long count)
        {
            int at = Next(count);
            return new FFWPReader(buf, at, Pos);
        }

        /// <summary>The bytes from here up to offset (from the start) as a part of their own.</summary>
        public FFWPReader UpTo(long offset) => Take(Start + offset - Pos);
    }
}
