using AP_Tool.Helper;

namespace AP_Tool.Tests;

/// <summary>
/// The system-analysis log is written through MultiThreadBinaryWriter and closed by
/// StopFileWriter at the end of the recording.
/// </summary>
public class SystemAnalysisLogTests
{
    [Fact]
    public void StopWritesEveryQueuedBlockBeforeClosing()
    {
        string path = Path.GetTempFileName();
        try
        {
            MultiThreadBinaryWriter writer = new MultiThreadBinaryWriter();
            writer.StartFileWriter(1);
            int handle = writer.AddFileStream(path);
            for (int i = 0; i < 2000; i++)
                writer.WriteBytes(handle, new byte[100]);
            writer.StopFileWriter();

            Assert.Equal(200000, new FileInfo(path).Length);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
