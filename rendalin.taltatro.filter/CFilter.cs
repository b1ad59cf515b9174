using System;
using System.Runtime.InteropServices;

namespace rendalin.taltatro.filter
{
	/// <summary>
	/// The native FIR filter: its taps, in a native block of m_iTapCount doubles.
	/// </summary>
	public unsafe struct CFilter
	{
		public double* m_pdTaps;
		public int m_iTapCount;
	}

	/// <summary>
	/// The native calls of <see cref="Filter"/>.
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
		/// Constructs the filter in the block at aptThis with a native copy of the taps aCoefficients.
		/// </summary>
		internal static CFilter* Construct(CFilter* aptThis, double[] aCoefficients)
		{
			aptThis->m_pdTaps = (double*)NativeMemory.Alloc((nuint)aCoefficients.Length, sizeof(double));
			aptThis->m_iTapCount = aCoefficients.Length;
			aCoefficients.CopyTo(new Span<double>(aptThis->m_pdTaps, aCoefficients.Length));
			return aptThis;
		}

		/// <summary>
		/// Destroys the filter: frees its taps.
		/// </summary>
		internal static void Destruct(CFilter* aptThis)
		{
			NativeMemory.Free(aptThis->m_pdTaps);
			aptThis->m_pdTaps = null;
			aptThis->m_iTapCount = 0;
		}

		/// <summary>
		/// Frees a block from <see cref="@new"/>.
		/// </summary>
		internal static void delete(void* aptBlock)
		{
			NativeMemory.Free(aptBlock);
		}
	}
}
