using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace rendalin.taltatro.commongui
{
	/// <summary>
	/// Keeps the visible rows contiguous in one unmanaged block, so Buffer with ByteCount can
	/// always be handed out as a single bitmap region.
	/// </summary>
	public class ScrollingARGBBitmapBuffer
	{
		private IntPtr m_tBufferStart, m_tBufferEnd, m_tBmpStart,m_tBmpEnd, m_tBmpWrite;
		private int m_nColumnIdx = 0, m_nWrittenLineCount = 0;

		public ScrollingARGBBitmapBuffer ()
		{
			this.m_tBufferStart = this.m_tBufferEnd =this.m_tBmpStart = this.m_tBmpWrite = IntPtr.Zero;
		}

		/// <summary>
		/// The unmanaged block is freed when the buffer is collected.
		/// </summary>
		~ScrollingARGBBitmapBuffer()
		{
			if(this.m_tBufferStart != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this.m_tBufferStart);
			}
		}

		public int PixelWidth { get; private set; }
		public int PixelHeight { get; private set; }
		public int Stride { get { return 4*PixelWidth; } }
		public int LineCount { get { return this.m_nWrittenLineCount; } }
		public int ByteCount { get { return this.m_nWrittenLineCount * Stride; } }
		public IntPtr Buffer { get { return this.m_tBmpStart; } }
		public double DpiX { get; private set; }
		public double DpiY { get; private set; }

		public void Reset(int aPixelWidth, int aPixelHeight, double aDpiX, double aDpiY)
		{
			this.PixelWidth = aPixelWidth > 0 ? aPixelWidth : 1;
			this.PixelHeight = aPixelHeight > 0 ? aPixelHeight : 1;
			this.DpiX = aDpiX > 0.0 ? aDpiX : 1.0;
			this.DpiY = aDpiY > 0.0 ? aDpiY : 1.0;

			if(this.m_tBufferStart != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this.m_tBufferStart);
				this.m_tBufferStart = IntPtr.Zero;
			}
			// Room for 2*H rows. For example, H=3 gives 6 rows, so the window can slide forward
			// H rows before it must jump back.
			int nAllocSize = 2 * this.Stride * this.PixelHeight;
			this.m_tBufferStart = Marshal.AllocHGlobal(nAllocSize);
			this.m_tBufferEnd = IntPtr.Add(this.m_tBufferStart, nAllocSize);
			this.m_tBmpStart = this.m_tBmpEnd = this.m_tBmpWrite = this.m_tBufferStart;
			this.m_nWrittenLineCount = this.m_nColumnIdx = 0;
		}

		public unsafe void WritePixels(IEnumerable<UInt32> aARGBPixels)
		{
			bool bBmpChanged = false;
			UInt32* pBmpDataPtr = (UInt32*)this.m_tBmpWrite.ToPointer();
			foreach (UInt32 nARGBPixel in aARGBPixels)
			{
				*pBmpDataPtr = nARGBPixel;
				pBmpDataPtr++;
				// A partial row stays uncounted until its last pixel arrives and is kept across
				// calls.
				m_nColumnIdx = (m_nColumnIdx + 1) % this.PixelWidth;

				if (m_nColumnIdx == 0)
				{
					this.m_nWrittenLineCount++;
					if(this.m_nWrittenLineCount > this.PixelHeight)
					{
						// Once the window is over height, the newest row is also copied over the
						// oldest row at m_tBmpStart before the start moves past it. By the time
						// the buffer end is reached, the block's front already holds the latest
						// H rows.
						IntPtr srcPtr = IntPtr.Subtract(new IntPtr(pBmpDataPtr), this.Stride);
						UInt32* pSrcDataPtr = (UInt32*)srcPtr.ToPointer();
						UInt32* pDestDataPtr = (UInt32*)this.m_tBmpStart.ToPointer();
						for(int i=0; i<this.PixelWidth; i++)
						{
							*pDestDataPtr = *pSrcDataPtr;
							pDestDataPtr++;
							pSrcDataPtr++;
						}
						this.m_tBmpStart = IntPtr.Add(this.m_tBmpStart, this.Stride);
						this.m_nWrittenLineCount--;
					}
					// At the end, the window jumps back to the front copies, and writing resumes
					// right after its H rows.
					if(new IntPtr(pBmpDataPtr) == this.m_tBufferEnd)
					{
						this.m_tBmpStart = this.m_tBufferStart;
						pBmpDataPtr = (UInt32*)IntPtr.Add(this.m_tBmpStart, this.ByteCount).ToPointer();
					}
					bBmpChanged = true;
				}
			}

			// A partial row's position is kept, so the next call continues it.
			this.m_tBmpWrite = new IntPtr(pBmpDataPtr);
			if(bBmpChanged && BufferChanged!=null)
			{
				BufferChanged(this, EventArgs.Empty);
			}
		}

		public void Clear()
		{
			this.m_tBmpStart = this.m_tBmpEnd = this.m_tBmpWrite = this.m_tBufferStart;
			this.m_nWrittenLineCount = this.m_nColumnIdx = 0;
			if (BufferChanged != null)
			{
				BufferChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler BufferChanged;
	}
}
