/*
 * Replays chunks from an enumerator on a background task, pacing them so each chunk is raised
 * through ChunkRead only after a stopwatch-based sample clock has passed the samples already
 * delivered. Read stops any earlier run, then starts the loop. Pause and Unpause stop and restart
 * the shared stopwatch and flip Status under a lock, and the loop polls Status every few
 * milliseconds. Sample-rate chunks change the pacing rate and reset the clock. Status changes are
 * raised through PropertyChanged, either on the caller's thread or on the task's continuation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using libpxgfnet;
using rendalin.taltatro.common;


namespace rendalin.taltatro.pxgfutils
{
    public class RealTimeChunkReader
    {
        public event Action<object, PxgfChunk> ChunkRead;
        public event PropertyChangedEventHandler PropertyChanged;
        
        public ChunkReaderStatus Status { get; private set; }

        public RealTimeChunkReader()
        {
            m_tIdealSampleRateWatch = new Stopwatch();
            m_tReadChunksTask = CompletedTask.Task;
            Status = ChunkReaderStatus.Stop;
        }

        /// <summary>
        /// Stop blocks until any previous loop has ended, so only one loop runs at a time.
        /// aInitialSampleRate paces the chunks until a sample-rate chunk supplies a different rate.
        /// </summary>
        public void Read(IEnumerator<PxgfChunk> aSource, double aInitialSampleRate = 96000d)
        {
            Stop();

            m_tIdealSampleRateWatch.Restart();
            Status = ChunkReaderStatus.Read;
            _NotifyPropertyChanged("Status");

            m_tReadChunksTask = Task
                .Factory
                .StartNew(() =>
                {
                    // Sets the invariant culture on the worker thread, which is the thread that
                    // ChunkRead handlers run on.
                    Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    _Read(aSource, aInitialSampleRate);
                })
                .ContinueWith((aPreceding) =>
                {
                    // The continuation runs whether _Read ends normally, breaks on Stop or throws,
                    // so Status always returns to Stop afterwards.
                    lock (m_tLocker) Status = ChunkReaderStatus.Stop;
                    _NotifyPropertyChanged("Status");
                });
        }

        public void Pause()
        {
            bool lState_HasBeenChanged = false;
            lock (m_tLocker)
            {
                if (Status == ChunkReaderStatus.Read)
                {
                    m_tIdealSampleRateWatch.Stop();
                    Status = ChunkReaderStatus.ReadPause;
                    lState_HasBeenChanged = true;
                }
            }

            if (lState_HasBeenChanged)
                _NotifyPropertyChanged("Status");
        }

        public void Unpause()
        {
            bool lState_HasBeenChanged = false;
            lock (m_tLocker)
            {
                if (Status == ChunkReaderStatus.ReadPause)
                {
                    m_tIdealSampleRateWatch.Start();
                    Status = ChunkReaderStatus.Read;
                    lState_HasBeenChanged = true;
                }
            }

            if (lState_HasBeenChanged)
                _NotifyPropertyChanged("Status");
        }

        /// <summary>
        /// Status is set without the lock and without a notification. The loop notices the change
        /// at its next check, and Wait then blocks until the loop and its continuation have
        /// finished.
        /// </summary>
        public void Stop()
        {
            Status = ChunkReaderStatus.Stop;

            try
            {
                // Exceptions that Wait rethrows are swallowed, so Stop never throws from here.
                m_tReadChunksTask.Wait();
            }
            catch
            {
            }

            m_tIdealSampleRateWatch.Stop();
        }


        private void _NotifyPropertyChanged(string aPropertyName)
        {
            PropertyChangedEventHandler l_LocalPropertyChanged = PropertyChanged;
            if (l_LocalPropertyChanged != null)
                l_LocalPropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
        }
        
        
        private void _Read(IEnumerator<PxgfChunk> aChunkSource, double aInitialSampleRate = 96000d)
        {
            m_tIdealSampleRateWatch.Restart();

            using EventWaitHandle lEventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            // Counts the samples handed on since the clock was last reset. A chunk is held back
            // until the clock has moved past this count.
            ulong lRefSampleCount = 0;
            double lSampleRate = aInitialSampleRate;

            while (aChunkSource.MoveNext())
            {
                PxgfChunk lPxgfChunk = aChunkSource.Current;

                if (Status == ChunkReaderStatus.Stop)
                    break;

                while (Status == ChunkReaderStatus.ReadPause)
                {
                    // Nothing ever signals this handle, so each WaitOne simply acts as a 5 ms
                    // sleep before Status is checked again.
                    lEventWaitHandle.WaitOne(TASK_SLEEP_MS);
                }

                if (Status == ChunkReaderStatus.Stop)
                    break;

                if (lPxgfChunk != null)
                {
                    ulong lCurSampleCount;

                    // A rate of zero turns pacing off: the count is set one past the reference, so
                    // the wait loop below is skipped.
                    if (lSampleRate != 0)
                    {
                        // Example: at 96000 samples per second, 0.01 s gives 960 samples due. If
                        // 1000 samples were already delivered, the loop waits until more than
                        // about 0.0104 s have elapsed.
                        lCurSampleCount = (ulong)(m_tIdealSampleRateWatch.Elapsed.TotalSeconds * lSampleRate);
                    }
                    else
                    {
                        lCurSampleCount = lRefSampleCount + 1;
                    }

                    while (lCurSampleCount <= lRefSampleCount)
                    {
                        lEventWaitHandle.WaitOne(TASK_SLEEP_MS);

                        lCurSampleCount = lSampleRate == 0 ? lRefSampleCount + 1 : (ulong)(m_tIdealSampleRateWatch.Elapsed.TotalSeconds * lSampleRate);
                        
                        if (Status == ChunkReaderStatus.Stop)
                            break;
                    }
                    // The break above only leaves the wait; this one keeps the chunk from being handed on after Stop.
                    if (Status == ChunkReaderStatus.Stop)
                        break;
                    
                    // The reference is advanced before the handlers run, so the next chunk waits
                    // until these samples have been played out.
                    lRefSampleCount += (ulong)lPxgfChunk.GetSampleCount();

                    Action<object, PxgfChunk> l_LocalChunkRead = ChunkRead;
                    if (l_LocalChunkRead != null)
                        l_LocalChunkRead(this, lPxgfChunk);

                    // If chunk is an sample-rate chunk, we adapt the expected refsample count.
                    if ((int)lPxgfChunk.Type == SAMPLE_RATE_CHUNK_TYPE)
                    {
                        // The chunk's SampleRate is divided by 1e6 to get the samples-per-second
                        // value used by the clock.
                        double lNewSampleRate = ((PxgfChunk_SR)lPxgfChunk).SampleRate / 1e6;
                        if (lSampleRate != lNewSampleRate)
                        {
                            lSampleRate = lNewSampleRate;
                            // Restarting both the count and the watch means that pacing from here
                            // on uses only the new rate.
                            lRefSampleCount = 0;
                            m_tIdealSampleRateWatch.Restart();
                        }
                    }
                }
            }
        }
        
        private const int TASK_SLEEP_MS = 5;
        private const int SAMPLE_RATE_CHUNK_TYPE = (int)PxgfChunkType.SampleRate;

        /// <summary>
        /// Guards Status changes made by Pause, Unpause and the continuation.
        /// </summary>
        private object m_tLocker = new object();
        private Task m_tReadChunksTask;
        /// <summary>
        /// Shared between the caller's thread, through Pause, Unpause and Stop, and the reading
        /// loop.
        /// </summary>
        private Stopwatch m_tIdealSampleRateWatch;
    }
}
