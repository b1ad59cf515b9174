using System.Threading;

namespace rendalin.taltatro.digitalagc
{
    public partial class DigitalAGC
    {
        /// <summary>
        /// The disposing path: the native AGC is released like on the finalization path.
        /// </summary>
        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }


        /// <summary>
        /// Frees the native AGC under the lock and nulls the field, so a second release does
        /// nothing.
        /// </summary>
        private unsafe void ReleaseUnmanaged()
        {
            Monitor.Enter(m_tLocker);

            CDigitalAGC* lptImp = m_ptImp;
            if (lptImp != null)
            {
                AgcNative.delete(lptImp);
                m_ptImp = null;
            }

            Monitor.Exit(m_tLocker);
        }
    }
}
