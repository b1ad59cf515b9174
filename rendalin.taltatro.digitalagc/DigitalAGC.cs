using System;

namespace rendalin.taltatro.digitalagc
{
    public partial class DigitalAGC:IDisposable
    {
        private unsafe CDigitalAGC* m_ptImp;
        object m_tLocker;
        double m_dHold;


        public unsafe DigitalAGC()
        {
            m_dHold = 1.0f;
            m_tLocker = new object();
            // Allocation and construction are separate steps; if the native constructor throws,
            // the raw block is freed and the exception rethrown so it does not leak. A null
            // allocation leaves m_ptImp null.
            CDigitalAGC* memory = (CDigitalAGC*)AgcNative.@new(24u);
            CDigitalAGC* instance;
            try
            {
                instance = memory != null ? AgcNative.Construct(memory) : null;
            }
            catch
            {
                AgcNative.delete(memory);
                throw;
            }
            m_ptImp = instance;
            // The default adaptation rate can only be applied once the native object exists.
            AgcNative.SetLamta(m_ptImp, 0.03f);
        }


        public unsafe double Lamta
        {
            get { return AgcNative.GetLamta(m_ptImp); }
            // The value is narrowed to float, so precision beyond single precision is lost on a
            // round trip.
            set { AgcNative.SetLamta(m_ptImp, (float)value); }
        }


        public double Hold
        {
            get { return m_dHold; }
            set { m_dHold = value; }
        }



        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed state (managed objects).
                ReleaseManaged();
            }
            else
            {
                // Free unmanaged resources.
                ReleaseUnmanaged();
            }
        }


        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
