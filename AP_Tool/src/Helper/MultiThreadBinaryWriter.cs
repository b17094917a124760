/*
 * Writes byte blocks to up to 100 open files from one background task, so callers do not wait on
 * disk I/O. AddFileStream opens a file in a free slot and returns its index, and WriteBytes queues
 * a block for that index and signals a semaphore. The task started by StartFileWriter takes one
 * queued block per signal and writes it under writeLock. StopFileWriter cancels the task, writes
 * what is still queued and closes every open slot.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace AP_Tool.Helper
{
    public class MultiThreadBinaryWriter
    {
        /// <summary>
        /// Fixed number of slots; AddFileStream returns -1 once all 100 are in use.
        /// </summary>
        const Int32 fileHandles = 100;
        /// <summary>
        /// Number of writes per file between flushes; 50 applies to fresh slots until
        /// StartFileWriter recomputes it and a slot's counter is next reset.
        /// </summary>
        private Int32 flushCount = 50;

        ConcurrentQueue<Tuple<byte[], int>> queue;
        /// <summary>
        /// Starts at zero and is released once per queued block, so the worker's Wait returns once
        /// for each WriteBytes call, plus once more for the release in StopFileWriter.
        /// </summary>
        SemaphoreSlim sema;
        private CancellationToken _token;
        private CancellationTokenSource _source = new CancellationTokenSource();
        private readonly object writeLock = new object();

        private BinaryHandles[] handles = new BinaryHandles[fileHandles];

        public MultiThreadBinaryWriter()
        {
            sema = new SemaphoreSlim(0);
            queue = new ConcurrentQueue<Tuple<byte[], int>>();

            for (Int32 i = 0; i < fileHandles; i++)
            {
                handles[i].is_free = true;
                handles[i].fs = null;
                handles[i].flush_count = flushCount;
            }
        }


        public void StartFileWriter(double LogInterval)
        {
            // Flush spacing is 30 divided by LogInterval, rounded away from zero: 0.5 gives 60
            // writes per flush, 0.4 gives 75, and 60 gives 0.5, which rounds to 1.
            flushCount = (Int32)Math.Round(30 / LogInterval, MidpointRounding.AwayFromZero);
            _source = new CancellationTokenSource();
            _token = _source.Token;
            Task.Run(WriteToFiles, _token);
        }

        public void StopFileWriter()
        {
            _source.Cancel();
            // The extra release wakes a worker blocked in sema.Wait so it can reach its
            // cancellation check.
            sema.Release(1);

            // Holding writeLock keeps the worker from writing while leftovers are drained and
            // streams closed; RemoveFileStream takes the same lock again, which a C# lock allows
            // on the same thread.
            lock (writeLock)
            {
                Tuple<byte[], int> pending;
                while (queue.TryDequeue(out pending))
                {
                    try { WriteBlock(pending); } catch { }
                }

                for (Int32 i = 0; i < fileHandles; i++)
                {
                    // Queued blocks are written above before the streams are closed.
                    RemoveFileStream(i);
                }
            }
        }

        public void WriteBytes(int handle, byte[] bytes)
        {
            queue.Enqueue(new Tuple<byte[], int>(bytes, handle));
            sema.Release(1);
        }

        /// <summary>
        /// Add a file to the multithread writer
        /// </summary>
        public int AddFileStream(string fileName)
        {
            // Takes the first free slot; -2 means the open failed and the slot stays free.
            // FileMode.Create truncates a file that already exists.
            for (Int32 i = 0; i < fileHandles; i++)
            {
                if (handles[i].is_free == true)
                {
                    try
                    {
                        handles[i].fs = File.Open(fileName, FileMode.Create);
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

                if (handles[handle].fs != null)
                {
                    try
                    {
                        handles[handle].fs.Flush();
                        handles[handle].fs.Close();
                    }
                    catch { }
                    handles[handle].is_free = true;
                    handles[handle].fs = null;
                }
            }
        }

        private void WriteBlock(Tuple<byte[], int> bytes)
        {
            // Blocks for a slot that was closed or never opened are dropped without an error.
            if (handles[bytes.Item2].is_free == false && handles[bytes.Item2].fs != null)
            {
                handles[bytes.Item2].fs.Write(bytes.Item1, 0, bytes.Item1.Length);

                // check if flush is needed
                handles[bytes.Item2].flush_count--;
                // The counter reaches zero after flushCount writes to this file; the stream is
                // then flushed and the count starts over.
                if (handles[bytes.Item2].flush_count <= 0)
                {
                    handles[bytes.Item2].flush_count = flushCount;
                    handles[bytes.Item2].fs.Flush();
                }
            }
        }

        private void WriteToFiles()
        {
            while (true)
            {
                // Cancellation is checked only between items; a worker woken by StopFileWriter's
                // release returns here on its next pass.
                if (_token.IsCancellationRequested)
                    return;

                // Any exception from waiting or writing is ignored, and the loop goes on to the
                // next signal.
                try
                {
                    // wait until gets signaled
                    sema.Wait();

                    lock (writeLock)
                    {
                        Tuple<byte[], int> bytes;
                        if (queue.TryDequeue(out bytes))
                        {
                            WriteBlock(bytes);
                        }
                        bytes = null;
                    }
                }
                catch (Exception)
                {

                }
            };
        }
    }
}
