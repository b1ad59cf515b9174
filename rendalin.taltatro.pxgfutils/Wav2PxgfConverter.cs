/*
 * Converts a PCM WAV file into a PXGF stream, either on a background task that can be cancelled or
 * synchronously on the caller's thread. Both entry points open a WavFileReader and a
 * PxgfFileWriteDevice, wrap the device in a PxgfWriter, hand them to _Convert and close both files
 * afterwards. _Convert writes a block of header chunks first. It then streams samples through
 * chunk builders whose finished chunks go straight to the writer, repeating the headers as data
 * time advances, reporting progress and flushing the builder at the end. A source whose rate lies
 * outside the PXGF range is resampled; any other source is passed on as 16-bit integers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using rendalin.taltatro.samplerateconverter;
using rendalin.taltatro.common;
using libpxgfnet;


namespace rendalin.taltatro.pxgfutils
{
	public class Wav2PxgfConverter
	{
		/// <summary>
		/// Lowest rate written to PXGF; a source below it, e.g. 48000 Hz, is resampled up to 384000
		/// Hz.
		/// </summary>
		public static readonly int MIN_PXGF_SAMPLERATE_HZ = 384000;
		public static readonly int MAX_PXGF_SAMPLERATE_HZ = SampleRateConverter.MAX_SAMPLE_RATE;

		/// <summary>
		/// Least span of data time, in seconds, between two repeats of the header chunks in the
		/// output.
		/// </summary>
		public const double PXGF_HEADERS_MIN_TIME_INTERVAL_SEC = 0.2;

		//

		private Task                   m_tConversionTask;
		/// <summary>
		/// Replaced by each Start; Stop cancels whichever source is current, and the task body
		/// reads the token from this field when it runs.
		/// </summary>
		private CancellationTokenSource m_tCancellSource;

		//

		public Wav2PxgfConverter ()
		{
			m_tCancellSource = new CancellationTokenSource ();
			// A completed task here lets the first Stop, called from Start, return at once instead
			// of blocking.
			m_tConversionTask = CompletedTask.Task;
		}

		public Task Start (	string         aInputFile, 
		                   string         aOutputFile, 
		                   ulong          aPxgfCarrierFrequencyMicroHz = 0, 
		                   Action<double> aProgressHandler = null)
		{
			return Start (aInputFile, aOutputFile, DateTime.UtcNow, aPxgfCarrierFrequencyMicroHz, aProgressHandler);
		}

		public Task Start (	string         aInputFile, 
		                    string         aOutputFile, 
		                    DateTime       aStartTimestamp,
		                    ulong          aPxgfCarrierFrequencyMicroHz = 0, 
		                    Action<double> aProgressHandler = null)
		{
			// Any earlier run of this instance is cancelled and waited for, so the new run does
			// not overlap it.
			Stop ();
			m_tCancellSource = new CancellationTokenSource ();

			// Exceptions from opening or converting, including the OperationCanceledException
			// raised on cancel, end up in the returned task. The files are closed in finally
			// either way.
			m_tConversionTask = Task.Factory.StartNew (
				() => {
					var lWavFileReader = new WavFileReader ();
					var lPxgfFileWriteDevice = new PxgfFileWriteDevice ();

					try
					{
						lWavFileReader.OpenFile (aInputFile);
						lPxgfFileWriteDevice.OpenFile (aOutputFile);

						if (lWavFileReader.IsFileOpen && lPxgfFileWriteDevice.IsFileOpen)
						{
							var lPxgfWriter = new PxgfWriter (lPxgfFileWriteDevice);
							_Convert (lWavFileReader, lPxgfWriter, aStartTimestamp, m_tCancellSource.Token, aPxgfCarrierFrequencyMicroHz, aProgressHandler);
						}
					}
					finally 
					{
						lWavFileReader.CloseFile ();
						lPxgfFileWriteDevice.CloseFile ();
					}
				}, 
				m_tCancellSource.Token
			);

			return m_tConversionTask;
		}

		/// <summary>
		/// Blocks until the current conversion ends. The catch swallows what Wait rethrows for a
		/// cancelled or failed run, so errors reach callers only through the task Start returned.
		/// </summary>
		public void Stop ()
		{
			m_tCancellSource.Cancel ();
			try
			{
				m_tConversionTask.Wait ();
			}
			catch	{}
		}

		//

		public static void ConvertSynchronous (string         aInputFile, 
		                                     string         aOutputFile, 
		                                     ulong          aPxgfCarrierFrequencyMicroHz = 0, 
		                                     Action<double> aProgressHandler = null)
		{
			ConvertSynchronous (aInputFile, aOutputFile, DateTime.UtcNow, aPxgfCarrierFrequencyMicroHz, aProgressHandler);
		}

		/// <summary>
		/// Runs the same steps as the task body in Start, but on the calling thread and without
		/// cancellation, so errors reach the caller directly.
		/// </summary>
		public static void ConvertSynchronous (string         aInputFile, 
		                        			   string         aOutputFile, 
		                        			   DateTime       aStartTimestamp,
		                        			   ulong          aPxgfCarrierFrequencyMicroHz = 0, 
		                        			   Action<double> aProgressHandler = null)
		{
			var lWavFileReader = new WavFileReader ();
			var lPxgfFileWriteDevice = new PxgfFileWriteDevice ();

			try
			{
				lWavFileReader.OpenFile (aInputFile);
				lPxgfFileWriteDevice.OpenFile (aOutputFile);

				if (lWavFileReader.IsFileOpen && lPxgfFileWriteDevice.IsFileOpen)
				{
					var lPxgfWriter = new PxgfWriter (lPxgfFileWriteDevice);
					_Convert (lWavFileReader, lPxgfWriter, aStartTimestamp, CancellationToken.None, aPxgfCarrierFrequencyMicroHz, aProgressHandler);
				}
			}
			finally
			{
				// Both files are closed also when the conversion throws.
				lWavFileReader.CloseFile ();
				lPxgfFileWriteDevice.CloseFile ();
			}
		}

		//

		private static void _Convert (WavFileReader    aWavFileReader, 
		                              PxgfWriter       aPxgfWriter, 
		                              DateTime         aStartTimestamp,
		                              CancellationToken aCancellationToken,
		                              ulong            aPxgfCarrierFrequencyMicroHz = 0, 
		                              Action<double>   aProgressHandler = null)
		{
			// The target rate is the source rate clamped into MIN..MAX, so resampling is skipped
			// only when the source is already inside that range.
			int lSourceSampleRate = (int)aWavFileReader.SampleRate;
			int lTargetSampleRate = (int)aWavFileReader.SampleRate;

			if (lTargetSampleRate < MIN_PXGF_SAMPLERATE_HZ)
			{
				lTargetSampleRate = MIN_PXGF_SAMPLERATE_HZ;
			}
			else if (lTargetSampleRate > MAX_PXGF_SAMPLERATE_HZ)
			{
				lTargetSampleRate = MAX_PXGF_SAMPLERATE_HZ;
			}

			//Заголовка

			var lHeaders = new PxgfChunk[] { 
				new PxgfChunk_CF (aPxgfCarrierFrequencyMicroHz),
				new PxgfChunk_BW ((ulong)lTargetSampleRate * 1000000), 					//Hz -> μHz
				new PxgfChunk_SR ((ulong)lTargetSampleRate * 1000000), 					//Hz -> μHz
				new PxgfChunk_SIQP (aWavFileReader.ChannelCount > 1) 					//IQ-пары
			};

			// Each chunk a builder completes is written straight to the output through this
			// handler.
			Action<PxgfChunk> lChunkPusher = (PxgfChunk aChunk) => {
				aPxgfWriter.Write (aChunk); 
			};

			foreach (var lHeader in lHeaders) 
			{
				aPxgfWriter.Write (lHeader);
			}

			//Выборки

			var lTimestamp    = aStartTimestamp;
			// Time of the last header repeat; it begins at the start timestamp because the headers
			// have just been written.
			var lLastTimestamp = aStartTimestamp;

			// Total data duration in seconds: bytes / bytes per sample set / rate, e.g. 1920000 /
			// 4 / 48000 = 10 s. Timestamps below are the start plus this duration times the
			// fraction of data read.
			double lDataTimeNorm = (double)aWavFileReader.DataSize / aWavFileReader.SampleSetSize / aWavFileReader.SampleRate;

			if (lSourceSampleRate != lTargetSampleRate) 
			{
				// Resampling path: blocks of 4096 sample sets are read as complex values,
				// resampled, narrowed to TComplexf and fed to a float IQ chunk builder.
				var lConverter = new SampleRateConverter (4800, lSourceSampleRate, lTargetSampleRate);

				var lPxgfChunkBuilder = new ChunkBuilderSFIQ (1023);
				lPxgfChunkBuilder.ChunkBuilt += lChunkPusher;

				do
				{
					// Checked once per block, so a cancel takes effect at the start of the next
					// block; the exception passes through the callers' finally blocks, which close
					// the files.
					aCancellationToken.ThrowIfCancellationRequested ();

					var lSampleSets        = aWavFileReader.ReadSampleSetsToComplex (4096);
					var lConvertedSamples   = lConverter.Calculate (lSampleSets).Select ((TComplex aSample) => { return (TComplexf)aSample; }).ToArray ();
					// Each block is stamped with the time at its start; the time is then moved to
					// the reader's new data position for the next block.
					lPxgfChunkBuilder.WriteSamples (lTimestamp, lConvertedSamples);

					lTimestamp = aStartTimestamp + TimeSpan.FromSeconds (aWavFileReader.DataPositionNorm * lDataTimeNorm);
					var lDelta_TimeS = lTimestamp - lLastTimestamp;

					// Headers repeat once at least 0.2 s of data time has passed since the last
					// repeat. For example, with 10 s of data they are written about every 0.2 s of
					// it.
					if (lDelta_TimeS.TotalSeconds >= PXGF_HEADERS_MIN_TIME_INTERVAL_SEC)
					{
						foreach (var lHeader in lHeaders) 
						{
							aPxgfWriter.Write (lHeader);
						}
						lLastTimestamp = lTimestamp;
					}

					if (aProgressHandler != null)
					{
						aProgressHandler (aWavFileReader.FilePositionNorm);
					}
				}
				while (aWavFileReader.FilePositionNorm < 1);

				// Writes what Flush returns for the samples still held in the builder after the
				// last block.
				aPxgfWriter.Write (lPxgfChunkBuilder.Flush ());
			}
			else
			{
				// Direct path: each read covers 32758 mono samples or 16379 multi-channel sample
				// sets, e.g. 16379 * 4 = 65516 bytes for 16-bit stereo.
				var lSampleBufferSize = (aWavFileReader.ChannelCount == 1) ? (16384 * 2 - 10) : (16384 - 5);
				var lChunkBufferSize = lSampleBufferSize * aWavFileReader.SampleSetSize;

				var lPxgfChunkBuilderIQ = new ChunkBuilderSSIQ (2048 - 1);	// -1 для возможности точной передачи начального времени с точностью до 1 нс
				var lPxgfChunkBuilderR = new ChunkBuilderSSR (2048 * 2 - 2);	// -2 для возможности точной передачи начального времени с точностью до 1 нс
				lPxgfChunkBuilderIQ.ChunkBuilt += lChunkPusher;
				lPxgfChunkBuilderR.ChunkBuilt += lChunkPusher;

				do
				{
					aCancellationToken.ThrowIfCancellationRequested ();

					var lBytes       = aWavFileReader.Read (lChunkBufferSize);
					// One short per channel sample; a short last read yields a shorter array.
					var lSamples      = new short[lBytes.Length / ((ushort)aWavFileReader.BitsPerSample / 8)];

					switch (aWavFileReader.BitsPerSample)
					{
						// The unsigned byte moves to the high byte and is offset: 0 becomes
						// -32768, 128 becomes 0 and 255 becomes 32512.
						case EWavFileBitsPerSample._8:
							for (var i = 0; i < lSamples.Length; i++)
							{
								var lShiftedValue = (ushort)(lBytes [i] << 8);
								lSamples [i] = (short)(lShiftedValue + Int16.MinValue);
							}
							break;

						case EWavFileBitsPerSample._16:
							for (var i = 0; i < lSamples.Length; i++)
							{
								lSamples [i] = BitConverter.ToInt16 (lBytes, i * 2);
							}
							break;

						// The three little-endian bytes fill bits 8..31, and the arithmetic shift
						// by 16 keeps the top 16 bits with their sign, dropping the lowest byte.
						case EWavFileBitsPerSample._24:
							for (var i = 0; i < lSamples.Length; i++)
							{
								int lShortValue32 = lBytes [i * 3] << 8 | lBytes [i * 3 + 1] << 16 | lBytes [i * 3 + 2] << 24;
								lShortValue32 >>= 16;
								lSamples [i] = (short)lShortValue32;
							}
							break;

						// Only the upper 16 bits of each 32-bit sample are kept, with their sign.
						case EWavFileBitsPerSample._32:
							for (var i = 0; i < lSamples.Length; i++) 
							{
								lSamples [i] = (short)(BitConverter.ToInt32 (lBytes, i * 4) >> 16);
							}
							break;
					}

					if (aWavFileReader.ChannelCount == 1)
					{
						lPxgfChunkBuilderR.WriteSamples (lTimestamp, lSamples);
					}
					else
					{
						var lSamplesTComplexI16 = new TComplexI16[lSamples.Length / aWavFileReader.ChannelCount];
						for (var i = 0; i < lSamplesTComplexI16.Length; i++)
						{
							lSamplesTComplexI16[i].I = lSamples[i * aWavFileReader.ChannelCount + 0];
							lSamplesTComplexI16[i].Q = lSamples[i * aWavFileReader.ChannelCount + 1];
						}
						lPxgfChunkBuilderIQ.WriteSamples (lTimestamp, lSamplesTComplexI16);
					}

					lTimestamp = aStartTimestamp + TimeSpan.FromSeconds (aWavFileReader.DataPositionNorm * lDataTimeNorm);
					var lDelta_TimeS = lTimestamp - lLastTimestamp;

					if (lDelta_TimeS.TotalSeconds >= PXGF_HEADERS_MIN_TIME_INTERVAL_SEC)
					{
						foreach (var lHeader in lHeaders) 
						{
							aPxgfWriter.Write (lHeader);
						}
						lLastTimestamp = lTimestamp;
					}

					if (aProgressHandler != null)
					{
						aProgressHandler (aWavFileReader.FilePositionNorm);
					}
				}
				while (aWavFileReader.FilePositionNorm < 1);

				// Only the builder that matches the channel count received samples, so only that
				// builder is flushed.
				if (aWavFileReader.ChannelCount == 1)
				{
					aPxgfWriter.Write (lPxgfChunkBuilderR.Flush ());
				}
				else
				{
					aPxgfWriter.Write (lPxgfChunkBuilderIQ.Flush ());
				}
			}
		}
	}
}
