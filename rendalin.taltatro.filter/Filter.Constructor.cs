namespace rendalin.taltatro.filter
{
	public partial class Filter
	{
		/// <summary>
		/// Creates the native filter with the taps aCoefficients, and the lock that Dispose takes.
		/// </summary>
		public unsafe Filter(double[] aCoefficients)
		{
			m_tLocker = new object();
			CFilter* lptMemory = (CFilter*)Module1.@new((uint)sizeof(CFilter));
			try
			{
				m_ptImp = Module1.Construct(lptMemory, aCoefficients);
			}
			catch
			{
				Module1.delete(lptMemory);
				throw;
			}
		}
	}
}
