/*
 * Streams complex tones through SampleRateConverter in uneven pieces and checks the result. The
 * tone's level must stay near 1, and its frequency is read from the average phase step. The output
 * counts must follow the rate ratio, also after the block size or output rate changes. Tone is
 * also used by ShifterTests, where aStart keeps the phase going across blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rendalin.taltatro.common;
using rendalin.taltatro.samplerateconverter;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class SampleRateConverterTests
    {
        /// <summary>
        /// Gives a unit-amplitude complex exponential. aStart is the first sample index, so two
        /// calls over adjacent ranges join without a phase jump, and a negative frequency turns the
        /// other way.
        /// </summary>
        internal static TComplex[] Tone(double aFrequency, double aSampleRate, int aStart, int aCount)
        {
            return Enumerable.Range(aStart, aCount).Select(n => new TComplex() { I = Math.Cos(2 * Math.PI * aFrequency * n / aSampleRate), Q = Math.Sin(2 * Math.PI * aFrequency * n / aSampleRate) }).ToArray();
        }

        // Feeds aInput in pieces of aPiece samples, as a stream.
        private static TComplex[] Stream(SampleRateConverter aConverter, TComplex[] aInput, int aPiece)
        {
            List<TComplex> lOutput = new List<TComplex>();
            for (int i = 0; i < aInput.Length; i += aPiece)
            {
                // The last piece may be shorter than aPiece; outputs are concatenated in order.
                lOutput.AddRange(aConverter.Calculate(aInput.Skip(i).Take(aPiece).ToArray()));
            }
            return lOutput.ToArray();
        }

        // The second half of aSamples must be a clean unit tone of aFrequency at aSampleRate:
        // steady amplitude (no images, gain 1) and the right phase step.
        private static void AssertTone(TComplex[] aSamples, double aFrequency, double aSampleRate)
        {
            double lRe = 0, lIm = 0;
            // Only the second half is checked, so the filter's start-up transient is skipped; the
            // last sample is left out because it has no successor.
            for (int n = aSamples.Length / 2; n < aSamples.Length - 1; n++)
            {
                Assert.Equal(1.0, aSamples[n].Length, 2);
                // These lines sum x[n+1]·conj(x[n]), whose angle is the mean phase step. For
                // example, 1000 Hz at 48000 gives 2π/48 rad, and times 48000/(2π) that is 1000 Hz
                // again.
                lRe += aSamples[n + 1].I * aSamples[n].I + aSamples[n + 1].Q * aSamples[n].Q;
                lIm += aSamples[n + 1].Q * aSamples[n].I - aSamples[n + 1].I * aSamples[n].Q;
            }
            Assert.Equal(aFrequency, Math.Atan2(lIm, lRe) * aSampleRate / (2 * Math.PI), 1);
        }

        [Theory]
        [InlineData(48000)]
        [InlineData(8001)]  // 8001 / 384000 has too many phases for a table: taps computed per output
        public void ToneKeepsItsFrequencyUpAndDown(int aRate)
        {
            using (SampleRateConverter lUp = new SampleRateConverter(4800, aRate, 384000))
            using (SampleRateConverter lDown = new SampleRateConverter(4800, 384000, aRate))
            {
                // A tenth of a second of input (4800 samples at 48000) is fed 1000 samples at a
                // time.
                TComplex[] lHigh = Stream(lUp, Tone(1000, aRate, 0, aRate / 10), 1000);
                AssertTone(lHigh, 1000, 384000);
                // going down, a tone at 40 kHz (far above 0.45 of the lower rate) must be filtered out
                TComplex[] lMixed = lHigh.Zip(Tone(40000, 384000, 0, lHigh.Length), (x, y) => x + y).ToArray();
                AssertTone(Stream(lDown, lMixed, 4096), 1000, aRate);
            }
        }

        [Theory]
        [InlineData(48000, 384000)]
        [InlineData(44100, 384000)]
        [InlineData(384000, 48000)]
        [InlineData(8001, 384000)]
        public void OutputLengthFollowsRateRatio(int aInputRate, int aOutputRate)
        {
            using (SampleRateConverter lConverter = new SampleRateConverter(4800, aInputRate, aOutputRate))
            {
                long lInput = 0, lOutput = 0;
                foreach (int lCount in new[] { 4096, 1, 777, 10000, 4096, 3 })
                {
                    lOutput += lConverter.Calculate(new TComplex[lCount]).Length;
                    lInput += lCount;
                    // a new block size keeps the stream going
                    lConverter.BlockSize = 1000;
                    // Output is the cumulative ceiling of input·out/in. For example, 4096 samples
                    // at 48000→384000 give 32768, and one more sample gives ceil(4097·8) = 32776,
                    // so rounding must not drift between calls.
                    Assert.Equal((lInput * aOutputRate + aInputRate - 1) / aInputRate, lOutput);
                }
            }
        }

        [Fact]
        public void OutputSampleRateChangeTakesEffect()
        {
            using (SampleRateConverter lConverter = new SampleRateConverter(4800, 48000, 96000))
            {
                // At twice the rate, 4800 input samples give 9600.
                Assert.Equal(9600, lConverter.Calculate(Tone(1000, 48000, 0, 4800)).Length);
                lConverter.OutputSampleRate = 384000;
                TComplex[] lOutput = lConverter.Calculate(Tone(1000, 48000, 4800, 4800));
                // After the rate change, the next 4800 samples give exactly 38400, eight times as
                // many, and the tone still reads as 1000 Hz at the new rate.
                Assert.Equal(38400, lOutput.Length);
                AssertTone(lOutput, 1000, 384000);
            }
        }
    }
}
