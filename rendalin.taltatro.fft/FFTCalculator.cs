/*
 * Wraps two unmanaged objects, an FFT engine and a sequence window, along with a native buffer of
 * complex doubles that receives output samples. Setting Size resizes both native objects to the
 * new length, then reallocates the output buffer to match and zero-fills each element. Base and
 * Range are plain stored doubles that nothing in this file reads. Disposal frees the buffer, the
 * window and the FFT object in that order while holding m_tLocker, and clears each pointer so a
 * second call skips it.
 */
using System;

namespace rendalin.taltatro.fft
{
    public partial class FFTCalculator : IDisposable
    {
        unsafe private _FftMake* m_tWnd;
        unsafe private _FltFft* m_tFft;
        private uint m_unSize;
        /// <summary>
        /// Holds m_unSize elements of 16 bytes each, a real and an imaginary double, or is null
        /// when the last allocation failed.
        /// </summary>
        unsafe private std.complex<double> *m_pOutSamples;
        private double m_dBase;
        private double m_dRange;

        private Object m_tLocker;

        public uint Size
        {
            get { return this.m_unSize; }

            set
            {
                // Assigning the current size does nothing, so the buffer is not reallocated and
                // its samples stay in place.
                if (value != this.m_unSize)
                    unsafe
                    {
                        this.m_unSize = value;
                        FftResize(this.m_tFft, value);
                        WpsSeqWindowResize(this.m_tWnd, value);

                        // The old buffer is freed before the new one is allocated, so no samples
                        // carry over across a resize.
                        delete(this.m_pOutSamples);
                        uint stSize;
                        // Each element takes 16 bytes, and 268435455 * 16 = 4294967280 still fits
                        // in a uint. Any larger count would wrap, so the byte count is clamped to
                        // uint.MaxValue instead; for example, 1024 elements need 16384 bytes.
                        if (value > 268435455)
                        {
                            stSize = uint.MaxValue;
                        } else {
                            stSize = value * 16;
                        }
                        std.complex<double> * pOutSamples = (std.complex<double>*)malloc(stSize);
                        if (pOutSamples != null)
                        {
                            void *pOut = pOutSamples;
                            // Sets the real and imaginary parts to zero, advancing 16 bytes per
                            // element.
                            for (int i = 0; i < value; i++)
                            {
                                ((double *)pOut)[0] = 0;
                                ((double *)pOut)[1] = 0;


                                pOut = (((byte *)pOut) + 16);

                            }
                            this.m_pOutSamples = pOutSamples;
                        } else {
                            // On failure the buffer is null, while m_unSize and both native
                            // objects already carry the new size.
                            this.m_pOutSamples = null;
                        }



                    }


            }
        }

        public double Base
        {
            get { return this.m_dBase; }

            set
            {
                this.m_dBase = value;
            }
        }
        public double Range
        {
            get { return this.m_dRange; }

            set
            {
                this.m_dRange = value;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Both branches release the same resources in the same order under the same lock.
            if (disposing)
            {
                {
                    unsafe
                    {
                        System.Threading.Monitor.Enter(this.m_tLocker);

                        if (this.m_pOutSamples != null)
                        {
                            delete(this.m_pOutSamples);
                            this.m_pOutSamples = null;
                        }
                        if (this.m_tWnd != null)
                        {
                            // The inner window handle is destroyed only when nonzero, and its
                            // fields are zeroed before the struct itself is freed.
                            _FftMake* t = this.m_tWnd;
                            if (t->m_pWnd != 0)
                                WpsWindowDestroy(t->m_pWnd);
                            t->m_pWnd = 0;
                            t->m_unSize = 0;
                            delete(t);
                            this.m_tWnd = null;
                        }

                        if (this.m_tFft != null)
                        {
                            _FltFft* t = this.m_tFft;
                            // The FFT object is resized to zero before its struct is deleted.
                            FftResize(t, 0);
                            delete(t);
                            this.m_tFft = null;
                        }
                        System.Threading.Monitor.Exit(this.m_tLocker);
                    }
                }
            }
            else
            {
                unsafe
                {
                    System.Threading.Monitor.Enter(this.m_tLocker);

                    if (this.m_pOutSamples != null)
                    {
                        delete(this.m_pOutSamples);
                        this.m_pOutSamples = null;
                    }
                    if (this.m_tWnd != null)
                    {
                        _FftMake* t = this.m_tWnd;
                        if (t->m_pWnd != 0)
                            WpsWindowDestroy(t->m_pWnd);
                        t->m_pWnd = 0;
                        t->m_unSize = 0;
                        delete(t);
                        this.m_tWnd = null;
                    }

                    if (this.m_tFft != null)
                    {
                        _FltFft* t = this.m_tFft;
                        FftResize(t, 0);
                        delete(t);
                        this.m_tFft = null;
                    }
                    System.Threading.Monitor.Exit(this.m_tLocker);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The native resources are already released at this point, so finalization is skipped.
            GC.SuppressFinalize(this);
        }
    }

}
