using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using libpxgfnet;
using rendalin.taltatro.pxgfutils;
using rendalin.taltatro.stubs;
using rendalin.taltatro.taltatroediting;
using Xunit;

namespace rendalin.taltatro.tests
{
    /// <summary>
    /// The non-visual parts of the program (taltatroediting) on a recording converted by the program's own
    /// converter: an IQ tone 24 kHz above the carrier, 384 kHz, 0.6 s.
    /// </summary>
    public class TaltatroEditingTests : IDisposable
    {
        private const uint SAMPLE_RATE = 384000;
        private readonly string m_strDir;
        private readonly string m_strPxgf;

        public TaltatroEditingTests()
        {
            // A GUID in the name keeps repeated or parallel runs from sharing a folder.
            m_strDir = Path.Combine(Path.GetTempPath(), "editing_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_strDir);
            string lWav = Path.Combine(m_strDir, "tone.wav");
            WavFileWriter lWriter = new WavFileWriter();
            lWriter.OpenFile(lWav, 2, SAMPLE_RATE, EWavFileBitsPerSample._16);
            // 384000·6/10 = 230400 samples, each 4 bytes for the two 16-bit channels.
            int lCount = (int)(SAMPLE_RATE * 6 / 10);
            byte[] lData = new byte[lCount * 4];
            for (int n = 0; n < lCount; n++)
            {
                double lPhase = 2 * Math.PI * 24000.0 * n / SAMPLE_RATE;
                BitConverter.GetBytes((short)(16000 * Math.Cos(lPhase))).CopyTo(lData, n * 4);
                BitConverter.GetBytes((short)(16000 * Math.Sin(lPhase))).CopyTo(lData, n * 4 + 2);
            }
            lWriter.Write(lData);
            lWriter.CloseFile();
            m_strPxgf = Path.Combine(m_strDir, "tone.pxgf");
            // The carrier value given here is what the FFT test expects back in
            // aMeta.CarrierFrequency.
            Wav2PxgfConverter.ConvertSynchronous(lWav, m_strPxgf, 7000000UL * 1000000UL);
        }

        public void Dispose()
        {
            Directory.Delete(m_strDir, true);
        }

        [Fact]
        public void SpectrumLinesShowTheToneWithProgressPauseAndFinished()
        {
            PxgfFileAsyncFFTCalculator lCalculator = new PxgfFileAsyncFFTCalculator();
            List<double[]> lLines = new List<double[]>();
            List<double> lProgress = new List<double>();
            ManualResetEvent lFinished = new ManualResetEvent(false);
            bool lHadFile = false;
            // The callbacks run off the test thread, so the lists are locked while they change.
            lCalculator.FFTCalculated = (s, aMeta, aLine) => { lock (lLines) lLines.Add(aLine); Assert.Equal(7000000UL * 1000000UL, aMeta.CarrierFrequency); };
            lCalculator.ProgressDone = (s, p) => { lock (lProgress) lProgress.Add(p); };
            lCalculator.Finished = (s, aHasFile) => { lHadFile = aHasFile; lFinished.Set(); };

            // Pause is called before Run, so the calculator starts paused and at most one progress
            // report may arrive before Unpause.
            lCalculator.Pause();
            lCalculator.Run(m_strPxgf, 2048, (int)SAMPLE_RATE, 50);
            Assert.True(lCalculator.IsRunning);
            Thread.Sleep(200);
            // paused: nothing is read on
            lock (lProgress) Assert.True(lProgress.Count <= 1);
            lCalculator.Unpause();
            // WaitOne returns false once 20 s pass without Finished, and that fails the test.
            Assert.True(lFinished.WaitOne(20000));

            Assert.True(lHadFile);
            Assert.False(lCalculator.IsRunning);
            Assert.InRange(lLines.Count, 15, 31);
            // Progress must never go backwards: the sorted list must equal the list as received.
            Assert.Equal(lProgress.OrderBy(p => p), lProgress);
            Assert.True(lProgress.Last() > 90);
            // 24 kHz of 384 kHz over 2048 bins lies 128 bins above the centre
            Assert.All(lLines, aLine => Assert.InRange(Array.IndexOf(aLine, aLine.Max()), 1024 + 127, 1024 + 129));
        }

        [Fact]
        public void EnumeratorWalksARangeLoopsAndRefusesAnEmptyOne()
        {
            PxgfFileReader lReader = new PxgfFileReader();
            lReader.OpenFile(m_strPxgf);
            // Half the file size in bytes is the stop position for a partial walk.
            long lHalf = lReader.FileSize / 2;

            // The cap of 100000 chunks guards against a walk that never ends.
            List<PxgfChunk> lAll = _Walk(new PxgfFileEnumerator(lReader), 100000);
            Assert.Equal(PxgfChunkType.CarrierFrequency, lAll[0].Type);
            Assert.Equal(lReader.FileSize, lReader.FilePosition);
            // The full walk leaves the reader at the end, so it is rewound before
            // GetChunkEnumerable, which must yield the same number of chunks.
            lReader.FilePosition = 0;
            Assert.Equal(lAll.Count, lReader.GetChunkEnumerable().Count());
            // the first half ends with the chunk that reaches the stop position
            int lFirstHalf = _Walk(new PxgfFileEnumerator(lReader, -1, lHalf), 100000).Count;
            // The reader may stop past lHalf by at most 2047·4+20 bytes, the room allowed for the
            // chunk that crosses it.
            Assert.InRange(lReader.FilePosition, lHalf, lHalf + 2047 * 4 + 20);
            Assert.InRange(lFirstHalf, lAll.Count / 3, lAll.Count * 2 / 3);

            // looping: the walk starts over at the beginning of the range
            List<PxgfChunk> lLooped = _Walk(new PxgfFileEnumerator(lReader) { Loop = true }, lAll.Count + 3);
            Assert.Equal(lAll.Count + 3, lLooped.Count);
            Assert.Equal(lAll.Take(3).Select(c => c.Type), lLooped.Skip(lAll.Count).Select(c => c.Type));

            // A range whose start equals its stop is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new PxgfFileEnumerator(lReader, lHalf, lHalf));
            lReader.CloseFile();
            // An enumerator cannot be built on a closed reader.
            Assert.Throws<InvalidOperationException>(() => new PxgfFileEnumerator(lReader));
        }

        /// <summary>
        /// Playing as the main window joins it: the file's chunks, paced by the real-time reader,
        /// written by a PxgfWriter on the TCP device, all reach the stream server in order, the
        /// leading header chunks included.
        /// </summary>
        [Fact]
        public async Task PlayingDeliversTheRecordingToTheStreamServer()
        {
            System.Net.Sockets.TcpListener lFree = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            lFree.Start();
            ushort lPort = (ushort)((System.Net.IPEndPoint)lFree.LocalEndpoint).Port;
            lFree.Stop();
            StandInStreamServer lServer = new StandInStreamServer(lPort);
            System.Collections.Concurrent.ConcurrentQueue<PxgfChunkType> lReceived = new System.Collections.Concurrent.ConcurrentQueue<PxgfChunkType>();
            // Chunk types are queued from the server's thread, hence the concurrent queue.
            lServer.ChunkRead += aChunk => lReceived.Enqueue(aChunk.Type);
            lServer.Start();
            TcpClientSocketIODevice lDevice = new TcpClientSocketIODevice() { Host = "127.0.0.1", Port = lPort };
            try
            {
                // As Play does: connect, then read at once
                lDevice.AutoConnect = true;
                lDevice.Connect();

                PxgfWriter lWriter = new PxgfWriter(lDevice);
                PxgfFileReader lReader = new PxgfFileReader();
                lReader.OpenFile(m_strPxgf);
                // The expected chunk types come from one full pass over the file before playback.
                PxgfChunkType[] lExpected = lReader.GetChunkEnumerable().Select(c => c.Type).ToArray();

                RealTimeChunkReader lPlayer = new RealTimeChunkReader();
                // Each chunk is written and flushed at once, so it leaves the device as soon as
                // the player delivers it.
                lPlayer.ChunkRead += (s, aChunk) => lWriter.Write(aChunk).Flush();
                System.Diagnostics.Stopwatch lWatch = System.Diagnostics.Stopwatch.StartNew();
                lPlayer.Read(new PxgfFileEnumerator(lReader));
                // Status is polled every 20 ms, giving up after 20 s.
                while (lPlayer.Status != ChunkReaderStatus.Stop && lWatch.ElapsedMilliseconds < 20000)
                {
                    await Task.Delay(20);
                }
                // 0.6 s of recording is played in real time
                Assert.Equal(ChunkReaderStatus.Stop, lPlayer.Status);
                // 450 ms leaves slack below the 0.6 s recording while still proving the reader
                // paced itself.
                Assert.True(lWatch.ElapsedMilliseconds >= 450);
                // TCP delivery can lag behind playback, so this waits up to 100×50 ms for the
                // count to catch up.
                for (int i = 0; i < 100 && lReceived.Count < lExpected.Length; i++)
                {
                    await Task.Delay(50);
                }
                // The header chunks, with the sample rate among the first four, are part of what
                // must arrive.
                Assert.Contains(PxgfChunkType.SampleRate, lExpected.Take(4));
                Assert.Equal(lExpected, lReceived);
                lReader.CloseFile();
            }
            finally
            {
                // AutoConnect is cleared before Disconnect, the reverse of the order used to
                // connect.
                lDevice.AutoConnect = false;
                lDevice.Disconnect();
                lServer.Stop();
            }
        }

        /// <summary>
        /// Stops at aMax chunks, at the end of the enumeration, or at a null Current, whichever
        /// comes first.
        /// </summary>
        private static List<PxgfChunk> _Walk(IEnumerator<PxgfChunk> aEnumerator, int aMax)
        {
            List<PxgfChunk> lChunks = new List<PxgfChunk>();
            while (lChunks.Count < aMax && aEnumerator.MoveNext() && aEnumerator.Current != null)
            {
                lChunks.Add(aEnumerator.Current);
            }
            return lChunks;
        }
    }
}
