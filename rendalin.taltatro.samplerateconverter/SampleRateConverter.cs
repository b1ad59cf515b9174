/*
 * Wraps a native complex polyphase sample-rate converter reached through m_ptImp, together with
 * two unmanaged scratch buffers of complex doubles: one sized to the block size and one sized to
 * the maximum output block size that the native object reports. The constructor allocates and
 * constructs the native object, initializes it with the two rates and the block size, then
 * allocates and zeroes both buffers. Each property setter and SetInputOutputSampleRate first
 * passes a changed value to the native object. It then frees and reallocates only the buffers
 * whose size depends on that value, reading the new size back from the native object. Disposal
 * goes through Dispose(bool).
 */
#region Styles

#pragma warning disable 1591

#endregion

using System;

namespace rendalin.taltatro.samplerateconverter
{
    public partial class SampleRateConverter
            : IDisposable
    {
        #region C++/CLI クラスの C# 部分

        /// <summary>
        /// Every property and method reads rates and sizes through this pointer, so the constructor
        /// must assign it before anything else touches the instance.
        /// </summary>
        private unsafe CComplexPolyphaseSampleRateConverter* m_ptImp;

        #endregion C++/CLI クラスの C# 部分

        private object m_tLocker = new object();

        public static readonly int MIN_SAMPLE_RATE = 8000;
        public static readonly int MAX_SAMPLE_RATE = 32000000;

        #region データ メンバ

        /// <summary>
        /// Holds BlockSize complex values; it is reallocated and zeroed whenever BlockSize changes.
        /// </summary>
        private unsafe std.complex<double>* m_ptTmpInput;

        /// <summary>
        /// Holds MaxOutputBlockSize complex values as read from the native object; it is rebuilt
        /// after either rate or the block size changes, because that maximum is read again after
        /// each change.
        /// </summary>
        private unsafe std.complex<double>* m_ptTmpOutput;

        #endregion データ メンバ

        /// <summary>
        /// サンプリング レート変換器を初期化します。
        /// </summary>
        /// <param name="BlockSize">処理単位サンプル数</param>
        /// <param name="InputSampleRate">入力サンプリング レート</param>
        /// <param name="OutputSampleRate">出力サンプリング レート</param>
        public unsafe SampleRateConverter(int BlockSize, int InputSampleRate, int OutputSampleRate)
                : base()
        {
            // Raw storage is obtained first and the native constructor runs on it afterwards, so a
            // throw during construction leaves only this block to free.
            CComplexPolyphaseSampleRateConverter* ptNative = (CComplexPolyphaseSampleRateConverter*)Module1.@new(80u);
            try
            {
                // メンバを 0 で初期化してからコンストラクタを呼び出す
                int* ptMembers = (int*)((byte*)ptNative + 64);
                // These three int fields are set to zero before ConstructConverter runs on the
                // storage.
                ptMembers[0] = 0;
                ptMembers[1] = 0;
                ptMembers[2] = 0;
                m_ptImp = Module1.ConstructConverter(ptNative);
            }
            catch (Exception)
            {
                // Only the raw storage is freed here, since m_ptImp is never assigned when
                // ConstructConverter throws.
                Module1.delete(ptNative);
                throw;
            }
            // C++ クラスを初期化
            Module1.InitializeConverter(
                    m_ptImp,
                    (uint)InputSampleRate, (uint)OutputSampleRate,
                    (uint)BlockSize, 0.45, 32);
            // 一時領域確保
            m_ptTmpInput = (std.complex<double>*)
            Module1.NewArray
                    (GetArrayByteSize((uint)BlockSize));
            // The loop clears indices BlockSize-1 down to 0 and is skipped when BlockSize is zero
            // or less. A negative BlockSize becomes a large uint in the cast above, and
            // GetArrayByteSize then caps the byte size at uint.MaxValue.
            try
            {
                // 0 クリア
                for (int i = BlockSize; --i >= 0; )
                {
                    *(m_ptTmpInput + i) = new std.complex<double>(0, 0);
                }
            }
            catch (Exception)
            {
                Module1.DeleteArray(m_ptTmpInput);
                throw;
            }
            // 一時領域確保
            m_ptTmpOutput = (std.complex<double>*)
            Module1.NewArray
                    (GetArrayByteSize((uint)m_ptImp->MaxOutputBlockSize));
            // The size comes from the native MaxOutputBlockSize, so this allocation must follow
            // InitializeConverter.
            try
            {
                // 0 クリア
                for (int i = m_ptImp->MaxOutputBlockSize; --i >= 0; )
                {
                    *(m_ptTmpOutput + i) = new std.complex<double>(0, 0);
                }
            }
            catch (Exception)
            {
                Module1.DeleteArray(m_ptTmpOutput);
                throw;
            }
        }

        #region プロパティ

        public unsafe int InputSampleRate
        {
            get
            {
                return (m_ptImp->InputSampleRate);
            }
            set
            {
                int OldInputSampleRate = m_ptImp->InputSampleRate;
                // Assigning the current rate does nothing, and both buffers keep their contents.
                if (value != OldInputSampleRate)
                {
                    Module1.SetInputSampleRate(m_ptImp, (uint)value);
                    // SetInputSampleRate must run before the reallocation, because the new size is
                    // read from MaxOutputBlockSize after the rate change. The input buffer depends
                    // only on BlockSize and is left untouched.
                    Module1.DeleteArray(m_ptTmpOutput);
                    // Clearing the field means it does not hold the freed pointer while NewArray
                    // runs.
                    m_ptTmpOutput = null;
                    // 一時領域確保
                    m_ptTmpOutput = (std.complex<double>*)
                    Module1.NewArray
                            (GetArrayByteSize((uint)m_ptImp->MaxOutputBlockSize));
                    try
                    {
                        // 0 クリア
                        for (int i = m_ptImp->MaxOutputBlockSize; --i >= 0; )
                        {
                            *(m_ptTmpOutput + i) = new std.complex<double>(0, 0);
                        }
                    }
                    catch (Exception)
                    {
                        Module1.DeleteArray(m_ptTmpOutput);
                        throw;
                    }
                }
            }
        }

        public unsafe int OutputSampleRate
        {
            get
            {
                return (m_ptImp->OutputSampleRate);
            }
            set
            {
                int OldOutputSampleRate = m_ptImp->OutputSampleRate;

                if (value != OldOutputSampleRate)
                {
                    // As with the input rate, the native rate is updated first so that
                    // MaxOutputBlockSize reflects the new output rate before the buffer is sized.
                    Module1.SetOutputSampleRate(m_ptImp, (uint)value);
                    Module1.DeleteArray(m_ptTmpOutput);
                    m_ptTmpOutput = null;
                    // 一時領域確保
                    m_ptTmpOutput = (std.complex<double>*)
                    Module1.NewArray
                            (GetArrayByteSize((uint)m_ptImp->MaxOutputBlockSize));
                    try
                    {
                        // 0 クリア
                        for (int i = m_ptImp->MaxOutputBlockSize; --i >= 0; )
                        {
                            *(m_ptTmpOutput + i) = new std.complex<double>(0, 0);
                        }
                    }
                    catch (Exception)
                    {
                        Module1.DeleteArray(m_ptTmpOutput);
                        throw;
                    }
                }
            }
        }

        public unsafe int BlockSize
        {
            get
            {
                return (m_ptImp->BlockSize);
            }
            set
            {
                int OldBlockSize = m_ptImp->BlockSize;
                if (value != OldBlockSize)
                {
                    // Both buffers depend on this value. The input buffer is rebuilt from the new
                    // BlockSize, then the output buffer from MaxOutputBlockSize as read after
                    // SetBlockSize.
                    Module1.SetBlockSize(m_ptImp, (uint)value);
                    // 一時領域解放
                    Module1.DeleteArray(m_ptTmpInput);
                    m_ptTmpInput = null;
                    // 一時領域確保
                    m_ptTmpInput = (std.complex<double>*)
                            Module1.NewArray
                                    (GetArrayByteSize((uint)m_ptImp->BlockSize));
                    try
                    {
                        // 0 クリア
                        for (int i = m_ptImp->BlockSize; --i >= 0; )
                        {
                            *(m_ptTmpInput + i) = new std.complex<double>(0, 0);
                        }
                    }
                    catch (Exception)
                    {
                        Module1.DeleteArray(m_ptTmpInput);
                        throw;
                    }
                    // 一時領域解放
                    Module1.DeleteArray(m_ptTmpOutput);
                    m_ptTmpOutput = null;
                    // 一時領域確保
                    m_ptTmpOutput = (std.complex<double>*)
                    Module1.NewArray
                            (GetArrayByteSize((uint)m_ptImp->MaxOutputBlockSize));
                    try
                    {
                        // 0 クリア
                        for (int i = m_ptImp->MaxOutputBlockSize; --i >= 0; )
                        {
                            *(m_ptTmpOutput + i) = new std.complex<double>(0, 0);
                        }
                    }
                    catch (Exception)
                    {
                        Module1.DeleteArray(m_ptTmpOutput);
                        throw;
                    }
                }
            }
        }

        #endregion プロパティ

        #region メソッド

        public unsafe void SetInputOutputSampleRate
                    (int aInputSampleRate, int aOutputSampleRate)
        {
            int OldInputSampleRate = m_ptImp->InputSampleRate;
            int OldOutputSampleRate = m_ptImp->OutputSampleRate;
            // Both rates go to the native object in one call, so the output buffer is rebuilt once
            // instead of twice as with the two separate setters. Nothing happens when both rates
            // are unchanged.
            if ((aInputSampleRate != OldInputSampleRate)
                    || (aOutputSampleRate != OldOutputSampleRate))
            {
                Module1.SetInputOutputSampleRates(
                        m_ptImp, (uint)aInputSampleRate, (uint)aOutputSampleRate);
                Module1.DeleteArray(m_ptTmpOutput);
                m_ptTmpOutput = null;
                // 一時領域確保
                m_ptTmpOutput = (std.complex<double>*)
                Module1.NewArray
                        (GetArrayByteSize((uint)m_ptImp->MaxOutputBlockSize));
                try
                {
                    // 0 クリア
                    for (int i = m_ptImp->MaxOutputBlockSize; --i >= 0; )
                    {
                        *(m_ptTmpOutput + i) = new std.complex<double>(0, 0);
                    }
                }
                catch (Exception)
                {
                    Module1.DeleteArray(m_ptTmpOutput);
                    throw;
                }
            }
        }

        // 配列確保のバイト数を求める（桁あふれ時は最大値）
        private static unsafe uint GetArrayByteSize(uint aCount)
        {
            // If the element is 16 bytes, a count of 1024 gives 16384 bytes.
            uint ElementSize = (uint)sizeof(std.complex<double>);
            // Dividing first avoids a wrapped product. With a 16-byte element, any count above
            // 268435455 returns uint.MaxValue instead of a small wrapped size.
            if (aCount <= uint.MaxValue / ElementSize)
            {
                return aCount * ElementSize;
            }
            return uint.MaxValue;
        }

        #endregion メソッド

        #region デストラクタ 関連

        /// <summary>
        /// Exactly one branch runs per call: ReleaseManaged when called from Dispose(), and
        /// ReleaseUnmanaged when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        #region IDisposable /implementation

        /// <summary>
        /// 現在のインスタンスによって使用されているすべてのリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After Dispose(true), the runtime is told not to run finalization for this instance.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable /implementation

        #endregion デストラクタ 関連
    }
}
#region Styles

#pragma warning restore 1591

#endregion
