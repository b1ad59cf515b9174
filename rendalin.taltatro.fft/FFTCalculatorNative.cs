using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace rendalin.taltatro.fft
{
    /// <summary>
    /// The analysis window: the handle of its coefficients (0 when none) and their count.
    /// </summary>
    internal struct _FftMake
    {
        public uint m_pWnd;
        public uint m_unSize;
    }

    /// <summary>
    /// The transform of m_unSize points: its twiddle factors e^(-2 pi i k / N) and the windowed input.
    /// </summary>
    internal unsafe struct _FltFft
    {
        public uint m_unSize;
        public std.complex<double>* m_pTwiddles;
        public std.complex<double>* m_pInput;
    }

    public partial class FFTCalculator
    {
        /// <summary>
        /// Window coefficients by handle; handle 0 stands for no window.
        /// </summary>
        private static readonly Dictionary<uint, IntPtr> m_tWindows = new Dictionary<uint, IntPtr>();
        private static uint m_unLastWindow;

        /// <summary>
        /// Creates a calculator of size 0; set Size before calculating. Base -100 dB and Range
        /// 100 dB show a full-scale tone (0 dB) at 1 and silence at 0.
        /// </summary>
        public unsafe FFTCalculator()
        {
            this.m_tLocker = new Object();
            this.m_dBase = -100;
            this.m_dRange = 100;
            this.m_tWnd = (_FftMake*)malloc((uint)sizeof(_FftMake));
            *this.m_tWnd = default(_FftMake);
            this.m_tFft = (_FltFft*)malloc((uint)sizeof(_FltFft));
            *this.m_tFft = default(_FltFft);
        }

        ~FFTCalculator()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Windowed FFT of the first Size samples (missing ones count as 0). The result has Size
        /// values with the zero frequency at index Size / 2, negative frequencies below it; each is
        /// the bin's level in dB (0 dB for a tone of amplitude 1) mapped from Base .. Base + Range
        /// onto 0 .. 1 and clamped.
        /// </summary>
        public unsafe double[] Calculate(common.TComplex[] aSamples)
        {
            lock (this.m_tLocker)
            {
                uint lSize = this.m_unSize;
                if (this.m_pOutSamples == null || this.m_tFft->m_unSize != lSize || this.m_tWnd->m_pWnd == 0)
                    return new double[0];

                double* lWnd = _WindowCoefficients(this.m_tWnd->m_pWnd);
                std.complex<double>* lIn = this.m_tFft->m_pInput;
                double lWndSum = 0;
                for (uint i = 0; i < lSize; i++)
                {
                    common.TComplex lSample = (i < aSamples.Length) ? aSamples[i] : new common.TComplex();
                    lIn[i].real = lSample.I * lWnd[i];
                    lIn[i].imag = lSample.Q * lWnd[i];
                    lWndSum += lWnd[i];
                }

                _FftRun(this.m_tFft, lIn, this.m_pOutSamples);

                double[] lResult = new double[lSize];
                for (uint i = 0; i < lSize; i++)
                {
                    std.complex<double> lBin = this.m_pOutSamples[(i + lSize - lSize / 2) % lSize];
                    double lDb = 10 * Math.Log10((lBin.real * lBin.real + lBin.imag * lBin.imag) / (lWndSum * lWndSum));
                    lResult[i] = Math.Min(1, Math.Max(0, (lDb - this.m_dBase) / this.m_dRange));
                }
                return lResult;
            }
        }

        private static unsafe void* malloc(uint aSize)
        {
            // C semantics: null instead of an exception when the memory is not there.
            try
            {
                return NativeMemory.Alloc(aSize);
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }

        private static unsafe void delete(void* aPtr)
        {
            NativeMemory.Free(aPtr);
        }

        /// <summary>
        /// Replaces the twiddle factors and input buffer with ones for aSize points; 0 frees them.
        /// If memory is short, the size stays 0.
        /// </summary>
        private static unsafe void FftResize(_FltFft* aFft, uint aSize)
        {
            delete(aFft->m_pTwiddles);
            delete(aFft->m_pInput);
            *aFft = default(_FltFft);
            if (aSize == 0)
                return;

            ulong lBytes = (ulong)aSize * (ulong)sizeof(std.complex<double>);
            aFft->m_pTwiddles = (std.complex<double>*)malloc(lBytes > uint.MaxValue ? uint.MaxValue : (uint)lBytes);
            aFft->m_pInput = (std.complex<double>*)malloc(lBytes > uint.MaxValue ? uint.MaxValue : (uint)lBytes);
            if (aFft->m_pTwiddles == null || aFft->m_pInput == null)
            {
                FftResize(aFft, 0);
                return;
            }
            for (uint k = 0; k < aSize; k++)
            {
                double lAngle = -2 * Math.PI * k / aSize;
                aFft->m_pTwiddles[k].real = Math.Cos(lAngle);
                aFft->m_pTwiddles[k].imag = Math.Sin(lAngle);
            }
            aFft->m_unSize = aSize;
        }

        /// <summary>
        /// aOut = DFT of aIn: radix-2 when the size is a power of two, the direct sum otherwise.
        /// </summary>
        private static unsafe void _FftRun(_FltFft* aFft, std.complex<double>* aIn, std.complex<double>* aOut)
        {
            uint lN = aFft->m_unSize;
            std.complex<double>* lTw = aFft->m_pTwiddles;
            if ((lN & (lN - 1)) != 0)
            {
                for (uint k = 0; k < lN; k++)
                {
                    double lRe = 0, lIm = 0;
                    ulong lIdx = 0;
                    for (uint n = 0; n < lN; n++)
                    {
                        lRe += aIn[n].real * lTw[lIdx].real - aIn[n].imag * lTw[lIdx].imag;
                        lIm += aIn[n].real * lTw[lIdx].imag + aIn[n].imag * lTw[lIdx].real;
                        lIdx = (lIdx + k) % lN;
                    }
                    aOut[k].real = lRe;
                    aOut[k].imag = lIm;
                }
                return;
            }

            // bit-reversed copy, then the butterflies in place
            for (uint i = 0, j = 0; i < lN; i++)
            {
                aOut[j] = aIn[i];
                uint lBit = lN >> 1;
                while ((j & lBit) != 0)
                {
                    j ^= lBit;
                    lBit >>= 1;
                }
                j |= lBit;
            }
            for (uint lLen = 2; lLen <= lN && lLen != 0; lLen <<= 1)
            {
                uint lHalf = lLen >> 1, lStep = lN / lLen;
                for (uint s = 0; s < lN; s += lLen)
                {
                    for (uint j = 0; j < lHalf; j++)
                    {
                        std.complex<double> w = lTw[j * lStep], a = aOut[s + j], b = aOut[s + j + lHalf];
                        double lRe = b.real * w.real - b.imag * w.imag, lIm = b.real * w.imag + b.imag * w.real;
                        aOut[s + j].real = a.real + lRe;
                        aOut[s + j].imag = a.imag + lIm;
                        aOut[s + j + lHalf].real = a.real - lRe;
                        aOut[s + j + lHalf].imag = a.imag - lIm;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the window with a 4-term Blackman-Harris window of aSize coefficients (about
        /// -92 dB side lobes); 0 leaves no window. If memory is short, no window is left.
        /// </summary>
        private static unsafe void WpsSeqWindowResize(_FftMake* aWnd, uint aSize)
        {
            if (aWnd->m_pWnd != 0)
                WpsWindowDestroy(aWnd->m_pWnd);
            aWnd->m_pWnd = 0;
            aWnd->m_unSize = 0;
            if (aSize == 0)
                return;

            ulong lBytes = (ulong)aSize * sizeof(double);
            double* lWnd = (double*)malloc(lBytes > uint.MaxValue ? uint.MaxValue : (uint)lBytes);
            if (lWnd == null)
                return;
            for (uint n = 0; n < aSize; n++)
            {
                double x = 2 * Math.PI * n / aSize;
                lWnd[n] = 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
            }
            lock (m_tWindows)
            {
                do
                {
                    ++m_unLastWindow;
                } while (m_unLastWindow == 0 || m_tWindows.ContainsKey(m_unLastWindow));
                m_tWindows.Add(m_unLastWindow, (IntPtr)lWnd);
                aWnd->m_pWnd = m_unLastWindow;
            }
            aWnd->m_unSize = aSize;
        }

        private static unsafe void WpsWindowDestroy(uint aWnd)
        {
            IntPtr lWnd;
            lock (m_tWindows)
            {
                if (!m_tWindows.Remove(aWnd, out lWnd))
                    return;
            }
            delete((void*)lWnd);
        }

        private static unsafe double* _WindowCoefficients(uint aWnd)
        {
            lock (m_tWindows)
            {
                return (double*)m_tWindows[aWnd];
            }
        }
    }
}
