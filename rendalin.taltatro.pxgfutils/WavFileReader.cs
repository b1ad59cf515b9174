/*
 * Reads PCM WAV files. OpenFile parses and checks the RIFF header, records the format values and
 * leaves the stream at the first data byte, treating everything up to the end of the file as
 * sample data. After that, Read hands out raw bytes, and ReadSampleSetsToComplex turns them into
 * normalised complex samples through a parser chosen at open time by channel count and bit depth.
 * Position properties translate between file offsets, data offsets, fractions of the data and
 * seconds. CloseFile resets every value to zero or empty and may be called at any time; OpenFile
 * calls it first.
 */
using System;
using System.IO;
using System.Linq;
using rendalin.taltatro.common;


namespace rendalin.taltatro.pxgfutils
{
	public class WavFileReader
	{
		const short PCM_FORMAT = 1;

		//

		public ushort           ChannelCount { get; private set; }
		public UInt32           SampleRate { get; private set; }
		public UInt32           ByteRate { get; private set; }
		public ushort           SampleSetSize { get; private set; }
		public EWavFileBitsPerSample BitsPerSample { get; private set; }

		public WavFileReader ()
		{
			File = string.Empty;
		}

		//Файл

		public virtual void OpenFile (string aFile)
		{
			CloseFile (); //Можно вызывать, даже во избежании создания битого объекта

			m_tFileStream = new FileStream (aFile, FileMode.Open, FileAccess.Read);
			m_tReader = new BinaryReader (m_tFileStream);

			try
			{
				//Аля - заголовок https://ru.wikipedia.org/wiki/WAV
				var lRiffString = m_tReader.ReadInt32 ();
				// The RIFF size field counts the bytes after the tag and the field itself, hence +
				// 8; a file shorter than that total is rejected.
				var lFileSize   = m_tReader.ReadUInt32 () + 8u;

				if (lFileSize > m_tFileStream.Length)
				{
					CloseFile ();
					throw new InvalidDataException ("The wav file is not valid or its format is not supported");
				}

				var lWaveString = m_tReader.ReadInt32 ();
				var lFmtString  = m_tReader.ReadInt32 ();

				var lFmtChankSize = m_tReader.ReadInt32 ();
				var lFmt = m_tReader.ReadInt16 ();

				// Only format code 1, integer PCM, is accepted.
				if (lFmt != PCM_FORMAT)
				{
					CloseFile ();
					throw new NotSupportedException ("Only PCM wav files are supported");
				}

				ChannelCount = m_tReader.ReadUInt16 ();
				SampleRate 	 = m_tReader.ReadUInt32 ();
				ByteRate 	 = m_tReader.ReadUInt32 ();
				SampleSetSize    = m_tReader.ReadUInt16 ();

				var lBps = m_tReader.ReadInt16 ();

				// The block size must equal bytes per sample times channels, e.g. 16 / 8 * 2 = 4.
				if (lBps/8* ChannelCount != SampleSetSize)
				{
					CloseFile ();
					throw new InvalidDataException ("The wav file is not valid or its format is not supported");
				}

				// The byte rate must equal block size times rate, e.g. 4 * 48000 = 192000.
				if (lBps/8 * ChannelCount * SampleRate != ByteRate)
				{
					CloseFile ();
					throw new InvalidDataException ("The wav file is not valid or its format is not supported");
				}

				// The bit depth must equal one of the EWavFileBitsPerSample values, since the same
				// value is cast to that enum below.
				var lBitsPerSampleVariants = Enum.GetValues (typeof(EWavFileBitsPerSample)).Cast<EWavFileBitsPerSample>();
				if (!lBitsPerSampleVariants.Any ((EWavFileBitsPerSample aValue) => { return lBps == (ushort)aValue; }))
				{
					CloseFile ();
					throw new NotSupportedException ("Only 8,16,24,32 bits per sample wav files are supported");
				}

				BitsPerSample = (EWavFileBitsPerSample)(ushort)lBps;

				// The fmt body is 16 bytes for plain PCM; any extra bytes are skipped so the next
				// read lands on the chunk that follows.
				var lBytesForCompleteHeader = lFmtChankSize - 16;

				if (lBytesForCompleteHeader > 0) {
					m_tReader.ReadBytes (lBytesForCompleteHeader);
				}
		
				//Начало DATA чанка
				m_tReader.ReadInt32 (); 
				// The tag and size of the chunk after fmt are read and not used; the data is taken
				// to run from here to the end of the file.
				m_tReader.ReadUInt32 ();
			}
			catch (EndOfStreamException)
			{
				// A file that ends inside the header is closed before the error goes on.
				CloseFile ();
				throw;
			}

			// For example, a 44-byte header in a 1920044-byte file gives 1920000 bytes of data; an
			// empty data part is rejected.
			DataSize = m_tFileStream.Length - m_tFileStream.Position;

			if (DataSize <= 0)
			{
				CloseFile ();
				throw new InvalidDataException ("The wav file is not valid or its format is not supported");
			}

			File = aFile;

			FileFormat = new WavFileFormat () {
				BitsPerSample = BitsPerSample,
				ChannelCount = ChannelCount,
				SampleRate = SampleRate
			};

			// Null for channel counts other than 1 or 2.
			m_tRawSamplesToComplex = _GetRawSamplesParser ((ushort)BitsPerSample, ChannelCount);
		}

		/// <summary>
		/// Streams are disposed only when open, then every field is cleared, so repeated calls do
		/// no harm.
		/// </summary>
		public void CloseFile ()
		{
			if (IsFileOpen)
			{
				m_tFileStream.Dispose ();
				m_tReader.Dispose ();
			}

			m_tFileStream = null;
			m_tReader = null;
			DataSize = 0;
			ChannelCount = 0;
			SampleRate = 0;
			ByteRate = 0;
			SampleSetSize = 0;
			BitsPerSample = (EWavFileBitsPerSample)0;

			File = string.Empty;

			FileFormat = new WavFileFormat () {
				BitsPerSample = BitsPerSample,
				ChannelCount = ChannelCount,
				SampleRate = SampleRate
			};
		}

		public bool IsFileOpen
		{
			get { return (m_tFileStream != null) && (m_tReader != null); }
		}

		public WavFileFormat FileFormat { get; private set; }

		//Чтение данных

		protected FileStream m_tFileStream;
		protected BinaryReader m_tReader;

		/// <summary>
		/// Near the end of the file fewer bytes than asked come back; when no file is open or for a
		/// non-positive length the array is empty.
		/// </summary>
		public byte[] Read (int aLength)
		{
			if (IsFileOpen && (aLength > 0))
			{
				return m_tReader.ReadBytes (aLength);
			}

			return new byte[0];
		}

		public TComplex[] ReadSampleSetsToComplex (int aSampleSetCount) //overflow не обрабатываем
		{
			// A short last read can leave a partial sample set, which the parsers drop by integer
			// division.
			var lLength = aSampleSetCount * SampleSetSize; //overflow не обрабатываем

			var lRawSamples = Read (lLength);
			return m_tRawSamplesToComplex (lRawSamples);
		}

		//Позиционирование

		public string File { get; private set; }

		public long FileSize
		{
			get { return IsFileOpen ? m_tFileStream.Length : 0; }
		}

		public long FilePosition
		{ 
			get { return IsFileOpen ? m_tFileStream.Position : 0; }
		}

		public double FilePositionNorm
		{
			// Fraction of the whole file read, header included; it reaches 1 at the end of the
			// file.
			get { return IsFileOpen ? (double)FilePosition / (double)FileSize : 0; }
		}

		//Позиционирование данных

		public long HeaderSize
		{
			// Bytes before the data, from the sizes found at open.
			get { return FileSize - DataSize; }
		}

		public long DataPosition
		{ 
			get { return IsFileOpen ? FilePosition - HeaderSize : 0; }
			set 
			{
				if (!IsFileOpen)
				{
					throw new InvalidOperationException ("A file must be opened first");
				}

				if (DataPosition != value)
				{
					// Rounded down to a whole sample set, e.g. 10 becomes 8 with 4-byte sets, so
					// reads stay aligned.
					value -= value % SampleSetSize; //Кратно размеру выборки

					m_tFileStream.Position = HeaderSize + value;
				}
			}
		}

		public long DataSize { get; private set; }

		public double DataPositionNorm
		{ 
			get { return IsFileOpen ? (double)DataPosition / (double)DataSize : 0;}
			set 
			{
				// Clamped to 0..1 before scaling by DataSize; e.g. 0.5 of 1920000 bytes seeks to
				// data offset 960000.
				if (value > 1)	
				{
					value = 1;
				}
				if (value < 0)  
				{
					value = 0;
				}

				DataPosition = (long)(value * DataSize);
			}
		}

		public double ReadSecs
		{ 
			// For example, 96000 bytes read at 192000 bytes/s gives 0.5 s.
			get { return IsFileOpen ? (double)DataPosition / ByteRate : 0; }
		}

		public double TotalSecs
		{
			get { return IsFileOpen ? (double)DataSize / ByteRate : 0; }
		}

		//

		private delegate TComplex[] RawSamplesToComplexHandler (byte[] aRawSamples);
		private RawSamplesToComplexHandler m_tRawSamplesToComplex;

		/// <summary>
		/// Picks the parser by channel count and bit depth; any other pair gives null.
		/// </summary>
		private static RawSamplesToComplexHandler _GetRawSamplesParser (int aBitsPerSample, int aChannelCount)
		{
			if (aChannelCount == 1)
			{
				if (aBitsPerSample == 8)
				{
					return _To_TComplex_As_PCM_1Chx8Bps;
				}
				else if (aBitsPerSample == 16)
				{
					return _To_TComplex_As_PCM_1Chx16Bps;
				}
				else if (aBitsPerSample == 24)
				{
					return _To_TComplex_As_PCM_1Chx24Bps;
				}
				else if (aBitsPerSample == 32)
				{
					return _To_TComplex_As_PCM_1Chx32Bps;
				}
			}
			else if (aChannelCount == 2)
			{
				if (aBitsPerSample == 8)
				{
					return _To_TComplex_As_PCM_2Chx8Bps;
				}
				else if (aBitsPerSample == 16)
				{
					return _To_TComplex_As_PCM_2Chx16Bps;
				}
				else if (aBitsPerSample == 24)
				{
					return _To_TComplex_As_PCM_2Chx24Bps;
				}
				else if (aBitsPerSample == 32)
				{
					return _To_TComplex_As_PCM_2Chx32Bps;
				}
			}

			return null;
		}

		//

		private static TComplex[] _To_TComplex_As_PCM_1Chx8Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 1;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			// Unsigned 8-bit values are recentred around 128 onto -1..1, so 128 gives 0.
			var C8bit_FloatConvert = 1.0 / 128;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C8bit_FloatConvert * (aRawSamples[i] - 128);
				lSamples[i].Q = 0;
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_2Chx8Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 2;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			var C8bit_FloatConvert = 1.0 / 128;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C8bit_FloatConvert * (aRawSamples[i * lSampleSetSize] - 128);
				lSamples[i].Q = C8bit_FloatConvert * (aRawSamples[i * lSampleSetSize + 1] - 128);
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_1Chx16Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 2;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			// Samples are scaled by 1/32767, so 32767 gives 1.0.
			var C16bit_FloatConvert = 1.0 / short.MaxValue;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C16bit_FloatConvert * BitConverter.ToInt16 (aRawSamples, i * lSampleSetSize);
				lSamples[i].Q = 0;
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_2Chx16Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 4;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			var C16bit_FloatConvert = 1.0 / short.MaxValue;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C16bit_FloatConvert * BitConverter.ToInt16 (aRawSamples, i * lSampleSetSize);
				lSamples[i].Q = C16bit_FloatConvert * BitConverter.ToInt16 (aRawSamples, i * lSampleSetSize + 2);
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_1Chx24Bps (byte[] aRawSamples) //принимает на вход 3байта сигнала
		{
			const int lSampleSetSize = 3;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			var C24bit_FloatConvert = 1.0 / (Math.Pow (2, 24) / 2);

			for (int i = 0; i < lSamples.Length; i++)
			{
				// The little-endian bytes go into bits 8..31 so the top byte carries the sign, and
				// the shift back by 8 sign-extends. For example, 00 00 80 gives -8388608, which
				// scales by 1/8388608 to -1.0.
				int lIntValue32 = aRawSamples[i * lSampleSetSize] << 8 | aRawSamples[i * lSampleSetSize + 1] << 16 | aRawSamples[i * lSampleSetSize + 2] << 24;

				lIntValue32 >>= 8;

				lSamples[i].I = C24bit_FloatConvert * lIntValue32;
				lSamples[i].Q = 0;
			}
			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_2Chx24Bps (byte[] aRawSamples) //принимает на вход 6байта сигнала
		{
			const int lSampleSetSize = 6;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			var C24bit_FloatConvert = 1.0 / (Math.Pow (2, 24) / 2);

			for (int i = 0; i < lSamples.Length; i++)
			{
				int lIntValue32_1 = aRawSamples[i * lSampleSetSize] << 8 | aRawSamples[i * lSampleSetSize + 1] << 16 | aRawSamples[i * lSampleSetSize + 2] << 24;
				// The second channel starts at byte 3 of the set and becomes Q.
				int lIntValue32_2 = aRawSamples[i * lSampleSetSize + 3] << 8 | aRawSamples[i * lSampleSetSize + 4] << 16 | aRawSamples[i * lSampleSetSize + 5] << 24;

				lIntValue32_1 >>= 8;
				lIntValue32_2 >>= 8;

				lSamples[i].I = C24bit_FloatConvert * lIntValue32_1;
				lSamples[i].Q = C24bit_FloatConvert * lIntValue32_2;
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_1Chx32Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 4;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			// Samples are scaled by 1/int.MaxValue, so 2147483647 gives 1.0.
			var C32bit_FloatConvert = 1.0 / int.MaxValue;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C32bit_FloatConvert * BitConverter.ToInt32 (aRawSamples, i * lSampleSetSize);
				lSamples[i].Q = 0;
			}

			return lSamples;
		}

		private static TComplex[] _To_TComplex_As_PCM_2Chx32Bps (byte[] aRawSamples)
		{
			const int lSampleSetSize = 8;

			var lSampleSetCount = aRawSamples.Length / lSampleSetSize;

			var lSamples = new TComplex[lSampleSetCount];

			var C32bit_FloatConvert = 1.0 / int.MaxValue;

			for (int i = 0; i < lSamples.Length; i++)
			{
				lSamples[i].I = C32bit_FloatConvert * BitConverter.ToInt32 (aRawSamples, i * lSampleSetSize);
				// The second channel, at byte offset 4, becomes Q.
				lSamples[i].Q = C32bit_FloatConvert * BitConverter.ToInt32 (aRawSamples, i * lSampleSetSize + 4);
			}

			return lSamples;
		}
	}
}
