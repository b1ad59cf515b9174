using System.Runtime.InteropServices;

namespace rendalin.taltatro.digitalagc
{
    /// <summary>
    /// The native AGC object. It holds its adaptation rate as a float.
    /// </summary>
    public struct CDigitalAGC
    {
        public float m_fLamta;
    }


    /// <summary>
    /// The native calls of <see cref="DigitalAGC"/>: allocation, construction, release and the
    /// adaptation rate.
    /// </summary>
    internal static unsafe class AgcNative
    {
        /// <summary>
        /// Allocates a raw block of aSize bytes.
        /// </summary>
        internal static void* @new(uint aSize)
        {
            return NativeMemory.Alloc(aSize);
        }


        /// <summary>
        /// Constructs the AGC in the block at aptThis, with a zero adaptation rate.
        /// </summary>
        internal static CDigitalAGC* Construct(CDigitalAGC* aptThis)
        {
            aptThis->m_fLamta = 0.0f;
            return aptThis;
        }


        /// <summary>
        /// Frees a block from <see cref="@new"/>.
        /// </summary>
        internal static void delete(void* aptBlock)
        {
            NativeMemory.Free(aptBlock);
        }


        internal static void SetLamta(CDigitalAGC* aptThis, float aLamta)
        {
            aptThis->m_fLamta = aLamta;
        }


        internal static float GetLamta(CDigitalAGC* aptThis)
        {
            return aptThis->m_fLamta;
        }
    }
}
