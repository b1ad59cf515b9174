using System.Linq;
using rendalin.taltatro.common;
using rendalin.taltatro.shifter;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class ShifterTests
    {
        [Fact]
        public void ShiftMovesToneToZeroWithContinuousPhase()
        {
            Shifter lShifter = new Shifter() { SampleRate = 48000, Frequency = 1000 };
            // two blocks in a row: the second one must go on with the phase of the first
            TComplex[] lFirst = SampleRateConverterTests.Tone(1000, 48000, 0, 1000);
            TComplex[] lSecond = SampleRateConverterTests.Tone(1000, 48000, 1000, 1000);
            lShifter.Shift(lFirst);
            lShifter.Shift(lSecond);
            foreach (TComplex c in lFirst.Concat(lSecond))
            {
                Assert.Equal(1.0, c.I, 6);
                Assert.Equal(0.0, c.Q, 6);
            }

            // a negative shift moves a tone at -500 Hz to zero as well
            lShifter.Frequency = -500;
            TComplex[] lNegative = SampleRateConverterTests.Tone(-500, 48000, 0, 300);
            lShifter.Shift(lNegative);
            Assert.All(lNegative, c => Assert.Equal(1.0, c.I, 6));
        }
    }
}
