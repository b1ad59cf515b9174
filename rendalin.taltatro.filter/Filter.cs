#define REMOVE_UNSAFE
using System;
using System.Runtime.CompilerServices;

namespace rendalin.taltatro.filter
{
	public partial class Filter : System.IDisposable
	{
		#region Declarations
		
				unsafe CFilter* m_ptImp;
				object m_tLocker;
		#endregion 
		#region Protected Methods

#if REMOVE_UNSAFE
		private void _remove_unsafe()
		{
			System.Threading.Monitor.Enter(m_tLocker);

			unsafe
			{
				CFilter* pw = m_ptImp; // own copy

				if (pw != null) // destroy own copy
				{
					Module1.Destruct(pw);
					Module1.delete(pw);
					m_ptImp = null; // mark this object discriptor invalid
				}
			}

			System.Threading.Monitor.Exit(m_tLocker);
		}
#endif
		#endregion

		#region Handled Processes

		void _safe_clean()
		{
			System.Threading.Monitor.Enter(m_tLocker);

			unsafe
			{
				CFilter* pw = m_ptImp; // own copy

				if (pw != null) // destroy own copy
				{
					Module1.Destruct(pw);
					Module1.delete(pw);
					m_ptImp = null; // mark this object discriptor invalid
				}
			}

			System.Threading.Monitor.Exit(m_tLocker);
		}

#if REMOVE_UNSAFE
		protected virtual void Dispose(bool disposing)
		{
			if (disposing){
				this._safe_clean();

				return;
			}

			this._remove_unsafe();
		}

#endif
		#endregion

		#region Proper Methods

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion

	}
}
