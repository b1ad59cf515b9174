using System;
using System.Threading;

namespace rendalin.taltatro.wspeedplayer
{
	public class CWSpeedPlayerWrapper : IDisposable
	{
		private unsafe CWSpeedPlayer* m_ptWSpeedPlayer;
		private object m_tLocker;

		public unsafe CWSpeedPlayerWrapper()
		{
			this.m_tLocker = new object();
			// If this 48-byte allocation returns null, the field stays null and every public
			// method does nothing.
			CWSpeedPlayer* lptMemory = (CWSpeedPlayer*)Module1.@new(48u);
			bool lbConstructed = false;
			CWSpeedPlayer* lptImp;
			try
			{
				if (lptMemory != null)
				{
					lptImp = Module1.Construct(lptMemory);
					lbConstructed = true;
				}
				else
				{
					lptImp = null;
					lbConstructed = true;
				}
			}
			finally
			{
				// lbConstructed stays false only if the call on the new block throws; the block is
				// then freed here so it does not leak, and the exception still propagates.
				if (!lbConstructed)
				{
					Module1.delete(lptMemory);
				}
			}
			this.m_ptWSpeedPlayer = lptImp;
		}

		private unsafe void ReleasePlayer()
		{
			Monitor.Enter(this.m_tLocker);

			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.Destruct(ptWSpeedPlayer);
				Module1.delete(ptWSpeedPlayer);
				// Nulling the field under the lock makes a second release do nothing, and makes
				// the public methods below skip the native calls.
				this.m_ptWSpeedPlayer = null;
			}

			Monitor.Exit(this.m_tLocker);
		}

		private unsafe void FinalizePlayer()
		{
			Monitor.Enter(this.m_tLocker);

			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.Destruct(ptWSpeedPlayer);
				Module1.delete(ptWSpeedPlayer);
				this.m_ptWSpeedPlayer = null;
			}

			Monitor.Exit(this.m_tLocker);
		}

		public unsafe void SetDemodBW(double aDemodBW)
		{
			// The field is read once under the lock, so the null check and the call use the same
			// pointer, and a release on another thread cannot free it in between.
			Monitor.Enter(this.m_tLocker);
			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.SetDemodBW(ptWSpeedPlayer, aDemodBW);
			}
			Monitor.Exit(this.m_tLocker);
		}

		public unsafe void SetFreqOffset(double aFreqOffset)
		{
			Monitor.Enter(this.m_tLocker);
			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.SetFreqOffset(ptWSpeedPlayer, aFreqOffset);
			}
			Monitor.Exit(this.m_tLocker);
		}

		public unsafe void Pause()
		{
			Monitor.Enter(this.m_tLocker);
			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.Pause(ptWSpeedPlayer);
			}
			Monitor.Exit(this.m_tLocker);

		}

		public unsafe void Unpause()
		{
			Monitor.Enter(this.m_tLocker);
			CWSpeedPlayer* ptWSpeedPlayer = this.m_ptWSpeedPlayer;
			if (ptWSpeedPlayer != null)
			{
				Module1.Unpause(ptWSpeedPlayer);
			}
			Monitor.Exit(this.m_tLocker);

		}

		protected virtual void Dispose(bool disposing)
		{
			// Dispose() passes true; false is the finalization path.
			if (disposing)
			{
				this.ReleasePlayer();
			}
			else
			{
				this.FinalizePlayer();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
