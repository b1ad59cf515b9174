/*
 * Round-trips samples through the pxgfutils helpers inside a temporary directory created for each
 * test instance. Chunk builders split sample streams into fixed-size chunks. The PXGF file writer
 * and reader track metadata and elapsed seconds, and the reader seeks. WAV files are written, read
 * back, refused when their header is damaged, read as chunk streams and converted to PXGF at 384
 * kHz. xUnit creates a new class instance for each test, so each test gets its own directory,
 * which Dispose removes. Sample values come from _Value, so any expected value can be recomputed
 * from its index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using libpxgfnet;
using rendalin.taltatro.common;
using rendalin.taltatro.pxgfutils;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class PxgfUtilsTests : IDisposable
    {
        private static readonly DateTime TIMESTAMP = new DateTime(2024, 5, 6, 7, 8, 9);
        private const ulong CARRIER_UHZ = 7000000000000UL;
        /// <summary>
        /// The GUID suffix keeps the directories of different test instances apart.
        /// </summary>
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "pxgfutils_" + Guid.NewGuid().ToString("N"));

        public PxgfUtilsTests()
        {
            Directory.CreateDirectory(m_strDir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the files each test left behind.
            Directory.Delete(m_strDir, true);
        }

        private static short _Value(int aIdx)
        {
            // Maps an index to a value in -10000..9999 that steps by 37 and wraps every 20000, so
            // a sample read from the wrong position shows up as a wrong value. Example: index 300
            // gives 11100 % 20000 - 10000 = 1100.
            return (short)((aIdx * 37) % 20000 - 10000);
        }

        /// <summary>A 16-bit WAV of aSets sample sets, interleaved values _Value(0), _Value(1)...</summary>
        private string _Wav(string aName, byte aChannels, uint aRate, int aSets)
        {
            string lFile = Path.Combine(m_strDir, aName);
            var lWriter = new WavFileWriter();
            lWriter.OpenFile(lFile, aChannels, aRate, EWavFileBitsPerSample._16);
            // Each 16-bit value takes two bytes, with channels interleaved within each sample set.
            var lData = new byte[aSets * aChannels * 2];
            for (int i = 0; i < aSets * aChannels; i++)
                BitConverter.GetBytes(_Value(i)).CopyTo(lData, 2 * i);
            lWriter.Write(lData);
            lWriter.CloseFile();
            return lFile;
        }

        private static List<PxgfChunk> _ReadAll(PxgfFileReader aReader, string aFile)
        {
            aReader.OpenFile(aFile);
            // Enumerates the whole file and leaves the reader open at its end, so callers can
            // still query metadata and position.
            return aReader.GetChunkEnumerable().ToList();
        }

        [Fact]
        public void BuildersMakeChunksThatGiveTheirSamplesInEachPrecision()
        {
            // Seven samples 0.1 to 0.7 with Q negated. With chunks of 3, each builder raises two
            // full chunks through ChunkBuilt, and Flush returns the last chunk holding one sample.
            var lIn = Enumerable.Range(1, 7).Select(i => new TComplex { I = i / 10.0, Q = -i / 10.0 }).ToArray();
            var lChunks = new List<PxgfChunk>();
            var lSFIQ = new ChunkBuilderSFIQ(3);
            lSFIQ.ChunkBuilt += lChunks.Add;
            lSFIQ.WriteSamples(TIMESTAMP, lIn);
            lChunks.Add(lSFIQ.Flush());
            var lSSIQ = new ChunkBuilderSSIQ(3);
            lSSIQ.ChunkBuilt += lChunks.Add;
            // Each builder is fed a different input precision through conversions. SFR and SSR are
            // real-valued and keep only I, which is why Q is expected to be 0 for b of 2 and
            // above.
            lSSIQ.WriteSamples(TIMESTAMP, lIn.Select(s => (TComplexf)s));
            lChunks.Add(lSSIQ.Flush());
            var lSFR = new ChunkBuilderSFR(3);
            lSFR.ChunkBuilt += lChunks.Add;
            lSFR.WriteSamples(TIMESTAMP, lIn.Select(s => (TComplexI32)s));
            lChunks.Add(lSFR.Flush());
            var lSSR = new ChunkBuilderSSR(3);
            lSSR.ChunkBuilt += lChunks.Add;
            lSSR.WriteSamples(TIMESTAMP, lIn.Select(s => (TComplexI16)s));
            // This Flush is given a later timestamp, which only the final chunk carries, while the
            // other eleven keep TIMESTAMP.
            lChunks.Add(lSSR.Flush(TIMESTAMP.AddSeconds(1)));

            Assert.Equal(new[] { PxgfChunkType.SFIQ, PxgfChunkType.SSIQ, PxgfChunkType.SFR, PxgfChunkType.SSR },
                         lChunks.Select(c => c.Type).Distinct());
            // Seven samples at chunk size 3 give counts of 3, 3 and 1 for each of the four
            // builders.
            Assert.Equal(Enumerable.Repeat(new[] { 3, 3, 1 }, 4).SelectMany(a => a), lChunks.Select(c => c.GetSampleCount()));
            Assert.Equal(TIMESTAMP.AddSeconds(1), lChunks[11].GetTimestamp());
            Assert.All(lChunks.Take(11), c => Assert.Equal(TIMESTAMP, c.GetTimestamp()));
            for (int b = 0; b < 4; b++)
            {
                // Chunks 3b to 3b+2 belong to builder b, so concatenating their samples rebuilds
                // the seven inputs.
                var lOut = lChunks.Skip(3 * b).Take(3).SelectMany(c => c.GetSamplesDouble()).ToArray();
                for (int i = 0; i < 7; i++)
                {
                    Assert.Equal(lIn[i].I, lOut[i].I, 3);
                    Assert.Equal(b < 2 ? lIn[i].Q : 0, lOut[i].Q, 3);
                }
            }
            // The same sample in each precision, from an IQ and a real chunk
            Assert.Equal(0.5, lChunks[1].GetSamplesSingle().ElementAt(1).I, 3);
            // Chunk 4 is the second SSIQ chunk, and its sample 1 is input 5 with I 0.5. As a
            // 16-bit value that is 16383, just below 32767 × 0.5 = 16383.5. Chunk 10, from SSR,
            // gives the same value shifted into the upper 16 bits of its 32-bit view.
            Assert.Equal((short)16383, lChunks[4].GetSamplesI16().ElementAt(1).I);
            Assert.Equal(16383 << 16, lChunks[10].GetSamplesI32().ElementAt(1).I);
            Assert.Equal(-0.5, lChunks[4].GetSampleAt(1).Q, 3);
            Assert.Equal(0.5f, lChunks[7].GetSampleSingleAt(1).I, 3);
            // A sample rate chunk carries no samples.
            Assert.Equal(0, new PxgfChunk_SR(1).GetSampleCount());
        }

        [Fact]
        public void FileReaderReadsMetadataAndSecondsAndSeeks()
        {
            string lFile = Path.Combine(m_strDir, "u2.pxgf");
            var lDevice = new PxgfFileWriteDevice();
            lDevice.OpenFile(lFile);
            var lWriter = new PxgfWriter(lDevice);
            // 1000 samples before any sample rate, then 9 more seconds at 1 kHz
            lWriter.Write(new PxgfChunk_SSR(TIMESTAMP, new short[1000]));
            lWriter.Write(new PxgfChunk_CF(CARRIER_UHZ)).Write(new PxgfChunk_BW(800000000)).Write(new PxgfChunk_SIQP(true))
                   .Write(new PxgfChunk_DBFS(3)).Write(new PxgfChunk_TXT("note")).Write(new PxgfChunk_SR(1000000000));
            // Nine SSIQ chunks of 1000 samples, each one second at 1 kHz.
            for (int i = 1; i < 10; i++)
                lWriter.Write(new PxgfChunk_SSIQ(TIMESTAMP.AddSeconds(i), new TComplexI16[1000]));
            lDevice.CloseFile();

            var lReader = new PxgfFileReader();
            // 16 chunks in all: one SSR, six metadata chunks and nine SSIQ.
            Assert.Equal(16, _ReadAll(lReader, lFile).Count);
            // After a full read, the metadata holds the last value seen for each field, and
            // Timestamp is that of the last sample chunk.
            var lMeta = lReader.GetCurrentMetaData();
            Assert.Equal(new PxgfMetaData { Timestamp = TIMESTAMP.AddSeconds(9), Bandwidth = 800000000, CarrierFrequency = CARRIER_UHZ,
                                            dbFullScaleLevel = 3, IsIQPacked = true, SampleRate = 1000000000, Text = "note" }, lMeta);
            // The total is 10 s, so the 1000 samples ahead of the sample rate chunk count as a
            // full second.
            Assert.Equal(10, lReader.ReadSecs, 6);
            Assert.Equal(10, lReader.TotalSecs, 6);

            // Seeking to half the file lands at the 5 s point. The next chunk read is a sample
            // chunk, and it adds one second.
            lReader.FilePositionNorm = 0.5;
            Assert.Equal(5, lReader.ReadSecs, 6);
            var lNext = lReader.Read();
            Assert.Equal(PxgfChunkType.SSIQ, lNext.Type);
            Assert.Equal(lNext.GetTimestamp(), lReader.Timestamp);
            Assert.Equal(6, lReader.ReadSecs, 6);

            // Setting the byte position to 0 brings the seconds back to zero and restarts at the
            // leading SSR chunk.
            lReader.FilePosition = 0;
            Assert.Equal(0, lReader.ReadSecs);
            Assert.Equal(PxgfChunkType.SSR, lReader.Read().Type);
            lReader.CloseFile();
        }

        [Fact]
        public void FileWriterWritesChunksAndKeepsMetadata()
        {
            string lFile = Path.Combine(m_strDir, "u3.pxgf");
            var lWriter = new PxgfFileWriter();
            lWriter.OpenFile(lFile);
            Assert.True(lWriter.IsFileOpen);
            // 500 samples before any sample rate, then 2 more seconds at 1 kHz; the last chunk is no sample chunk
            var lChunks = new PxgfChunk[] { new PxgfChunk_SSR(TIMESTAMP, new short[500]), new PxgfChunk_CF(CARRIER_UHZ),
                                            new PxgfChunk_BW(800000000), new PxgfChunk_SIQP(true), new PxgfChunk_DBFS(3),
                                            new PxgfChunk_SR(1000000000), new PxgfChunk_SSIQ(TIMESTAMP.AddSeconds(1), new TComplexI16[1000]),
                                            new PxgfChunk_SSIQ(TIMESTAMP.AddSeconds(2), new TComplexI16[1000]), new PxgfChunk_TXT("note") };
            foreach (var lChunk in lChunks)
                lWriter.Write(lChunk);
            // Metadata is captured from the writer before closing. It is compared both to the
            // expected values and to what the reader derives from the file.
            var lWritten = new PxgfMetaData { Timestamp = lWriter.Timestamp, Bandwidth = lWriter.Bandwidth, CarrierFrequency = lWriter.CarrierFrequency,
                                              dbFullScaleLevel = lWriter.DBFS, IsIQPacked = lWriter.IQPacked, SampleRate = lWriter.SampleRate, Text = lWriter.Message };
            // The 500 samples before the rate count as half a second at 1 kHz, plus two
            // 1000-sample chunks, giving 2.5 s.
            Assert.Equal(2.5, lWriter.WritenSecs, 6);
            lWriter.CloseFile();
            Assert.False(lWriter.IsFileOpen);

            var lReader = new PxgfFileReader();
            var lRead = _ReadAll(lReader, lFile);
            Assert.Equal(lChunks.Select(c => c.Type), lRead.Select(c => c.Type));
            Assert.Equal(lChunks.Select(c => c.GetSampleCount()), lRead.Select(c => c.GetSampleCount()));
            Assert.Equal(new PxgfMetaData { Timestamp = TIMESTAMP.AddSeconds(2), Bandwidth = 800000000, CarrierFrequency = CARRIER_UHZ,
                                            dbFullScaleLevel = 3, IsIQPacked = true, SampleRate = 1000000000, Text = "note" }, lWritten);
            Assert.Equal(lWritten, lReader.GetCurrentMetaData());
            Assert.Equal(2.5, lReader.ReadSecs, 6);
            lReader.CloseFile();

            // Opening a missing file leaves the reader closed without throwing, and Read then
            // returns null.
            lReader.OpenFile(Path.Combine(m_strDir, "missing.pxgf"));
            Assert.False(lReader.IsFileOpen);
            Assert.Null(lReader.Read());
        }

        [Fact]
        public void WavWrittenIsReadBack()
        {
            var lReader = new WavFileReader();
            // 4000 sets at 8000 Hz make 0.5 s.
            lReader.OpenFile(_Wav("u4.wav", 2, 8000, 4000));
            Assert.Equal(new WavFileFormat { ChannelCount = 2, SampleRate = 8000, BitsPerSample = EWavFileBitsPerSample._16 }, lReader.FileFormat);
            Assert.Equal(0.5, lReader.TotalSecs);
            var lSamples = lReader.ReadSampleSetsToComplex(4000);
            Assert.Equal(0.5, lReader.ReadSecs);
            lReader.CloseFile();
            for (int i = 0; i < 4000; i++)
            {
                Assert.Equal(_Value(2 * i) / 32767.0, lSamples[i].I, 9);
                Assert.Equal(_Value(2 * i + 1) / 32767.0, lSamples[i].Q, 9);
            }
        }

        /// <summary>
        /// Each case overwrites one byte of a valid file and expects OpenFile to throw the given
        /// type and leave the reader closed.
        /// </summary>
        [Theory]
        [InlineData(7, 0x7F, typeof(InvalidDataException))]    // RIFF size beyond the file
        [InlineData(20, 3, typeof(NotSupportedException))]      // not PCM
        [InlineData(32, 3, typeof(InvalidDataException))]       // block align wrong
        public void BadWavIsRefused(int aOffset, byte aValue, Type aException)
        {
            string lFile = _Wav("bad.wav", 2, 8000, 10);
            var lBytes = File.ReadAllBytes(lFile);
            lBytes[aOffset] = aValue;
            File.WriteAllBytes(lFile, lBytes);
            var lReader = new WavFileReader();
            Assert.Throws(aException, () => lReader.OpenFile(lFile));
            Assert.False(lReader.IsFileOpen);
        }

        [Fact]
        public void WavReadAsChunksWithHeadersEachSecond()
        {
            var lReader = new WavFilePxgfReader();
            // 20001 sets at 8 kHz, read in chunks of 1000 sets. Each second holds 4 header chunks
            // and 8 sample chunks. The third block has 4 full chunks and one of a single set, so
            // 12 + 12 + 9 = 33 chunks.
            lReader.OpenFile(_Wav("u5.wav", 2, 8000, 20001));
            var lChunks = lReader.GetChunkEnumerable(1000).ToList();
            lReader.CloseFile();

            // 4 header chunks, then 8 chunks (1 s), headers again... the last chunk holds the one set left
            Assert.Equal(new[] { 0, 12, 24 }, lChunks.Select((c, i) => c.Type == PxgfChunkType.SampleRate ? i : -1).Where(i => 0 <= i));
            Assert.Equal(33, lChunks.Count);
            // Sample rates are stored in micro-hertz, so 8000 Hz becomes 8000000000.
            Assert.Equal(8000000000UL, ((PxgfChunk_SR)lChunks[0]).SampleRate);
            var lSamples = lChunks.SelectMany(c => c.GetSamplesI16()).ToArray();
            Assert.Equal(20001, lSamples.Length);
            Assert.Equal(Enumerable.Range(0, 40002).Select(_Value), lSamples.SelectMany(s => new[] { s.I, s.Q }));
        }

        [Theory]
        [InlineData(2, 48000, false)]   // resampled to 384 kHz
        [InlineData(1, 384000, true)]   // written directly
        public void WavConvertedToPxgf(byte aChannels, uint aRate, bool aStart)
        {
            // Half a second of sets at the source rate.
            string lWav = _Wav("u6.wav", aChannels, aRate, (int)aRate / 2);
            string lPxgf = Path.Combine(m_strDir, "u6.pxgf");
            var lProgress = new List<double>();
            // Both entry points are expected to produce the same result.
            if (aStart)
                new Wav2PxgfConverter().Start(lWav, lPxgf, TIMESTAMP, CARRIER_UHZ, lProgress.Add).Wait();
            else
                Wav2PxgfConverter.ConvertSynchronous(lWav, lPxgf, TIMESTAMP, CARRIER_UHZ, lProgress.Add);

            // The last progress report is exactly 1.
            Assert.Equal(1, lProgress.Last());
            var lReader = new PxgfFileReader();
            var lChunks = _ReadAll(lReader, lPxgf);
            // Either way the output is 384 kHz, stored in micro-hertz, with bandwidth equal to the
            // sample rate. Two channels mark the file as IQ packed.
            Assert.Equal(384000000000UL, lReader.SampleRate);
            Assert.Equal(384000000000UL, lReader.Bandwidth);
            Assert.Equal(CARRIER_UHZ, lReader.CarrierFrequency);
            Assert.Equal(aChannels == 2, lReader.IsIQPacked);
            // 0.5 s at 384 kHz is 192000 samples, whether or not the input was resampled.
            Assert.Equal(192000, lChunks.Sum(c => c.GetSampleCount()));
            Assert.Equal(TIMESTAMP, lChunks.First(c => c.HasTimestamp()).GetTimestamp());
            Assert.Equal(0.5, lReader.ReadSecs, 6);
            Assert.Equal(0.5, lReader.TotalSecs, 6);
            // Only the mono 384 kHz case skips resampling, so its values must match the WAV
            // exactly.
            if (aChannels == 1)
                Assert.Equal(Enumerable.Range(0, 192000).Select(_Value), lChunks.SelectMany(c => c.GetSamplesI16()).Select(s => s.I));
            lReader.CloseFile();
        }

        [Fact]
        public void EightBitWavIsCentred()
        {
            // 48 kHz 8-bit I/Q: a 3000 Hz tone of amplitude 100 around 128, resampled by the converter
            string lWav = Path.Combine(m_strDir, "u6b.wav");
            // 0.5 s of stereo 8-bit sets at 48 kHz.
            var lData = new byte[2 * 24000];
            for (int i = 0; i < 24000; i++)
            {
                // 8-bit samples are unsigned with 128 as zero, so the tone spans 28 to 228.
                lData[2 * i] = (byte)(128 + Math.Round(100 * Math.Cos(2 * Math.PI * 3000 * i / 48000)));
                lData[2 * i + 1] = (byte)(128 + Math.Round(100 * Math.Sin(2 * Math.PI * 3000 * i / 48000)));
            }
            var lWriter = new WavFileWriter();
            lWriter.OpenFile(lWav, 2, 48000, EWavFileBitsPerSample._8);
            lWriter.Write(lData);
            lWriter.CloseFile();
            string lPxgf = Path.Combine(m_strDir, "u6b.pxgf");
            Wav2PxgfConverter.ConvertSynchronous(lWav, lPxgf, TIMESTAMP, CARRIER_UHZ, null);
            var lReader = new PxgfFileReader();
            var lSamples = _ReadAll(lReader, lPxgf).SelectMany(c => c.GetSamplesDouble()).ToArray();
            lReader.CloseFile();
            // Correlates the samples with a complex exponential at aHz over the 384 kHz output,
            // multiplying by e^(-j2πft), and divides by the sample count. This gives the average
            // amplitude at that frequency, about 1 for a full-scale tone.
            Func<double, double> lMagnitude = aHz =>
            {
                double lRe = 0, lIm = 0;
                for (int i = 0; i < lSamples.Length; i++)
                {
                    double lPhase = -2 * Math.PI * aHz * i / 384000;
                    lRe += lSamples[i].I * Math.Cos(lPhase) - lSamples[i].Q * Math.Sin(lPhase);
                    lIm += lSamples[i].I * Math.Sin(lPhase) + lSamples[i].Q * Math.Cos(lPhase);
                }
                return Math.Sqrt(lRe * lRe + lIm * lIm) / lSamples.Length;
            };
            // 100 out of about 128 is roughly 0.78 of full scale at 3000 Hz. The near-zero value
            // at DC shows that the 128 offset was removed.
            Assert.InRange(lMagnitude(3000), 0.7, 0.85);
            Assert.InRange(lMagnitude(0), 0, 0.01);

            // Read as chunks, 128 is silence and 0 and 255 the ends of the scale
            lWriter.OpenFile(lWav, 2, 48000, EWavFileBitsPerSample._8);
            // Expected 0, -32768, 32512 and 0, which is (v - 128) × 256. For example, (255 - 128)
            // × 256 = 32512.
            lWriter.Write(new byte[] { 128, 0, 255, 128 });
            lWriter.CloseFile();
            var lWavReader = new WavFilePxgfReader();
            lWavReader.OpenFile(lWav);
            var lI16 = lWavReader.GetChunkEnumerable(1000).SelectMany(c => c.GetSamplesI16()).ToArray();
            lWavReader.CloseFile();
            Assert.Equal(new short[] { 0, -32768, 32512, 0 }, lI16.SelectMany(s => new[] { s.I, s.Q }));
        }

        [Fact]
        public void StopCancelsConversion()
        {
            string lWav = _Wav("u6s.wav", 2, 48000, 48000);
            string lPxgf = Path.Combine(m_strDir, "u6s.pxgf");
            var lStarted = new ManualResetEventSlim();
            var lRelease = new ManualResetEventSlim();
            int lCalls = 0;
            var lConverter = new Wav2PxgfConverter();
            // The progress callback blocks the conversion on its first call until lRelease is set
            // or 5 s pass, holding the converter mid-run while Stop is called.
            var lTask = lConverter.Start(lWav, lPxgf, TIMESTAMP, CARRIER_UHZ, p => { lCalls++; lStarted.Set(); lRelease.Wait(5000); });
            Assert.True(lStarted.Wait(5000));
            // The release comes 100 ms later from another thread. Because IsCanceled is asserted
            // right after Stop, Stop must return only once the task has ended as cancelled.
            Task.Run(() => { Thread.Sleep(100); lRelease.Set(); });
            lConverter.Stop();

            Assert.True(lTask.IsCanceled);
            // A single progress call means the cancellation took effect before another report.
            Assert.Equal(1, lCalls);
            var lReader = new PxgfFileReader();
            int lCount = _ReadAll(lReader, lPxgf).Sum(c => c.GetSampleCount());
            lReader.CloseFile();
            // The partial file is still readable and holds some, but not all, of the 384000
            // samples that a full second at 384 kHz would give.
            Assert.InRange(lCount, 1, 384000 - 1);
        }
    }
}
