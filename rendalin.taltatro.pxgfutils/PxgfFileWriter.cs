namespace rendalin.taltatro.pxgfutils
{
	using System;
	using System.IO;
	using libpxgfnet;

	/// <summary>
	/// Wraps a write device and PxgfWriter, keeping the metadata last written and the total written
	/// time.
	/// </summary>
	public class PxgfFileWriter
	{
		private PxgfWriter m_tWriter;
		private PxgfFileWriteDevice m_tDevice;

		private int m_nNoSRSampleCount;

		public PxgfFileWriter()
		{
			m_tDevice = new PxgfFileWriteDevice();
			Message = string.Empty;
		}

		public void OpenFile(string aFile)
		{
			CloseFile();

			m_tDevice.OpenFile(aFile);
			// The writer is created only after the device opened, since an open failure throws out
			// of this method.
			m_tWriter = new PxgfWriter(m_tDevice);
		}

		public void CloseFile()
		{
			m_tDevice.CloseFile();

			// Closing resets every metadata value, so they must be written again for the next
			// file.
			WritenSecs = 0;
			Timestamp = new DateTime();
			Bandwidth = 0;
			CarrierFrequency = 0;
			DBFS = 0;
			SampleRate = 0;
			IQPacked = false;
			Message = string.Empty;

			m_nNoSRSampleCount = 0;
		}

		/// <summary>
		/// Writes the chunk and flushes it to the file. Value chunks set the matching metadata;
		/// sample chunks set Timestamp and add their duration to WritenSecs at the sample rate in
		/// force (micro-hertz). Samples written before any sample rate are counted once one comes.
		/// </summary>
		public void Write(PxgfChunk aChunk)
		{
			m_tWriter.Write(aChunk).Flush();

			switch (aChunk.Type)
			{
				case PxgfChunkType.CarrierFrequency:
					CarrierFrequency = ((PxgfChunk_CF)aChunk).CarrierFrequency;
					break;
				case PxgfChunkType.Bandwidth:
					Bandwidth = ((PxgfChunk_BW)aChunk).Bandwidth;
					break;
				case PxgfChunkType.DBFS:
					DBFS = ((PxgfChunk_DBFS)aChunk).DBFS;
					break;
				case PxgfChunkType.IQPacked:
					IQPacked = ((PxgfChunk_SIQP)aChunk).IQPacked;
					break;
				case PxgfChunkType.Text:
					Message = ((PxgfChunk_TXT)aChunk).Message;
					break;
				case PxgfChunkType.SampleRate:
					SampleRate = ((PxgfChunk_SR)aChunk).SampleRate;
					if (0 < SampleRate)
					{
						WritenSecs += m_nNoSRSampleCount * 1000000.0d / SampleRate;
						m_nNoSRSampleCount = 0;
					}
					break;
				default:
					Timestamp = aChunk.GetTimestamp();
					if (0 < SampleRate)
					{
						WritenSecs += aChunk.GetSampleCount() * 1000000.0d / SampleRate;
					}
					else
					{
						m_nNoSRSampleCount += aChunk.GetSampleCount();
					}
					break;
			}
		}

		public bool IsFileOpen
		{
			get
			{
				return m_tDevice.IsFileOpen;
			}
		}

		public string File
		{
			get
			{
				return m_tDevice.File;
			}
		}

		public long FileSize
		{
			get
			{
				return m_tDevice.FileSize;
			}
		}

		public long FilePosition
		{
			get
			{
				return m_tDevice.FilePosition;
			}
		}

		/// <summary>
		/// Accumulated time in seconds written to the file
		/// </summary>
		public double WritenSecs { get; private set; }

		/// <summary>
		/// Timestamp of the metadata
		/// </summary>
		public DateTime Timestamp { get; private set; }

		public ulong Bandwidth { get; private set; }

		public ulong CarrierFrequency { get; private set; }

		public uint DBFS { get; private set; }

		public ulong SampleRate { get; private set; }

		public bool IQPacked { get; private set; }

		public string Message { get; private set; }
	}
}
