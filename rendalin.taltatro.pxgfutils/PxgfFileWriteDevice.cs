/*
 * Adapts a file opened for writing to the PxgfIODevice interface. OpenFile closes any earlier
 * stream and creates or truncates the target, and CloseFile flushes before closing. Reads are
 * refused with -1, and writes go straight to the stream, reporting the full length as written.
 */
namespace rendalin.taltatro.pxgfutils
{
	using System.IO;
	using libpxgfnet;

	public class PxgfFileWriteDevice
		: PxgfIODevice
	{
		private FileStream m_tFileStream;

		public PxgfFileWriteDevice()
		{
			File = string.Empty;
		}

		public void OpenFile(string aFile)
		{
			CloseFile();

			// FileMode.Create truncates an existing file, and an open failure throws to the
			// caller, unlike in the read device.
			m_tFileStream = new FileStream(aFile, FileMode.Create);
			File = aFile;
		}

		public void CloseFile()
		{
			if (null != m_tFileStream)
			{
				m_tFileStream.Flush();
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
		}

		protected override bool OnIsValid()
		{
			return IsFileOpen;
		}

		protected override int OnRead(byte[] aBuffer, int aLength)
		{
			return -1;
		}

		protected override int OnWrite(byte[] aBuffer, int aLength)
		{
			if (IsFileOpen)
			{
				m_tFileStream.Write(aBuffer, 0, aLength);
				return aLength;
			}
			return -1;
		}
	}
}
