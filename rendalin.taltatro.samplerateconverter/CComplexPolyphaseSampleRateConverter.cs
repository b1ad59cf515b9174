using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using rendalin.taltatro.common;

namespace rendalin.taltatro.samplerateconverter
{
    public partial class SampleRateConverter
    {
        ~SampleRateConverter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Resamples aInput from InputSampleRate to OutputSampleRate in blocks of BlockSize samples.
        /// The filter history and the output phase go on from the previous call, so a signal cut
        /// into any pieces gives the same output as in one piece.
        /// </summary>
        /// <param name="aInput">入力サンプル</param>
        /// <returns>出力サンプル</returns>
        public unsafe TComplex[] Calculate(TComplex[] aInput)
        {
            lock (m_tLocker)
            {
                List<TComplex> lOutput = new List<TComplex>();
                int lBlockSize = m_ptImp->BlockSize;
                for (int lOffset = 0; lOffset < aInput.Length; lOffset += lBlockSize)
                {
                    int lCount = Math.Min(lBlockSize, aInput.Length - lOffset);
                    for (int i = 0; i < lCount; i++)
                    {
                        *(m_ptTmpInput + i) = new std.complex<double>(aInput[lOffset + i].I, aInput[lOffset + i].Q);
                    }
                    int lOutputCount = Module1.Convert(m_ptImp, m_ptTmpInput, (uint)lCount, m_ptTmpOutput);
                    for (int i = 0; i < lOutputCount; i++)
                    {
                        lOutput.Add(new TComplex() { I = (m_ptTmpOutput + i)->real, Q = (m_ptTmpOutput + i)->imag });
                    }
                }
                return lOutput.ToArray();
            }
        }

        /// <summary>
        /// Releases the native converter and both buffers (Dispose(true)).
        /// </summary>
        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }

        /// <summary>
        /// Releases the native converter and both buffers once; later calls do nothing.
        /// </summary>
        private unsafe void ReleaseUnmanaged()
        {
            lock (m_tLocker)
            {
                if (m_ptImp != null)
                {
                    Module1.DeleteArray(m_ptTmpInput);
                    Module1.DeleteArray(m_ptTmpOutput);
                    m_ptTmpInput = null;
                    m_ptTmpOutput = null;
                    Module1.DestructConverter(m_ptImp);
                    Module1.delete(m_ptImp);
                    m_ptImp = null;
                }
            }
        }
    }

    /// <summary>
    /// The native polyphase low-pass resampler, in the 80-byte block SampleRateConverter
    /// allocates; the three ints at byte offset 64 (both rates and the block size) are zeroed
    /// before <see cref="Module1.ConstructConverter"/> runs.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 80)]
    public unsafe struct CComplexPolyphaseSampleRateConverter
    {
        /// <summary>
        /// The last m_iTapsPerPhase - 1 input samples, followed by room for one block.
        /// </summary>
        [FieldOffset(0)] public std.complex<double>* m_ptHistory;
        /// <summary>
        /// The taps of all m_uiL phases one after another when m_iTabulated is 1, otherwise the
        /// taps of the phase computed for the current output.
        /// </summary>
        [FieldOffset(8)] public double* m_pdTaps;
        /// <summary>
        /// Cutoff as a fraction of the lower of the two rates.
        /// </summary>
        [FieldOffset(16)] public double m_dCutoff;
        /// <summary>
        /// Time of the next output from the start of the next block, in 1 / m_uiL input samples.
        /// </summary>
        [FieldOffset(24)] public long m_lTime;
        /// <summary>
        /// Output rate / input rate = m_uiL / m_uiM in lowest terms.
        /// </summary>
        [FieldOffset(32)] public uint m_uiL;
        [FieldOffset(36)] public uint m_uiM;
        /// <summary>
        /// Taps at the lower rate, and input samples weighed for one output (more when the output
        /// rate is lower, so that the filter spans m_iTaps output samples).
        /// </summary>
        [FieldOffset(40)] public int m_iTaps;
        [FieldOffset(44)] public int m_iTapsPerPhase;
        [FieldOffset(48)] public int m_iTabulated;
        [FieldOffset(64)] public int InputSampleRate;
        [FieldOffset(68)] public int OutputSampleRate;
        [FieldOffset(72)] public int BlockSize;
        /// <summary>
        /// Most outputs one block of BlockSize inputs can give.
        /// </summary>
        [FieldOffset(76)] public int MaxOutputBlockSize;
    }

    /// <summary>
    /// The native calls of <see cref="SampleRateConverter"/>.
    /// </summary>
    internal static unsafe class Module1
    {
        /// <summary>
        /// Phase tables of more taps than this are not kept; the taps are computed per output.
        /// </summary>
        private const long MAX_TABLE_TAPS = 1 << 20;

        internal static void* @new(uint aSize)
        {
            return NativeMemory.Alloc(aSize);
        }

        internal static void delete(void* aptBlock)
        {
            NativeMemory.Free(aptBlock);
        }

        internal static void* NewArray(uint aSize)
        {
            return NativeMemory.Alloc(aSize);
        }

        internal static void DeleteArray(void* aptArray)
        {
            NativeMemory.Free(aptArray);
        }

        /// <summary>
        /// Constructs an empty converter in the block at aptThis.
        /// </summary>
        internal static CComplexPolyphaseSampleRateConverter* ConstructConverter(CComplexPolyphaseSampleRateConverter* aptThis)
        {
            aptThis->m_ptHistory = null;
            aptThis->m_pdTaps = null;
            aptThis->m_dCutoff = 0;
            aptThis->m_lTime = 0;
            aptThis->m_uiL = 0;
            aptThis->m_uiM = 0;
            aptThis->m_iTaps = 0;
            aptThis->m_iTapsPerPhase = 0;
            aptThis->m_iTabulated = 0;
            aptThis->MaxOutputBlockSize = 0;
            return aptThis;
        }

        /// <summary>
        /// Frees the history and the taps.
        /// </summary>
        internal static void DestructConverter(CComplexPolyphaseSampleRateConverter* aptThis)
        {
            NativeMemory.Free(aptThis->m_ptHistory);
            NativeMemory.Free(aptThis->m_pdTaps);
            aptThis->m_ptHistory = null;
            aptThis->m_pdTaps = null;
        }

        /// <summary>
        /// Sets the filter (cutoff as a fraction of the lower rate, taps at the lower rate), the
        /// rates and the block size.
        /// </summary>
        internal static void InitializeConverter(CComplexPolyphaseSampleRateConverter* aptThis,
                uint aInputSampleRate, uint aOutputSampleRate, uint aBlockSize, double aCutoff, int aTaps)
        {
            aptThis->m_dCutoff = aCutoff;
            aptThis->m_iTaps = aTaps;
            Configure(aptThis, aInputSampleRate, aOutputSampleRate, aBlockSize);
        }

        internal static void SetInputSampleRate(CComplexPolyphaseSampleRateConverter* aptThis, uint aInputSampleRate)
        {
            Configure(aptThis, aInputSampleRate, (uint)aptThis->OutputSampleRate, (uint)aptThis->BlockSize);
        }

        internal static void SetOutputSampleRate(CComplexPolyphaseSampleRateConverter* aptThis, uint aOutputSampleRate)
        {
            Configure(aptThis, (uint)aptThis->InputSampleRate, aOutputSampleRate, (uint)aptThis->BlockSize);
        }

        internal static void SetInputOutputSampleRates(CComplexPolyphaseSampleRateConverter* aptThis,
                uint aInputSampleRate, uint aOutputSampleRate)
        {
            Configure(aptThis, aInputSampleRate, aOutputSampleRate, (uint)aptThis->BlockSize);
        }

        internal static void SetBlockSize(CComplexPolyphaseSampleRateConverter* aptThis, uint aBlockSize)
        {
            Configure(aptThis, (uint)aptThis->InputSampleRate, (uint)aptThis->OutputSampleRate, aBlockSize);
        }

        /// <summary>
        /// Resamples aCount (at most BlockSize) samples from aptInput into aptOutput and returns
        /// how many outputs were written (at most MaxOutputBlockSize).
        /// </summary>
        internal static int Convert(CComplexPolyphaseSampleRateConverter* aptThis,
                std.complex<double>* aptInput, uint aCount, std.complex<double>* aptOutput)
        {
            int lTaps = aptThis->m_iTapsPerPhase;
            int lHistory = lTaps - 1;
            uint lL = aptThis->m_uiL;
            std.complex<double>* lptWork = aptThis->m_ptHistory;
            Buffer.MemoryCopy(aptInput, lptWork + lHistory, (long)aCount * sizeof(std.complex<double>), (long)aCount * sizeof(std.complex<double>));
            long lEnd = (long)aCount * lL;
            long lTime = aptThis->m_lTime;
            int lOutputCount = 0;
            while (lTime < lEnd)
            {
                // The output at lTime weighs the newest input at or before it and lTaps - 1 older ones.
                uint lPhase = (uint)(lTime % lL);
                double* lpdTaps = aptThis->m_pdTaps;
                if (aptThis->m_iTabulated != 0)
                {
                    lpdTaps += (long)lPhase * lTaps;
                }
                else
                {
                    ComputePhase(aptThis, lPhase, lpdTaps);
                }
                std.complex<double>* lptNewest = lptWork + lHistory + lTime / lL;
                double lReal = 0;
                double lImag = 0;
                for (int j = 0; j < lTaps; j++)
                {
                    lReal += (lptNewest - j)->real * lpdTaps[j];
                    lImag += (lptNewest - j)->imag * lpdTaps[j];
                }
                *(aptOutput + lOutputCount++) = new std.complex<double>(lReal, lImag);
                lTime += aptThis->m_uiM;
            }
            aptThis->m_lTime = lTime - lEnd;
            // The last lHistory samples become the history of the next block.
            Buffer.MemoryCopy(lptWork + aCount, lptWork, (long)lHistory * sizeof(std.complex<double>), (long)lHistory * sizeof(std.complex<double>));
            return lOutputCount;
        }

        /// <summary>
        /// Applies new rates and block size. New rates rebuild the filter and restart it from
        /// silence; a new block size alone keeps the history and the phase.
        /// </summary>
        private static void Configure(CComplexPolyphaseSampleRateConverter* aptThis,
                uint aInputSampleRate, uint aOutputSampleRate, uint aBlockSize)
        {
            bool lRatesChanged = (aptThis->InputSampleRate != (int)aInputSampleRate) || (aptThis->OutputSampleRate != (int)aOutputSampleRate);
            int lOldHistory = aptThis->m_iTapsPerPhase - 1;
            aptThis->InputSampleRate = (int)aInputSampleRate;
            aptThis->OutputSampleRate = (int)aOutputSampleRate;
            if (lRatesChanged)
            {
                uint lGcd = Gcd(aInputSampleRate, aOutputSampleRate);
                aptThis->m_uiL = aOutputSampleRate / lGcd;
                aptThis->m_uiM = aInputSampleRate / lGcd;
                int lTaps = (int)(((long)aptThis->m_iTaps * Math.Max(aInputSampleRate, aOutputSampleRate) + aOutputSampleRate - 1) / aOutputSampleRate);
                aptThis->m_iTapsPerPhase = lTaps + (lTaps & 1);
                long lTableTaps = (long)aptThis->m_uiL * aptThis->m_iTapsPerPhase;
                aptThis->m_iTabulated = (lTableTaps <= MAX_TABLE_TAPS) ? 1 : 0;
                NativeMemory.Free(aptThis->m_pdTaps);
                if (aptThis->m_iTabulated != 0)
                {
                    aptThis->m_pdTaps = (double*)NativeMemory.Alloc((nuint)lTableTaps, sizeof(double));
                    for (uint lPhase = 0; lPhase < aptThis->m_uiL; lPhase++)
                    {
                        ComputePhase(aptThis, lPhase, aptThis->m_pdTaps + (long)lPhase * aptThis->m_iTapsPerPhase);
                    }
                }
                else
                {
                    aptThis->m_pdTaps = (double*)NativeMemory.Alloc((nuint)aptThis->m_iTapsPerPhase, sizeof(double));
                }
                aptThis->m_lTime = 0;
            }
            int lHistory = aptThis->m_iTapsPerPhase - 1;
            nuint lSize = (nuint)(lHistory + (long)aBlockSize) * (nuint)sizeof(std.complex<double>);
            std.complex<double>* lptHistory = (std.complex<double>*)NativeMemory.AllocZeroed(lSize);
            if (!lRatesChanged && (aptThis->m_ptHistory != null))
            {
                Buffer.MemoryCopy(aptThis->m_ptHistory, lptHistory, (long)lSize, (long)lOldHistory * sizeof(std.complex<double>));
            }
            NativeMemory.Free(aptThis->m_ptHistory);
            aptThis->m_ptHistory = lptHistory;
            aptThis->BlockSize = (int)aBlockSize;
            aptThis->MaxOutputBlockSize = (int)(((long)aBlockSize * aptThis->m_uiL + aptThis->m_uiM - 1) / aptThis->m_uiM);
        }

        /// <summary>
        /// Writes the m_iTapsPerPhase taps of phase aPhase (the output aPhase / m_uiL input samples
        /// after the newest input it weighs): a Blackman-windowed sinc delayed by half the taps,
        /// scaled to a gain of 1.
        /// </summary>
        private static void ComputePhase(CComplexPolyphaseSampleRateConverter* aptThis, uint aPhase, double* apdTaps)
        {
            int lTaps = aptThis->m_iTapsPerPhase;
            double lHalf = lTaps / 2.0;
            // Cutoff in cycles per input sample.
            double lCutoff = aptThis->m_dCutoff * Math.Min(aptThis->InputSampleRate, aptThis->OutputSampleRate) / aptThis->InputSampleRate;
            double lFraction = (double)aPhase / aptThis->m_uiL;
            double lSum = 0;
            for (int j = 0; j < lTaps; j++)
            {
                double lDistance = j + lFraction - lHalf;
                double lX = lDistance / lHalf;
                double lWindow = 0.42 + 0.5 * Math.Cos(Math.PI * lX) + 0.08 * Math.Cos(2 * Math.PI * lX);
                double lSinc = (lDistance == 0) ? 2 * lCutoff : Math.Sin(2 * Math.PI * lCutoff * lDistance) / (Math.PI * lDistance);
                apdTaps[j] = lSinc * lWindow;
                lSum += apdTaps[j];
            }
            for (int j = 0; j < lTaps; j++)
            {
                apdTaps[j] /= lSum;
            }
        }

        private static uint Gcd(uint aA, uint aB)
        {
            while (aB != 0)
            {
                uint lRest = aA % aB;
                aA = aB;
                aB = lRest;
            }
            return aA;
        }
    }
}
