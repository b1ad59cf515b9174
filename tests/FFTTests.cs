/*
 * Checks the FFT calculators against synthetic complex tones. A tone placed in a known bin must
 * come back as the largest value at that bin offset from the middle of the result, for both the
 * radix-2 and the direct-sum sizes. A second test sets Base and Range on the queued parallel
 * calculator and reads the value at the tone's bin. A third requires that the parallel calculator
 * delivers results to its callbacks in the order they were enqueued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rendalin.taltatro.common;
using rendalin.taltatro.fft;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class FFTTests
    {
        /// <summary>
        /// Builds aSize samples of a complex exponential that turns aBin whole cycles over the
        /// array, so all its energy falls in one bin, and a negative aBin turns the other way.
        /// Example: aSize 1024 and aBin 100 advance the phase by 2π·100/1024 per sample.
        /// </summary>
        private static TComplex[] Tone(int aSize, int aBin, double aAmplitude)
        {
            return Enumerable.Range(0, aSize)
                .Select(n => new TComplex() { I = aAmplitude * Math.Cos(2 * Math.PI * aBin * n / aSize), Q = aAmplitude * Math.Sin(2 * Math.PI * aBin * n / aSize) })
                .ToArray();
        }

        /// <summary>
        /// Returns the first index holding the maximum, so a tie resolves to the lowest index.
        /// </summary>
        private static int PeakIndex(double[] aResult)
        {
            return Array.IndexOf(aResult, aResult.Max());
        }

        // 1024 takes the radix-2 path, 1000 the direct sum.
        [Theory]
        [InlineData(1024, 100)]
        [InlineData(1024, -37)]
        [InlineData(1000, 123)]
        [InlineData(1000, -250)]
        public void FullScaleToneLandsInItsBinAroundTheCentre(int aSize, int aBin)
        {
            using (var lFFT = new FFTCalculator())
            {
                lFFT.Size = (uint)aSize;

                double[] lResult = lFFT.Calculate(Tone(aSize, aBin, 1));

                Assert.Equal(aSize, lResult.Length);
                // The result is centred, with bin 0 at aSize/2. A tone at bin -37 of 1024 points
                // therefore peaks at index 512 - 37 = 475.
                Assert.Equal(aSize / 2 + aBin, PeakIndex(lResult));
                Assert.InRange(lResult[aSize / 2 + aBin], 0.99, 1.0);
                Assert.True(lResult[aSize / 2 - aBin] < 0.1);
                Assert.All(lFFT.Calculate(new TComplex[aSize]), v => Assert.Equal(0, v));
            }
        }

        // A tone of amplitude 0.01 is at -40 dB.
        [Theory]
        [InlineData(-60, 40, 0.5)]
        [InlineData(-100, 100, 0.6)]
        [InlineData(-30, 20, 0.0)]
        [InlineData(-100, 50, 1.0)]
        public void BaseAndRangeMoveTheScale(double aBase, double aRange, double aExpected)
        {
            var lCalculator = new ParallelFFTCalculator() { Size = 256, Base = aBase, Range = aRange };
            double[] lResult = null;

            Assert.True(lCalculator.EnqueueCalculation(Tone(256, 10, 0.01), 1000, r => lResult = r));
            lCalculator.WaitAllPendingTaks();

            Assert.Equal(aExpected, lResult[128 + 10], 6);
        }

        [Fact]
        public void EnqueuedCalculationsComeBackInOrder()
        {
            var lCalculator = new ParallelFFTCalculator() { Size = 512 };
            // Bins spread between -200 and 199 in steps of 37 modulo 400. For example, i = 6 gives
            // 222 - 200 = 22.
            var lBins = Enumerable.Range(0, 24).Select(i => (i * 37) % 400 - 200).ToList();
            var lPeaks = new List<int>();

            foreach (int lBin in lBins)
                Assert.True(lCalculator.EnqueueCalculation(Tone(512, lBin, 1), 5000, r => lPeaks.Add(PeakIndex(r) - 256)));
            lCalculator.WaitAllPendingTaks();

            Assert.Equal(lBins, lPeaks);
        }
    }
}
