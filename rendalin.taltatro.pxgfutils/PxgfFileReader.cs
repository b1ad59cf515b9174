/*
 * Reads a PXGF file through a PxgfFileReadDevice and a PxgfReader built on it, and keeps the
 * stream metadata and elapsed seconds as properties. OpenFile closes the previous file and resets
 * all state first, and it creates a reader only if the device opened the file. Seeking through
 * either position setter clamps the target and recomputes ReadSecs as a share of TotalSecs. It
 * then moves the device and calls Reset on the reader.
 */
namespace rendalin.taltatro.pxgfutils
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using libpxgfnet;

	public partial class PxgfFileReader
	{
		/// <summary>
		/// Only created when the device opened the file; null until then.
		/// </summary>
		private PxgfReader m_tReader;
		private PxgfFileReadDevice m_tDevice;

		private int m_nNoSRSampleCount;

		public PxgfFileReader()
		{
			m_tDevice = new PxgfFileReadDevice();
			Text = string.Empty;
		}

		public void OpenFile(string aFile)
		{
			// CloseFile resets the metadata and counters, so nothing carries over from the
			// previous file.
			CloseFile();

			m_tDevice.OpenFile(aFile);
			if (m_tDevice.IsFileOpen)
			{
				m_tReader = new PxgfReader(m_tDevice);
			}
		}

		public void CloseFile()
		{
			m_tDevice.CloseFile();

			ReadSecs = 0;
			Timestamp = new DateTime();
			Bandwidth = 0;
			CarrierFrequency = 0;
			dbFullScaleLevel = 0;
			SampleRate = 0;
			IsIQPacked = false;
			Text = string.Empty;

			m_nNoSRSampleCount = 0;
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
			set
			{
				if (0 > value)
				{
					value = 0;
				}
				if (value > FileSize)
				{
					value = FileSize;
				}

				// This must run before the device moves, because TotalSecs divides ReadSecs by the
				// current normalized position. For example, ReadSecs 10 at 0.5 gives 20 s in
				// total, so seeking to 0.25 sets ReadSecs to 5.
				ReadSecs = TotalSecs * (0 < FileSize ? (double)value / (double)FileSize : 0);

				m_tDevice.FilePosition = value;
				if (null != m_tReader)
				{
					m_tReader.Reset();
				}
			}
		}

		public double FilePositionNorm
		{
			get
			{
				return m_tDevice.FilePositionNorm;
			}
			set
			{
				if (0 > value)
				{
					value = 0;
				}
				if (1 < value)
				{
					value = 1;
				}

				// As in FilePosition, this is computed before the seek while TotalSecs still
				// matches the old position.
				ReadSecs = TotalSecs * value;

				m_tDevice.FilePositionNorm = value;
				if (null != m_tReader)
				{
					m_tReader.Reset();
				}
			}
		}

		public double ReadSecs { get; private set; }

		public double TotalSecs
		{
			get
			{
				// Extrapolates the total from the seconds read so far and the share of the file
				// already passed; it is 0 when closed or at the start of the file.
				if (IsFileOpen && 0 < FilePositionNorm)
				{
					return ReadSecs / FilePositionNorm;
				}
				return 0;
			}
		}

		public DateTime Timestamp { get; private set; }

		public ulong Bandwidth { get; private set; }

		public ulong CarrierFrequency { get; private set; }

		public uint dbFullScaleLevel { get; private set; }

		public ulong SampleRate { get; private set; }

		public bool IsIQPacked { get; private set; }

		public string Text { get; private set; }

		public PxgfMetaData GetCurrentMetaData()
		{
			return new PxgfMetaData() 
			{ 
				Timestamp = Timestamp, 
				Bandwidth = Bandwidth, 
				CarrierFrequency = CarrierFrequency, 
				dbFullScaleLevel = dbFullScaleLevel, 
				IsIQPacked = IsIQPacked, 
				SampleRate = SampleRate, 
				Text = Text,
			};
		}

		/// <summary>
		/// Lazily yields chunks from Read until it returns null. The break condition is checked
		/// after a chunk is yielded, so the matching chunk is still returned.
		/// </summary>
		public IEnumerable<PxgfChunk> GetChunkEnumerable(Func<PxgfChunk, bool> aBreakCondition = null)
		{
			PxgfChunk tCurrent = Read();
			while(null != tCurrent)
			{
				yield return tCurrent;
				if (null != aBreakCondition)
				{
					if (aBreakCondition(tCurrent))
					{
						break;
					}
				}

				tCurrent = Read();
			}
		}
	}
}
