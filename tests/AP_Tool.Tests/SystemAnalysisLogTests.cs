/*
 * Each test drives a queued writer through the same call order: StartFileWriter, AddFileStream to
 * get a handle for a temp file, a burst of writes through that handle, then StopFileWriter, after
 * which the file on disk is read back. The binary test checks only the byte count, while the text
 * tests check the exact content and order. The last test removes the file stream while lines are
 * still queued and accepts any whole-line prefix. The assertions read the file right after
 * StopFileWriter returns, so they rely on every queued write having been written by then.
 */
using AP_Tool.Helper;

namespace AP_Tool.Tests;

/// <summary>
/// The system-analysis log is written through MultiThreadBinaryWriter and closed by
/// StopFileWriter at the end of the recording; MultiThreadFileWriter is its text counterpart.
/// </summary>
public class SystemAnalysisLogTests
{
    [Fact]
    public void StopWritesEveryQueuedBlockBeforeClosing()
    {
        // GetTempFileName creates the file empty, so its final length counts only what the writer
        // put there.
        string path = Path.GetTempFileName();
        try
        {
            MultiThreadBinaryWriter writer = new MultiThreadBinaryWriter();
            writer.StartFileWriter(1);
            int handle = writer.AddFileStream(path);
            for (int i = 0; i < 2000; i++)
                writer.WriteBytes(handle, new byte[100]);
            writer.StopFileWriter();

            // 2000 blocks of 100 bytes give 200000 bytes, so a dropped or repeated block changes
            // the length.
            Assert.Equal(200000, new FileInfo(path).Length);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void TextWriterStopWritesEveryQueuedLineBeforeClosing()
    {
        string path = Path.GetTempFileName();
        try
        {
            MultiThreadFileWriter writer = new MultiThreadFileWriter();
            writer.StartFileWriter(1);
            int handle = writer.AddFileStream(path);
            for (int i = 0; i < 2000; i++)
                writer.WriteLine(handle, $"{i}\n");
            writer.StopFileWriter();

            // The expected text is all 2000 numbered lines in the order they were queued, so a
            // lost, repeated or reordered line fails.
            Assert.Equal(string.Concat(Enumerable.Range(0, 2000).Select(i => $"{i}\n")), File.ReadAllText(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void TwoTextWritersEachWriteOnlyTheirOwnLines()
    {
        string first = Path.GetTempFileName(), second = Path.GetTempFileName();
        try
        {
            MultiThreadFileWriter a = new MultiThreadFileWriter(), b = new MultiThreadFileWriter();
            a.StartFileWriter(1);
            b.StartFileWriter(1);
            int ha = a.AddFileStream(first), hb = b.AddFileStream(second);
            // Alternating the calls keeps lines queued on both writers at once, and each file must
            // hold only its own writer's lines.
            for (int i = 0; i < 2000; i++)
            {
                a.WriteLine(ha, "a\n");
                b.WriteLine(hb, "b\n");
            }
            a.StopFileWriter();
            b.StopFileWriter();

            Assert.Equal(string.Concat(Enumerable.Repeat("a\n", 2000)), File.ReadAllText(first));
            Assert.Equal(string.Concat(Enumerable.Repeat("b\n", 2000)), File.ReadAllText(second));
        }
        finally
        {
            File.Delete(first);
            File.Delete(second);
        }
    }

    [Fact]
    public void TextFileRemovedWhileWritingHoldsWholeLinesInOrder()
    {
        string path = Path.GetTempFileName();
        try
        {
            // Each line is its index padded to 300 characters plus a newline, 301 characters in
            // all, so the file length shows how many whole lines arrived.
            string[] lines = Enumerable.Range(0, 2000).Select(i => $"{i}".PadRight(300, '.') + "\n").ToArray();
            // The rounds repeat the race between removing the stream and the background writing,
            // which can end at a different point each time.
            for (int round = 0; round < 50; round++)
            {
                MultiThreadFileWriter writer = new MultiThreadFileWriter();
                // interval 30 flushes every line after the first 50
                writer.StartFileWriter(30);
                int handle = writer.AddFileStream(path);
                foreach (string line in lines)
                    writer.WriteLine(handle, line);
                Thread.Sleep(1);
                writer.RemoveFileStream(handle);
                writer.StopFileWriter();

                string text = File.ReadAllText(path);
                Assert.Equal(string.Concat(lines.Take(text.Length / 301)), text);
            }
        }
        finally
        {
            File.Delete(path);
        }
    }
}
