/*
 * Writes text to up to 100 ASCII files from one background task. WriteLine adds a text and slot
 * pair to a BlockingCollection, and the task started by StartFileWriter takes the pairs in order
 * and writes each to its slot's StreamWriter under writeLock, flushing after a set number of
 * writes. StopFileWriter cancels and waits for that task, then writes the lines still queued and
 * closes all slots.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AP_Tool.Helper
{
    public class MultiThreadFileWriter
    {
        /// <summary>
        /// One queue per instance, so each background task writes only its own instance's lines.
        /// </summary>
        BlockingCollection<Tuple<string, int>> _textToWrite = new BlockingCollection<Tuple<string, int>>();

        /// <summary>
        /// Fixed number of slots; AddFileStream returns -1 once all 100 are in use.
        /// </summary>
        const Int32 fileHandles = 100;
        /// <summary>
        /// Writes per file between flushes; fresh slots start with 50 until StartFileWriter
        /// recomputes it and a slot's counter is next reset.
        /// </summary>
        private Int32 flushCount = 50;

        private CancellationToken _token;
        private CancellationTokenSource _source = new CancellationTokenSource();
        private readonly object writeLock = new object();
        private Task _writerTask;

        private FileHandles[] handles = new FileHandles[fileHandles];

        public MultiThreadFileWriter()
        {

            for (Int32 i = 0; i < fileHandles; i++)
            {
                handles[i].is_free = true;
                handles[i].wr = null;
                handles[i].flush_count = flushCount;
            }
        }

        public void StartFileWriter(double LogInterval)
        {
            // Same spacing rule as the binary writer: 30 divided by LogInterval, rounded away from
            // zero, e.g. LogInterval 1 gives a flush every 30 writes.
            flushCount = (Int32)Math.Round(30 / LogInterval, MidpointRounding.AwayFromZero);
            _source = new CancellationTokenSource();
            _token = _source.Token;
            _writerTask = Task.Run(WriteToFiles, _token);

        }

        public void StopFileWriter()
        {
            // Cancelling makes the blocked Take in WriteToFiles throw OperationCanceledException,
            // which the loop catches before returning at its cancellation check.
            _source.Cancel();
            // The background task first writes a line it has already taken, so the lines drained
            // below follow it in order.
            try { _writerTask?.Wait(); } catch (AggregateException) { }

            // The lock keeps the drain and the closing of all slots in one step; RemoveFileStream
            // re-enters it on the same thread.
            lock (writeLock)
            {
                Tuple<string, int> pending;
                while (_textToWrite.TryTake(out pending))
                {
                    try
                    {
                        // Leftover lines for slots that are free or have no writer are dropped.
                        if (handles[pending.Item2].is_free == false && handles[pending.Item2].wr != null)
                            handles[pending.Item2].wr.Write(pending.Item1);
                    }
                    catch { }
                }

                for (Int32 i = 0; i < fileHandles; i++)
                {
                    // Queued lines are written above before the streams are closed.
                    RemoveFileStream(i);
                }
            }
        }

        public void WriteLine(int handle, string line)
        {
            // The text is written exactly as given, with Write rather than WriteLine, so the
            // caller must include any line ending.
            _textToWrite.Add(new Tuple<string, int>(line, handle));
        }

        /// <summary>
        /// Add a file to the multithread writer
        /// </summary>
        public int AddFileStream(string fileName)
        {
            // Takes the first free slot; -2 means the file could not be opened and the slot stays
            // free.
            for (int i = 0; i < fileHandles; i++)
            {
                if (handles[i].is_free == true)
                {
                    try
                    {
                        // Encoding.ASCII turns characters outside ASCII into '?', and append set
                        // to false overwrites an existing file.
                        handles[i].wr = new StreamWriter(fileName, false, Encoding.ASCII, 8192);
                        // With AutoFlush off, text reaches the file only through the flush counter
                        // in WriteToFiles or through RemoveFileStream.
                        handles[i].wr.AutoFlush = false;
                    }
                    catch
                    {
                        return -2;
                    }
                    handles[i].is_free = false;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Remove file stream from file list multithread writer
        /// </summary>
        public void RemoveFileStream(int handle)
        {
            lock (writeLock)
            {
                // Removing a slot that is already free does nothing.
                if (handles[handle].is_free == true)
                    return;

                if (handles[handle].wr != null)
                {
                    try
                    {
                        // Buffered text is flushed before closing; errors while closing are
                        // ignored, but the slot is freed all the same.
                        handles[handle].wr.Flush();
                        handles[handle].wr.Close();
                    }
                    catch { }
                    handles[handle].is_free = true;
                    handles[handle].wr = null;
                }
            }
        }

        private void WriteToFiles()
        {
            while (true)
            {
                if (_token.IsCancellationRequested)
                    return;

                try
                {
                    // Take blocks until a line is queued or the token is cancelled.
                    var textLine = _textToWrite.Take(_token);

                    lock (writeLock)
                    {
                        if (handles[textLine.Item2].is_free == false && handles[textLine.Item2].wr != null)
                        {
                            handles[textLine.Item2].wr.Write(textLine.Item1);

                            // check if flush is needed
                            handles[textLine.Item2].flush_count--;
                            // After flushCount writes to this file the writer is flushed and the
                            // counter starts over.
                            if (handles[textLine.Item2].flush_count <= 0)
                            {
                                handles[textLine.Item2].flush_count = flushCount;
                                handles[textLine.Item2].wr.Flush();
                            }
                        }
                    }


                }
                catch (Exception)
                {

                }
            };
        }
    }
}
