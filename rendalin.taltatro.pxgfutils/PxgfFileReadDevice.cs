/*
 * Adapts a file opened for reading to the PxgfIODevice interface, so the base device can read it
 * through the On* overrides. OpenFile closes any earlier file before opening the new one. A failed
 * open leaves no stream, so the device is not valid and reads return -1, yet File still holds the
 * requested path. Position setters clamp into the file, and writes are refused with -1.
 */
namespace rendalin.taltatro.pxgfutils
{
	using System.IO;
	using libpxgfnet;

	public class PxgfFileReadDevice
		: PxgfIODevice
	{
		private FileStream m_tFileStream;

		public PxgfFileReadDevice()
		{
			File = string.Empty;
		}

		public void OpenFile(string aFile)
		{
			// Closing first means only one handle is ever held.
			CloseFile();
			try
			{
				m_tFileStream = new FileStream(aFile, FileMode.Open, FileAccess.Read);
			}
			catch
			{
				m_tFileStream = null;
			}
			File = aFile;
		}

		public void CloseFile()
		{
			if (null != m_tFileStream)
			{
				m_tFileStream.Close();
				m_tFileStream = null;
			}
			File = string.Empty;
		}

		public bool IsFileOpen
		{
			get
			{
				return (null != m_tFileStream);
			}
		}

		public string File { get; private set; }

		public long FileSize
		{
			get
			{
				if (IsFileOpen)
				{
					return m_tFileStream.Length;
				}
				return 0;
			}
		}

		public long FilePosition
		{
			get
			{
				if (IsFileOpen)
				{
					return m_tFileStream.Position;
				}
				return 0;
			}
			set
			{
				if (IsFileOpen)
				{
					if (0 > value)
					{
						value = 0;
					}
					else if (value > m_tFileStream.Length)
					{
						value = m_tFileStream.Length;
					}
					// The value is clamped to the range 0 to Length, so 150 on a 100-byte file
					// lands at 100, the end.
					m_tFileStream.Position = value;
				}
			}
		}

		public double FilePositionNorm
		{
			get
			{
				if (IsFileOpen)
				{
					// An open empty file gives 0, not 0/0.
					return 0 < FileSize ? (double)FilePosition / (double)FileSize : 0;
				}
				return 0;
			}
			set
			{
				if (IsFileOpen)
				{
					// For example, 0.25 on a 1000-byte file gives position 250; values outside
					// 0..1 are clamped by FilePosition.
					FilePosition = (long)(value * m_tFileStream.Length);
				}
			}
		}

		protected override bool OnIsValid()
		{
			return IsFileOpen;
		}

		protected override int OnRead(byte[] aBuffer, int aLength)
		{
			if (IsFileOpen)
			{
				int tResult = m_tFileStream.Read(aBuffer, 0, aLength);
				// A zero-byte read is mapped to -1, the same value a closed device returns.
				if (0 == tResult)
				{
					tResult = -1; // End of file
				}
				return tResult;
			}
			return -1;
		}

		protected override int OnWrite(byte[] aBuffer, int aLength)
		{
			return -1;
		}
	}
}
