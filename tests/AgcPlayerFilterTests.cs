/*
 * Checks the native-backed wrappers for the digital AGC, the speaker filter and the player: each
 * test sets values through the public calls and, where the wrapper shows no native state, reads
 * the native struct through the private pointer that NativeOf fetches by reflection, then checks
 * that disposing clears that pointer and that a second Dispose is harmless.
 */
using System.Reflection;
using rendalin.taltatro.digitalagc;
using rendalin.taltatro.filter;
using rendalin.taltatro.wspeedplayer;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class AgcPlayerFilterTests
    {
        // The wrappers show no native state, so it is read through their private native pointer.
        private static unsafe void* NativeOf(object aWrapper, System.Type aType, string aField)
        {
            // Pointer.Unbox turns the boxed pointer returned by FieldInfo.GetValue back into
            // void*. If a field name does not match, GetField returns null and the call throws
            // NullReferenceException, so these names must follow the wrappers' fields.
            return Pointer.Unbox(aType.GetField(aField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aWrapper));
        }

        [Fact]
        public void Agc_LamtaGoesThroughNativeFloat_HoldKept()
        {
            using (DigitalAGC lAgc = new DigitalAGC())
            {
                // Lamta reads back as the float nearest the value set: 0.1 comes back as
                // (double)0.1f, about 0.10000000149, which is why it must differ from 0.1. Hold
                // instead keeps 2.5 exactly.
                Assert.Equal((double)0.03f, lAgc.Lamta);
                lAgc.Lamta = 0.1;
                Assert.Equal((double)0.1f, lAgc.Lamta);
                Assert.NotEqual(0.1, lAgc.Lamta);
                Assert.Equal(1.0, lAgc.Hold);
                lAgc.Hold = 2.5;
                Assert.Equal(2.5, lAgc.Hold);
            }
        }

        [Fact]
        public unsafe void SpeakerFilter_NativeHoldsSymmetric256Taps_DisposeTwice()
        {
            AFSpeakerFilter lFilter = new AFSpeakerFilter();
            CFilter* lptNative = (CFilter*)NativeOf(lFilter, typeof(Filter), "m_ptImp");
            double[] lTable = AFSpeakerFilter.FILTER_COEFICIENTS;
            Assert.Equal(256, lTable.Length);
            Assert.Equal(256, lptNative->m_iTapCount);
            // Each tap must equal its mirror (0 with 255, 1 with 254) and the native copy. The
            // value at index 128 pins the table's contents.
            for (int i = 0; i < 256; i++)
            {
                Assert.Equal(lTable[255 - i], lTable[i]);
                Assert.Equal(lTable[i], lptNative->m_pdTaps[i]);
            }
            Assert.Equal(0.4135409891605377, lTable[128]);
            lFilter.Dispose();
            lFilter.Dispose();
            // After two Dispose calls the private pointer must be null.
            Assert.True(NativeOf(lFilter, typeof(Filter), "m_ptImp") == null);
        }

        [Fact]
        public unsafe void Player_CallsReachNative_NoneAfterDispose()
        {
            CWSpeedPlayerWrapper lPlayer = new CWSpeedPlayerWrapper();
            CWSpeedPlayer* lptNative = (CWSpeedPlayer*)NativeOf(lPlayer, typeof(CWSpeedPlayerWrapper), "m_ptWSpeedPlayer");
            lPlayer.SetDemodBW(500.0);
            lPlayer.SetFreqOffset(-200.0);
            lPlayer.Pause();
            // These are read straight from the player's native struct, which only stores what
            // SetDemodBW, SetFreqOffset, Pause and Unpause pass in.
            Assert.Equal(500.0, lptNative->m_dDemodBW);
            Assert.Equal(-200.0, lptNative->m_dFreqOffset);
            Assert.True(lptNative->m_bPaused);
            lPlayer.Unpause();
            Assert.False(lptNative->m_bPaused);
            lPlayer.Dispose();
            Assert.True(NativeOf(lPlayer, typeof(CWSpeedPlayerWrapper), "m_ptWSpeedPlayer") == null);
            // Once released, the calls skip the native part and a second release does nothing.
            lPlayer.Pause();
            lPlayer.SetDemodBW(1.0);
            lPlayer.Dispose();
        }
    }
}
