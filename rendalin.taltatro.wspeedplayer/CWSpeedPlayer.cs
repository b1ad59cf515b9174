// Stand-in for the native player. The real one drives a sound device, which is not rebuilt here:
// this one only keeps the demodulator bandwidth, the frequency offset and the paused state that
// CWSpeedPlayerWrapper sets, and plays nothing.
using System.Runtime.InteropServices;

namespace rendalin.taltatro.wspeedplayer
{
	/// <summary>
	/// The native player's state.
	/// </summary>
	public struct CWSpeedPlayer
	{
		public double m_dDemodBW;
		public double m_dFreqOffset;
		public bool m_bPaused;
	}

	/// <summary>
	/// The native calls of <see cref="CWSpeedPlayerWrapper"/>; the names are those the wrapper
	/// calls.
	/// </summary>
	internal static unsafe class Module1
	{
		/// <summary>
		/// Allocates a raw block of aSize bytes.
		/// </summary>
		internal static void* @new(uint aSize)
		{
			return NativeMemory.Alloc(aSize);
		}

		/// <summary>
		/// Frees a block from <see cref="@new"/>.
		/// </summary>
		internal static void delete(void* aptBlock)
		{
			NativeMemory.Free(aptBlock);
		}

		/// <summary>
		/// Constructs the player in the block at aptThis: zero bandwidth and offset, not paused.
		/// </summary>
		internal static CWSpeedPlayer* Construct(CWSpeedPlayer* aptThis)
		{
			*aptThis = default(CWSpeedPlayer);
			return aptThis;
		}

		/// <summary>
		/// Destroys the player; the stand-in holds nothing to release.
		/// </summary>
		internal static void Destruct(CWSpeedPlayer* aptThis)
		{
		}

		/// <summary>
		/// Sets the demodulator bandwidth.
		/// </summary>
		internal static void SetDemodBW(CWSpeedPlayer* aptThis, double aDemodBW)
		{
			aptThis->m_dDemodBW = aDemodBW;
		}

		/// <summary>
		/// Sets the frequency offset.
		/// </summary>
		internal static void SetFreqOffset(CWSpeedPlayer* aptThis, double aFreqOffset)
		{
			aptThis->m_dFreqOffset = aFreqOffset;
		}

		/// <summary>
		/// Pauses playing.
		/// </summary>
		internal static void Pause(CWSpeedPlayer* aptThis)
		{
			aptThis->m_bPaused = true;
		}

		/// <summary>
		/// Resumes playing.
		/// </summary>
		internal static void Unpause(CWSpeedPlayer* aptThis)
		{
			aptThis->m_bPaused = false;
		}
	}
}
