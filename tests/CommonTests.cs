/*
 * Exercises the common helpers: complex arithmetic and the conversions between the double, float,
 * 16-bit and 32-bit complex types, array resizing by linear interpolation, FileSplitter in its
 * blocking and Task-based forms including Stop, ParallelCalculator's result order and slot
 * release, and the Split, Progress and CompletedTask helpers. The splitter test works in a fresh
 * temporary folder that its finally block deletes, however the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using rendalin.taltatro.common;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class CommonTests
    {
        [Fact]
        public void ComplexArithmeticAndConversions()
        {
            TComplex a = new TComplex() { I = 1, Q = 2 };
            TComplex b = new TComplex() { I = 3, Q = 4 };
            // (1+2i)(3+4i) = 3 + 4i + 6i + 8i² = -5 + 10i, so the product must follow i² = -1.
            TComplex p = a * b;
            Assert.Equal(-5, p.I);
            Assert.Equal(10, p.Q);
            // Dividing the product by b must give a back; the precision of 12 decimals allows for
            // rounding in the division.
            TComplex q = p / b;
            Assert.Equal(1, q.I, 12);
            Assert.Equal(2, q.Q, 12);
            Assert.Equal(5, b.Length);
            // Dividing by an all-zero complex is expected to give a real part that rounds to 0 at
            // whole-number precision, so NaN or infinity would fail here.
            Assert.Equal(0, (a / new TComplex()).I, 0);

            // The test expects a scale of 32767 with the fraction dropped: 0.5 * 32767 = 16383.5
            // becomes 16383, and -1 becomes -32767, not -32768.
            TComplexI16 s = (TComplexI16)new TComplex() { I = 0.5, Q = -1 };
            Assert.Equal(16383, s.I);
            Assert.Equal(-32767, s.Q);
            TComplexI32 l = (TComplexI32)s;
            // Widening to 32 bits moves the 16-bit value into the upper half (16383 << 16), and
            // narrowing back must give the same Q.
            Assert.Equal(16383 << 16, l.I);
            Assert.Equal(s.Q, ((TComplexI16)l).Q);
            Assert.Equal(-1.0, ((TComplex)s).Q, 12);
            TComplexf f = (TComplexf)a * 2f;
            Assert.Equal(4f, f.Q);
            // -Int32.MaxValue maps to exactly -1f, so the 32-bit type is scaled by Int32.MaxValue.
            Assert.Equal(-1f, ((TComplexf)new TComplexI32() { I = -Int32.MaxValue }).I);
        }

        [Fact]
        public void ResizeInterpolatesEachType()
        {
            // Linear resizing keeps both ends and fills evenly between them: {0, 10} to 3 gives
            // the midpoint 5.
            Assert.Equal(new double[] { 0, 5, 10 }, new double[] { 0, 10 }.ResizeInterpolate(3, ArrayResizeInterpolation.Linear));
            // Shrinking five points to three samples positions 0, 2 and 4 exactly, so no blending
            // shows.
            Assert.Equal(new float[] { 0, 2, 4 }, new float[] { 0, 1, 2, 3, 4 }.ResizeInterpolate(3, ArrayResizeInterpolation.Linear));
            Assert.Equal(new short[] { 7, 7, 7 }, new short[] { 7 }.ResizeInterpolate(3, ArrayResizeInterpolation.Linear));
            // The byte midpoint 127.5 comes back as 127, so integer results are truncated, not
            // rounded.
            Assert.Equal(new byte[] { 0, 127, 255 }, new byte[] { 0, 255 }.ResizeInterpolate(3, ArrayResizeInterpolation.Linear));
            Assert.Equal(new long[] { 4 }, new long[] { 4, 8 }.ResizeInterpolate(1, ArrayResizeInterpolation.Linear));
            // {10, 30} to 5 steps by (30 - 10) / 4 = 5.
            Assert.Equal(new uint[] { 10, 15, 20, 25, 30 }, new uint[] { 10, 30 }.ResizeInterpolate(5, ArrayResizeInterpolation.Linear));
            int[] lSame = { 1, 2 };
            // Even at the same length a new array is returned, so callers may change the result
            // freely.
            Assert.NotSame(lSame, lSame.ResizeInterpolate(2, ArrayResizeInterpolation.Linear));
        }

        [Fact]
        public void ResizeRejectsBadArguments()
        {
            // A null array, a target size of 0 and an undefined interpolation value (7) are each
            // rejected with an argument exception.
            Assert.Throws<ArgumentNullException>(() => ArrayResizeInterpolator.ResizeInterpolateDouble(null, 2, ArrayResizeInterpolation.Linear));
            Assert.Throws<ArgumentException>(() => new sbyte[] { 1 }.ResizeInterpolate(0, ArrayResizeInterpolation.Linear));
            Assert.Throws<ArgumentException>(() => new ushort[] { 1 }.ResizeInterpolate(2, (ArrayResizeInterpolation)7));
        }

        [Fact]
        public void FileSplitterSplitsSynchronouslyAndInBackground()
        {
            string lDir = Path.Combine(Path.GetTempPath(), "splitter_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lDir);
            try
            {
                string lInput = Path.Combine(lDir, "rec.bin");
                byte[] lData = Enumerable.Range(0, 40000).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(lInput, lData);

                FileSplitter.SplitSynchronous(lInput, Path.Combine(lDir, "sync"), 3);
                string[] lParts = Enumerable.Range(1, 3).Select(i => Path.Combine(lDir, "sync", "rec_" + i + ".bin")).ToArray();
                // 40000 bytes in 3 parts: each takes 40000 / 3 = 13333 and the last one also the
                // remaining byte; parts are named from the input as rec_1.bin to rec_3.bin, and
                // joined they give the input back.
                Assert.Equal(new long[] { 13333, 13333, 13334 }, lParts.Select(p => new FileInfo(p).Length));
                Assert.Equal(lData, lParts.SelectMany(File.ReadAllBytes));

                FileSplitter lSplitter = new FileSplitter();
                double lLast = 0;
                // The Task-based form reports progress to the end (1.0).
                lSplitter.Start(lInput, Path.Combine(lDir, "async"), 12, p => lLast = p.TotalProgress).Wait();
                Assert.Equal(1.0, lLast);
                // With 12 parts, 40000 / 12 = 3333 with 4 left over, so the last part starts at 11
                // * 3333 = 36663 and holds the last 3337 bytes.
                Assert.Equal(lData.Skip(11 * 3333), File.ReadAllBytes(Path.Combine(lDir, "async", "rec_12.bin")));

                int lCalls = 0;
                ManualResetEvent lStarted = new ManualResetEvent(false);
                // The handler sleeps 300 ms, so Stop comes while the first report is still
                // running; exactly one report is expected by the time Stop returns.
                lSplitter.Start(lInput, Path.Combine(lDir, "stopped"), 2, p => { ++lCalls; lStarted.Set(); Thread.Sleep(300); });
                lStarted.WaitOne();
                lSplitter.Stop();
                Assert.Equal(1, lCalls);

                // without a progress handler, Stop still cancels a running split
                string lBig = Path.Combine(lDir, "big.bin");
                // A 64 MiB file keeps the split running long enough for Stop to catch it.
                File.WriteAllBytes(lBig, new byte[64 << 20]);
                Task lSplit = lSplitter.Start(lBig, Path.Combine(lDir, "quiet"), 4);
                // Spin until the first part exists, so Stop lands mid-split; the IsCompleted check
                // ends the wait if the split finishes or fails first.
                while (!File.Exists(Path.Combine(lDir, "quiet", "big_1.bin")) && !lSplit.IsCompleted)
                {
                }
                lSplitter.Stop();
                // A stopped split ends as a cancelled task and never writes the last part.
                Assert.True(lSplit.IsCanceled);
                Assert.False(File.Exists(Path.Combine(lDir, "quiet", "big_4.bin")));

                // More parts than bytes (40001 for 40000) and a missing input file are both
                // rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => FileSplitter.SplitSynchronous(lInput, lDir, 40001));
                Assert.Throws<ArgumentException>(() => FileSplitter.SplitSynchronous(Path.Combine(lDir, "none.bin"), lDir, 2));
            }
            finally
            {
                Directory.Delete(lDir, true);
            }
        }

        private class SlowSquare : ParallelCalculator<int, int>
        {
            /// <summary>
            /// Negative inputs throw; the delay is (10 - x) * 5 ms, so 0 takes 50 ms and 9 only 5
            /// ms, and the results would finish in reverse order unless the calculator reorders
            /// them.
            /// </summary>
            public SlowSquare() : base(x => { if (x < 0) throw new InvalidOperationException(); Thread.Sleep((10 - x) * 5); return x * x; }) { }
        }

        [Fact]
        public void ParallelCalculatorHandsResultsOnInEnqueueOrder()
        {
            SlowSquare lCalc = new SlowSquare();
            var lResults = new System.Collections.Concurrent.ConcurrentQueue<int>();
            for (int i = 0; i < 10; i++)
            {
                Assert.True(lCalc.EnqueueCalculation(i, Timeout.Infinite, r => lResults.Enqueue(r)));
            }
            lCalc.WaitAllPendingTaks();
            // The squares 0, 1, 4, ... 81 must arrive in enqueue order, although later inputs
            // finish first.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i * i), lResults);

            // a throwing calculation still frees its slot, so later ones are admitted
            for (int i = 0; i <= lCalc.MAX_TASKS; i++)
            {
                Assert.True(lCalc.EnqueueCalculation(-1, 2000));
            }
            lCalc.WaitAllPendingTaks();
            Assert.True(lCalc.EnqueueCalculation(3, 2000, r => lResults.Enqueue(r)));
            lCalc.WaitAllPendingTaks();
            // The last result is 3 * 3, so the calculator still works after the failures.
            Assert.Equal(9, lResults.Last());
        }

        [Fact]
        public void SplitProgressAndCompletedTask()
        {
            // Split makes chunks of the given size with a shorter last chunk; an empty source or a
            // size of 0 gives no chunks.
            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5 } }, Enumerable.Range(1, 5).Split(2).Select(p => p.ToArray()));
            Assert.Empty(Enumerable.Empty<int>().Split(3));
            Assert.Empty(Enumerable.Range(1, 5).Split(0));

            string lLog = "";
            common.Progress<int> lProgress = new common.Progress<int>(v => lLog += "h" + v);
            Action<object, int> lEvent = (s, v) => lLog += "e" + v;
            lProgress.ProgressChanged += lEvent;
            lProgress.Report(1);
            lProgress.ProgressChanged -= lEvent;
            lProgress.Report(2);
            // "e1h1h2": Report raises ProgressChanged before calling the handler given to the
            // constructor, both before Report returns, and after the event is removed only the
            // handler runs.
            Assert.Equal("e1h1h2", lLog);

            Assert.True(CompletedTask.Task.IsCompleted);
            // The generic CompletedTask carries the default value, null for string.
            Assert.Null(CompletedTask<string>.Task.Result);
        }
    }
}
