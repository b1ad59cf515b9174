using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using rendalin.taltatro.pxgfutils;

namespace rendalin.taltatro.taltatroediting
{
    /// <summary>
    /// Reads a PXGF sample file on a background task, takes blocks of gain-scaled samples at a
    /// fixed rate per second, queues an FFT for each block and reports each result, with the
    /// reader's current metadata, through FFTCalculated.
    /// </summary>
    public class PxgfFileAsyncFFTCalculator
    {
        private const Int32 DEFAULT_SAMPLERATE = 2000000;

        /// <summary>
        /// Run clamps the requested FFT size to this range, so the input buffer holds between 128
        /// and 16384 samples.
        /// </summary>
        private const Int32 MIN_FFT_SIZE = 128;
        private const Int32 MAX_FFT_SIZE = 16384;

        /// <summary>
        /// Sleep time in milliseconds for each poll of the read loop while paused.
        /// </summary>
        private const Int32 TASK_WAIT = 5;

        #region Properties

        public Double PercentDone
        {
            get;
            private set;
        }

        public Boolean IsRunning
        {
            get;
            private set;
        }

        public Boolean IsPaused
        {
            get;
            private set;
        }

        public String File
        {
            get
            {
                return m_tFileReader.File;
            }
        }

        /// <summary>
        /// Clamped to 0..100 and stored as a linear factor of 10^((Gain-40)/20). So 40 gives a
        /// factor of 1, 60 gives 10 and 0 gives 0.01.
        /// </summary>
        public Double Gain
        {
            get
            {
                return m_dGain;
            }
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 100)
                    value = 100;

                m_dGain = value;

                m_dGainFactor = Math.Exp(Math.Log(10) * (value - 40) / 20);
            }
        }

        /// <summary>
        /// Passed straight to the FFT calculator, which keeps the value.
        /// </summary>
        public Double AmplitudeBase
        {
            get
            {
                return m_tFFTCalculator.Base;
            }
            set
            {
                m_tFFTCalculator.Base = value;
            }
        }

        public Double AmplitudeRange
        {
            get
            {
                return m_tFFTCalculator.Range;
            }
            set
            {
                m_tFFTCalculator.Range = value;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// The events are public delegate fields. Each raise first copies the field to a local, so
        /// a handler that is removed between the null check and the call is not invoked.
        /// </summary>
        public Action<Object, pxgfutils.PxgfMetaData, Double[]> FFTCalculated;

        public Action<Object, EventArgs> Started;

        public Action<Object, Double> ProgressDone;

        public Action<Object, Boolean> Finished;
        #endregion

        /// <summary>
        /// Number of samples to skip between the starts of two FFT blocks: the sample rate divided
        /// by the FFTs per second.
        /// </summary>
        private Int32 m_nFFTSampleInterval;
        /// <summary>
        /// Counts samples since the last block was queued. Holding it at or above the interval
        /// keeps the loop filling the input buffer.
        /// </summary>
        private Int32 m_nElapsedSamplesSinceLastFFT;

        private Double m_dGainFactor;
        private Double m_dGain;

        private Int32 m_nSampleRate;
        private Int32 m_nSpectrumBW;

        private UInt32 m_unFFTsPerSecond;

        private fft.ParallelFFTCalculator m_tFFTCalculator;

        /// <summary>
        /// FFT input buffer, filled up to m_nFFTInputIdx. Only a copy of it is queued, so it can be
        /// refilled while earlier calculations still run.
        /// </summary>
        private common.TComplex[] m_tFFTInput;
        private Int32 m_nFFTInputIdx;

        private pxgfutils.PxgfFileReader m_tFileReader;
        
        private Task m_tRunAsyncTask;

        /// <summary>
        /// Polled by the read loop. Clearing it ends the loop at the next chunk.
        /// </summary>
        private Boolean m_boRun;

        public PxgfFileAsyncFFTCalculator()
        {
            // Gives Stop a task to wait on before the first Run.
            m_tRunAsyncTask = common.CompletedTask.Task;

            m_tFFTCalculator = new fft.ParallelFFTCalculator();

            m_tFileReader = new pxgfutils.PxgfFileReader();

            Gain = 40;
        }
        
        public void Run(String aFile, UInt32 aFFTSize = 2048, Int32 aSpectrumBandwidth = DEFAULT_SAMPLERATE, UInt32 aFFTsPerSecond = 50)
        {
            // Waits for any earlier run, including its continuation, before the shared reader and
            // buffers are reset.
            Stop();

            if (aFFTSize < MIN_FFT_SIZE)
                aFFTSize = MIN_FFT_SIZE;
            else if (aFFTSize > MAX_FFT_SIZE)
                aFFTSize = MAX_FFT_SIZE;

            if (aSpectrumBandwidth < samplerateconverter.SampleRateConverter.MIN_SAMPLE_RATE)
                aSpectrumBandwidth = samplerateconverter.SampleRateConverter.MIN_SAMPLE_RATE;
            else if (aSpectrumBandwidth > samplerateconverter.SampleRateConverter.MAX_SAMPLE_RATE)
                aSpectrumBandwidth = samplerateconverter.SampleRateConverter.MAX_SAMPLE_RATE;

            if (aFFTsPerSecond < 10)
                aFFTsPerSecond = 10;
            else if (aFFTsPerSecond > 1000)
                aFFTsPerSecond = 1000;

            m_tFileReader.OpenFile(aFile);
            if (m_tFileReader.IsFileOpen)
            {
                m_nSampleRate = aSpectrumBandwidth;
                m_nSpectrumBW = aSpectrumBandwidth;
                m_unFFTsPerSecond = aFFTsPerSecond;

                // For example, the default 2,000,000 at 50 FFTs per second gives 40,000 samples
                // between blocks.
                m_nFFTSampleInterval = (Int32)(m_nSampleRate / aFFTsPerSecond);
                // Starting at the full interval makes the first block be gathered at once, with no
                // initial skip.
                m_nElapsedSamplesSinceLastFFT = m_nFFTSampleInterval;

                m_tFFTCalculator.Size = aFFTSize;
                m_tFFTInput = new common.TComplex[aFFTSize];
                m_nFFTInputIdx = 0;

                m_boRun = true;
                // Set before the task starts, so a run that ends at once is not left reported as
                // running.
                IsRunning = true;

                // The continuation runs whether _Run returns or throws. It closes the file, clears
                // the state and raises Finished with true only if _Run did not fault and saw a
                // SampleRate chunk. The short-circuit keeps Result from being read on a faulted
                // task.
                m_tRunAsyncTask = Task.Factory
                    .StartNew<Boolean>(_Run)
                    .ContinueWith((Task<Boolean> aPreceding) =>
                        {
                            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

                            m_tFileReader.CloseFile();

                            IsPaused = false;
                            PercentDone = 0;

                            IsRunning = false;

                            var lFinished = Finished;

                            if(lFinished != null)
                                lFinished(this, !aPreceding.IsFaulted && aPreceding.Result);
                        });
            }
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Unpause()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Blocks until the run task and its continuation are done, so Finished has been raised
        /// when Stop returns. Any exception from the task is swallowed.
        /// </summary>
        public void Stop()
        {
            m_boRun = false;

            try
            {
                m_tRunAsyncTask.Wait();
            }
            catch
            {
            }
        }

        private Boolean _Run()
        {
            Boolean lHasFile = false;

            using EventWaitHandle lWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            // The first chunk is read before Started is raised. A file with no chunks skips the
            // loop and returns false.
            libpxgfnet.PxgfChunk lChunk = m_tFileReader.Read();

            //OnStarted
            var lStarted = Started;

            if(lStarted != null)
                lStarted(this, EventArgs.Empty);

            while(m_boRun && (lChunk != null))
            {
                if(IsPaused)
                {
                    lWaitHandle.WaitOne(TASK_WAIT);
                    continue;
                }

                //OnProgressDone
                Double lPercentDone = 100 * m_tFileReader.FilePositionNorm;
                // Progress is updated once per chunk, before the chunk is processed.
                PercentDone = lPercentDone;

                var lProgressDone = ProgressDone;
                if (lProgressDone != null)
                    lProgressDone(this, lPercentDone);

                // Samples are used only after a SampleRate chunk has been seen. Chunks before it
                // only advance the progress.
                if (lChunk.Type == libpxgfnet.PxgfChunkType.SampleRate)
                {
                    lHasFile = true;

                    Int32 lFileSampleRate = (Int32)(m_tFileReader.SampleRate / 1000000);
                    // The reader's rate, divided down, replaces the working rate only when it is
                    // non-zero and differs by more than 5. The interval is then recomputed and any
                    // partly filled block is dropped.
                    if ((lFileSampleRate != 0) && (Math.Abs(lFileSampleRate - m_nSampleRate) > 5))
                    {
                        m_nSampleRate = lFileSampleRate;

                        m_nFFTSampleInterval = (Int32)(m_nSampleRate / m_unFFTsPerSecond);
                        m_nElapsedSamplesSinceLastFFT = m_nFFTSampleInterval;

                        m_nFFTInputIdx = 0;
                    }
                }
                    
                if (lHasFile)
                {
                    // While a block is being filled the counter stays at or above the interval, so
                    // each later chunk goes on filling the buffer until it is full.
                    if (m_nElapsedSamplesSinceLastFFT >= m_nFFTSampleInterval)
                    {
                        var lSamples = lChunk.GetSamplesDouble();

                        var lScaledSamples = (from lSample in lSamples
                                              select lSample * m_dGainFactor).ToArray();

                        if (lScaledSamples.Length > 0)
                        {
                            Int32 lIdx = 0;
                            // Copies only as many samples as the buffer still has room for; the
                            // rest of the chunk is dropped. With a size of 2048 and chunks of
                            // 1000, the third chunk gives 48 samples and the block is complete.
                            while ((lIdx < lScaledSamples.Length) && (m_nFFTInputIdx < m_tFFTInput.Length))
                            {
                                m_tFFTInput[m_nFFTInputIdx] = lScaledSamples[lIdx];

                                ++lIdx;
                                ++m_nFFTInputIdx;
                            }

                            if(m_nFFTInputIdx >= m_tFFTInput.Length)
                            {
                                var lMetaData = m_tFileReader.GetCurrentMetaData();

                                // Captured so the callback scales with the rate at queue time,
                                // even if a later SampleRate chunk changes m_nSampleRate.
                                var lSampleRateWhenEnqueued = m_nSampleRate;

                                m_tFFTCalculator.EnqueueCalculation(m_tFFTInput.ToArray(), 500,
                                    (Double[] aResult) =>
                                    {
                                        aResult = _ScaleFFTResult(aResult, lSampleRateWhenEnqueued, m_nSpectrumBW);

                                        var lFFTCalculated = FFTCalculated;
                                        if (lFFTCalculated != null)
                                            lFFTCalculated(this, lMetaData, aResult);
                                    });

                                // Resetting both counters starts the skip of one interval, counted
                                // from the next chunk on.
                                m_nElapsedSamplesSinceLastFFT = 0;
                                m_nFFTInputIdx = 0;
                            }
                        }
                    }
                    else
                    {
                        // Adds whole chunks only, so the skip can pass the interval by up to one
                        // chunk.
                        m_nElapsedSamplesSinceLastFFT += lChunk.GetSampleCount();
                    }
                }

                lChunk = m_tFileReader.Read();
            }

            // Waits for all queued calculations before returning, so the file is closed and
            // Finished raised only after that wait.
            m_tFFTCalculator.WaitAllPendingTaks();

            return lHasFile;
        }

        private void _Stop()
        {
            m_tFileReader.CloseFile();

            IsPaused = false;
            PercentDone = 0;

            IsRunning = false;
        }

        /// <summary>
        /// Maps a spectrum computed at the input bandwidth onto the output bandwidth, keeping the
        /// array length. Bandwidths within 50 of each other give a plain copy.
        /// </summary>
        private static double[] _ScaleFFTResult(double[] aFFTSamples, Int32 aInputBW, Int32 aOutputBW)
        {
            if(Math.Abs(aOutputBW - aInputBW) > 50)
            {
                Double lScale = (Double)aOutputBW / aInputBW;
                // A narrower output keeps the middle fraction of the bins and stretches it back.
                // For length 1024, from 2,000,000 to 1,000,000: the scale is 0.5, bins 255..766
                // are kept (512 values), and they are interpolated back to 1024.
                if (lScale < 1)
                {
                    var lCut = 1 - lScale;

                    var lStartIdx = (Int32)(lCut * 0.5 * (aFFTSamples.Length - 1));
                    var lEndIdx = (Int32)(lStartIdx + lScale * (aFFTSamples.Length - 1));
                    
                    var lResampleInput = aFFTSamples
                        .Where((Double aSample, Int32 aIdx) => (aIdx >= lStartIdx) && (aIdx <= lEndIdx))
                        .ToArray();

                    return common.ArrayResizeInterpolator.ResizeInterpolate(lResampleInput, aFFTSamples.Length, common.ArrayResizeInterpolation.Linear);
                }
                else
                {
                    // A wider output shrinks the spectrum and centres it with zeros on both sides.
                    // For length 1024 and a scale of 2, the 512 values fill indices 256..767.
                    var lResampledLength = (Int32)(aFFTSamples.Length / lScale);

                    var lResampled = common.ArrayResizeInterpolator.ResizeInterpolate(aFFTSamples, lResampledLength, common.ArrayResizeInterpolation.Linear);

                    var lResult = new double[aFFTSamples.Length];

                    var lStartIdx = (Int32)((lResult.Length - lResampled.Length) * 0.5);
                    var lEndIdx = lStartIdx + lResampled.Length - 1;

                    for (var lIdx = lStartIdx; lIdx <= lEndIdx; ++lIdx)
                        lResult[lIdx] = lResampled[lIdx - lStartIdx];

                    return lResult;
                }
            }
            else
            {
                return aFFTSamples.ToArray();
            }
        }
    }
}
