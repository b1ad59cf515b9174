using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using libpxgfnet;
using rendalin.taltatro.common;
using rendalin.taltatro.pxgfutils;
using rendalin.taltatro.stubs;
using Xunit;

// The pacing and connection tests measure time: run the test classes one after another, so that
// blocking work of other classes does not starve the thread pool under them on a small machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rendalin.taltatro.tests
{
    public class PxgfStreamTests
    {
        private static readonly DateTime TIMESTAMP = new DateTime(2024, 5, 6, 7, 8, 9);

        /// <summary>A sample rate chunk (rate in hertz, stored in micro-hertz), then aCount chunks of aSamples IQ samples.</summary>
        private static IEnumerable<PxgfChunk> _Recording(ulong aRate, int aCount, int aSamples)
        {
            yield return new PxgfChunk_SR(aRate * 1000000UL);
            for (int i = 0; i < aCount; ++i)
                yield return new PxgfChunk_SSIQ(TIMESTAMP.AddSeconds(i), Enumerable.Range(0, aSamples).Select(s => new TComplexI16() { I = (short)s, Q = (short)i }).ToArray());
        }

        /// <summary>
        /// Waits without holding a pool thread: the device's connect completes on the pool, and
        /// gives up after 200 ms, to try again 2 s later.
        /// </summary>
        private static async Task _WaitFor(Func<bool> aCondition, int aTimeoutMs = 10000)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            while (!aCondition() && lWatch.ElapsedMilliseconds < aTimeoutMs)
                await Task.Delay(5);
            Assert.True(aCondition());
        }

        [Fact]
        public async Task RealTimeChunkReader_HandsChunksOnAtTheRateOfEachSampleRateChunk()
        {
            // 1000 samples take 50 ms at 20 kHz, then 100 ms at 10 kHz; the default rate of 96 kHz
            // would take about 10 ms.
            var lChunks = _Recording(20000, 3, 1000).Concat(_Recording(10000, 3, 1000)).ToList();
            var lReader = new RealTimeChunkReader();
            var lWatch = Stopwatch.StartNew();
            var lTimes = new List<double>();
            var lRead = new List<PxgfChunk>();
            lReader.ChunkRead += (aSender, aChunk) => { lTimes.Add(lWatch.Elapsed.TotalSeconds); lRead.Add(aChunk); };

            lReader.Read(lChunks.GetEnumerator());
            await _WaitFor(() => lReader.Status == ChunkReaderStatus.Stop);

            Assert.Equal(lChunks, lRead);
            // Each sample rate chunk restarts the clock: the third chunk after it waits for the
            // 2000 samples before it.
            Assert.InRange(lTimes[3] - lTimes[0], 0.1, 0.4);
            Assert.InRange(lTimes[7] - lTimes[4], 0.2, 0.6);
        }

        [Fact]
        public async Task RealTimeChunkReader_PauseHoldsTheClock_ResumeGoesOn_StopEnds()
        {
            // Chunks of 20 ms, far more than the test lets play, so that the recording never ends
            // before the pause.
            var lReader = new RealTimeChunkReader();
            int lCount = 0, lAfterStop = 0;
            var lStatuses = new List<ChunkReaderStatus>();
            lReader.ChunkRead += (aSender, aChunk) => { Interlocked.Increment(ref lCount); if (lReader.Status == ChunkReaderStatus.Stop) ++lAfterStop; };
            lReader.PropertyChanged += (aSender, aArgs) => { lock (lStatuses) lStatuses.Add(lReader.Status); };

            lReader.Read(_Recording(10000, 1000, 200).GetEnumerator());
            await _WaitFor(() => lCount >= 3);
            lReader.Pause();
            await Task.Delay(30);
            int lPaused = lCount;
            await Task.Delay(200);
            Assert.Equal(lPaused, lCount);

            lReader.Unpause();
            var lWatch = Stopwatch.StartNew();
            await _WaitFor(() => lCount > lPaused);
            await Task.Delay(100);
            // One chunk per 20 ms; had the pause counted as played, 10 more would rush out at once.
            Assert.InRange(lCount - lPaused, 1, lWatch.Elapsed.TotalSeconds / 0.02 + 3);

            // Stop comes while a chunk waits for its time: it must not be handed on any more.
            lReader.Stop();
            Assert.Equal(0, lAfterStop);
            Assert.Equal(new[] { ChunkReaderStatus.Read, ChunkReaderStatus.ReadPause, ChunkReaderStatus.Read, ChunkReaderStatus.Stop }, lStatuses);
        }

        [Fact]
        public async Task TcpClientSocketIODevice_AutoConnectsToTheStreamServer_AndReconnectsAfterADrop()
        {
            var lFree = new TcpListener(IPAddress.Loopback, 0);
            lFree.Start();
            ushort lPort = (ushort)((IPEndPoint)lFree.LocalEndpoint).Port;
            lFree.Stop();
            var lReceived = new List<PxgfChunk>();
            Action<PxgfChunk> lOnChunk = aChunk => { lock (lReceived) lReceived.Add(aChunk); };
            var lDevice = new TcpClientSocketIODevice() { Host = "127.0.0.1", Port = lPort };
            var lWriter = new PxgfWriter(lDevice);
            var lServer = new StandInStreamServer(lPort);
            lServer.ChunkRead += lOnChunk;
            try
            {
                lDevice.AutoConnect = true;
                Assert.False(lDevice.IsConnected);
                lServer.Start();
                await _WaitFor(() => lDevice.IsConnected);

                var lSent = _Recording(384000, 2, 4000).ToList();
                foreach (var lChunk in lSent)
                    lWriter.Write(lChunk);
                await _WaitFor(() => { lock (lReceived) return lReceived.Count == 3; });
                Assert.Equal(lSent.Select(c => c.Type), lReceived.Select(c => c.Type));
                Assert.Equal(384000000000UL, ((PxgfChunk_SR)lReceived[0]).SampleRate);
                Assert.Equal(((PxgfChunk_SSIQ)lSent[2]).GetSamplesI16(), lReceived[2].GetSamplesI16());
                Assert.Equal(TIMESTAMP.AddSeconds(1), lReceived[2].GetTimestamp());

                // The server goes away: the device notices the drop and connects again by itself
                // once a server listens there anew.
                lServer.Stop();
                await _WaitFor(() => !lDevice.IsConnected);
                lServer = new StandInStreamServer(lPort);
                lServer.ChunkRead += lOnChunk;
                lServer.Start();
                await _WaitFor(() => lDevice.IsConnected);
                lWriter.Write(new PxgfChunk_SSIQ(TIMESTAMP, new[] { new TComplexI16() { I = 5, Q = -5 } }));
                await _WaitFor(() => { lock (lReceived) return lReceived.Count == 4; });
                Assert.Equal(new[] { new TComplexI16() { I = 5, Q = -5 } }, lReceived[3].GetSamplesI16());
            }
            finally
            {
                lDevice.AutoConnect = false;
                lDevice.Disconnect();
                lServer.Stop();
            }
        }
    }
}
