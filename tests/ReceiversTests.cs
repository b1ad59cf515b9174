using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using rendalin.taltatro.receivers;
using rendalin.taltatro.receivers.winradio;
using rendalin.taltatro.receivers.wpcie;
using rendalin.taltatro.receivers.xrs;
using rendalin.taltatro.stubs;
using Xunit;

namespace rendalin.taltatro.tests
{
    /// <summary>
    /// A plain xUnit class with no shared fixture; every fact sets up and tears down what it uses.
    /// </summary>
    public class ReceiversTests
    {
        // Receivers served on 27000..27009 are found once each (a "Remote" serial is skipped)
        // and one is controlled, each setting confirmed by the server's notification.
        [Fact]
        public void GetAvailableReceivers_FindsServedReceivers_AndControlsOne()
        {
            // Three servers are used, and the second reports a serial starting with "Remote", so
            // only two receivers come back. The model string decides the class: the RX-A server
            // comes back as WinradioRemoteReceiver and the RX-B server as
            // ObrozaWPCIeRemoteReceiver.
            StandInReceiverServer[] lServers =
            {
                new StandInReceiverServer(27001, "SN-1", "RX-A"),
                new StandInReceiverServer(27002, "Remote-1", "RX-A"),
                new StandInReceiverServer(27007, "SN-2", "RX-B")
            };
            foreach (StandInReceiverServer lServer in lServers)
            {
                // Servers must be listening before the scan runs, or nothing answers it.
                lServer.Start();
            }
            try
            {
                // Discovery order is not fixed, so the results are sorted by Id before the asserts
                // that go by position.
                IReceiver[] lFound = ReceiverManager.GetAvailableReceivers(1000, "localhost", 1000).OrderBy(aReceiver => aReceiver.Id).ToArray();
                Assert.Equal(new[] { "SN-1", "SN-2" }, lFound.Select(aReceiver => aReceiver.Id));
                Assert.IsType<WinradioRemoteReceiver>(lFound[0]);
                ObrozaWPCIeRemoteReceiver lReceiver = Assert.IsType<ObrozaWPCIeRemoteReceiver>(lFound[1]);
                // The remote receiver keeps the port that answered; 27007 belongs to the RX-B
                // server.
                Assert.Equal((ushort)27007, lReceiver.ServerPort);
                // The reported maximum of 3.5e9 lies above the 2.5e9 set below, so that frequency
                // is within range.
                Assert.Equal(3.5e9, lReceiver.MaxRxFrequency);

                // Start must succeed before settings are sent; Stop in finally runs even if the
                // wait below fails.
                Assert.True(lReceiver.Start());
                try
                {
                    // 2.5 GHz needs the tens-of-Hz form with the top bit set.
                    lReceiver.RxFrequency = 2.5e9;
                    lReceiver.Demodulator = Demodulator.USB;
                    lReceiver.SquelchLevel = -60;
                    // SpinUntil polls for up to 3000 ms and returns false on timeout, so the
                    // assert fails unless all three values are echoed back.
                    Assert.True(SpinWait.SpinUntil(() => lReceiver.RxFrequency == 2.5e9 && lReceiver.Demodulator == Demodulator.USB && lReceiver.SquelchLevel == -60, 3000));
                }
                finally
                {
                    lReceiver.Stop();
                }
                Assert.False(lReceiver.IsStarted);
            }
            finally
            {
                foreach (StandInReceiverServer lServer in lServers)
                {
                    lServer.Stop();
                }
            }
        }

        // DummyReceiver control; ApplySettings keeps every value inside its limits.
        [Fact]
        public void DummyReceiver_ApplySettings_KeepsValuesInsideLimits()
        {
            DummyReceiver lReceiver = new DummyReceiver();
            Assert.True(lReceiver.Start());
            Assert.True(lReceiver.IsStarted);
            // A set of values the dummy accepts, which becomes the reference state for the rest of
            // the test.
            ReceiverSettings lGood = lReceiver.GetSettings().SetRxFrequency(100.0).SetDemodulator(Demodulator.USB).SetDemodulatorBW(2400).SetAGCMode(AutomaticGainControlMode.Fast).SetSquelchLevel(-100.0);
            lReceiver.ApplySettings(lGood);
            // Each value here lies just past a limit or is not a defined enum member (99), and the
            // state afterwards must still equal lGood. Frequency 100.0 passes but 99.9 does not,
            // and squelch -100.0 passes but 0.1 does not.
            lReceiver.ApplySettings(lGood.SetRxFrequency(99.9).SetDemodulator((Demodulator)99).SetDemodulatorBW(1.1e6).SetAGCMode((AutomaticGainControlMode)99).SetSquelchLevel(0.1));
            // NaN compares false with any limit, so it is a separate case from the out-of-range
            // values above; -1 bandwidth and -100.1 squelch fall below their lower limits.
            lReceiver.ApplySettings(lGood.SetRxFrequency(double.NaN).SetDemodulatorBW(-1).SetSquelchLevel(-100.1));
            Assert.Equal(lGood, lReceiver.GetSettings());
            lReceiver.Stop();
            Assert.False(lReceiver.IsStarted);
            // Calling IsDummy through a null IReceiver works only because it is an extension
            // method, and it reports false for null.
            Assert.True(lReceiver.IsDummy());
            Assert.False(((IReceiver)null).IsDummy());
        }

        // A descriptor goes to XML and back; a missing attribute fails the parse.
        [Fact]
        public void ReceiverDescriptor_ToXmlStr_TryParse_RoundTrips()
        {
            // Every field gets a non-default value, including a fractional bandwidth, so a round
            // trip that dropped or rounded any of them would be caught.
            DummyReceiver lReceiver = new DummyReceiver() { RxFrequency = 7.1e6, Demodulator = Demodulator.LSB, DemodulatorBW = 2700.5, AGCMode = AutomaticGainControlMode.Slow, SquelchLevel = -42, Input = "AFIF#1" };
            ReceiverDescriptor lDescriptor = lReceiver.GetDescriptor();
            // Parsing the text with XElement first proves it is well-formed XML before
            // TryParseReceiverDescriptor reads it.
            XElement lXml = XElement.Parse(lDescriptor.ToXmlStr());
            ReceiverDescriptor lParsed;
            Assert.True(lXml.TryParseReceiverDescriptor(out lParsed));
            Assert.Equal(lDescriptor, lParsed);
            // Descriptor equality goes by Id alone, so Name and Settings are compared on their
            // own.
            Assert.Equal(lDescriptor.Name, lParsed.Name);
            Assert.Equal(lDescriptor.Settings, lParsed.Settings);
            // equal by Id, so a renamed copy is the same key in a set
            lParsed.Name = "renamed";
            Assert.Single(new HashSet<ReceiverDescriptor> { lDescriptor, lParsed });
            // The six limits are packed into arrays so that one assert covers all of them.
            Assert.Equal(new[] { lDescriptor.MinRxFrequency, lDescriptor.MaxRxFrequency, lDescriptor.MinDemodulatorBW, lDescriptor.MaxDemodulatorBW, lDescriptor.MinSquelchLevel, lDescriptor.MaxSquelchLevel },
                new[] { lParsed.MinRxFrequency, lParsed.MaxRxFrequency, lParsed.MinDemodulatorBW, lParsed.MaxDemodulatorBW, lParsed.MinSquelchLevel, lParsed.MaxSquelchLevel });
            Assert.Equal(lDescriptor.SupportedDemodulators, lParsed.SupportedDemodulators);
            Assert.Equal(lDescriptor.SupportedAGCModes, lParsed.SupportedAGCModes);
            Assert.Equal(lDescriptor.SupportedInputs, lParsed.SupportedInputs);

            // Removing one required attribute makes the parse fail.
            lXml.Attribute("SquelchLevel").Remove();
            Assert.False(lXml.TryParseReceiverDescriptor(out lParsed));
            // After a failed parse, the out value is left without an Id.
            Assert.Null(lParsed.Id);
        }

        // Mode and AGC conversions both ways, command and notification texts.
        [Fact]
        public void XRSAPI_Conversions_AndTexts()
        {
            Demodulator[] lDemodulators = Enum.GetValues(typeof(Demodulator)).Cast<Demodulator>().ToArray();
            // -1 marks a demodulator with no XRS radio mode; the assert requires that to be
            // exactly FM and UNKNOWN, so a new enum member without a mode would show up here.
            Assert.Equal(new[] { Demodulator.FM, Demodulator.UNKNOWN }, lDemodulators.Where(aDemod => XRSAPI_v100.Demodulator_2_XRSRadioMode(aDemod) == -1));
            foreach (Demodulator lDemodulator in lDemodulators.Where(aDemod => aDemod != Demodulator.FM && aDemod != Demodulator.UNKNOWN))
            {
                Assert.Equal(lDemodulator, XRSAPI_v100.XRSRadioMode_2_Demodulator(XRSAPI_v100.Demodulator_2_XRSRadioMode(lDemodulator)));
            }
            // AMS has no mode of its own name and is sent as RADIOMODE_SAM.
            Assert.Equal(XRSAPI_v100.RADIOMODE_SAM, XRSAPI_v100.Demodulator_2_XRSRadioMode(Demodulator.AMS));
            // A mode number with no match comes back as UNKNOWN rather than throwing.
            Assert.Equal(Demodulator.UNKNOWN, XRSAPI_v100.XRSRadioMode_2_Demodulator(10));

            // INVALID is left out of the round trip because it is sent as RXAGC_OFF (checked
            // below).
            foreach (AutomaticGainControlMode lMode in Enum.GetValues(typeof(AutomaticGainControlMode)).Cast<AutomaticGainControlMode>().Where(aMode => aMode != AutomaticGainControlMode.INVALID))
            {
                Assert.Equal(lMode, XRSAPI_v100.XRS_AGC_2_EAGCMode(XRSAPI_v100.EAGCMode_2_XRS_AGC(lMode)));
            }
            Assert.Equal(XRSAPI_v100.RXAGC_VSLOW, XRSAPI_v100.EAGCMode_2_XRS_AGC(AutomaticGainControlMode.VerySlow));
            Assert.Equal(XRSAPI_v100.RXAGC_OFF, XRSAPI_v100.EAGCMode_2_XRS_AGC(AutomaticGainControlMode.INVALID));
            Assert.Equal(AutomaticGainControlMode.INVALID, XRSAPI_v100.XRS_AGC_2_EAGCMode(6));
            Assert.Equal(XRSAPI_v100.RXAGC_FAST, XRSAPI_v100.XRS_RXAGCCAPS_2_XRS_RXAGC(XRSAPI_v100.RXAGCCAPS_FAST));
            // With both SLOW and FAST bits set in the caps mask, the result is RXAGC_OFF rather
            // than either mode.
            Assert.Equal(XRSAPI_v100.RXAGC_OFF, XRSAPI_v100.XRS_RXAGCCAPS_2_XRS_RXAGC(XRSAPI_v100.RXAGCCAPS_SLOW | XRSAPI_v100.RXAGCCAPS_FAST));

            // The squelch level travels as a 4-byte int in the data buffer, in the machine's byte
            // order, not in the value argument.
            byte[] lLevel = BitConverter.GetBytes(-60);
            Assert.Equal("PMR_FREQUENCY: 145500000 Hz", XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_FREQUENCY, 145500000, null));
            // 250000000 with PLUGIN_CB_FAIL ORed in is printed as 2500000000 Hz, so the flagged
            // value is read in tens of Hz.
            Assert.Equal("PMR_FREQUENCY: 2500000000 Hz", XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_FREQUENCY, XRSAPI_v100.PLUGIN_CB_FAIL | 250000000, null));
            Assert.Equal("PMR_MODE: AMS", XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_MODE, XRSAPI_v100.RADIOMODE_SAM, null));
            Assert.Equal("PMR_AGC: VerySlow", XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_AGC, XRSAPI_v100.RXAGC_VSLOW, null));
            Assert.Equal("PMR_SQUELCH: -60 dB", XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_SQUELCH, 0, lLevel));
            // A command with no text form gives an empty string rather than null.
            Assert.Equal(String.Empty, XRSAPI_v100.CommandInfoToString(XRSAPI_v100.PMR_RFINPUT, 1, null));
            Assert.Equal("PNR_BANDWIDTH: 2400 Hz", XRSAPI_v100.NotifyInfoToString(XRSAPI_v100.PNR_BANDWIDTH, 2400, null));
            // For PNR_SQUELCH the second argument picks the squelch kind: the S-level kind prints
            // the level from the buffer, while the noise kind prints nothing.
            Assert.Equal("PNR_SQUELCH: -60 dB", XRSAPI_v100.NotifyInfoToString(XRSAPI_v100.PNR_SQUELCH, XRSAPI_v100.RXSQUELCH_SLEVEL, lLevel));
            Assert.Equal(String.Empty, XRSAPI_v100.NotifyInfoToString(XRSAPI_v100.PNR_SQUELCH, XRSAPI_v100.RXSQUELCH_NOISE, null));
            Assert.Equal("PNR_SQUELCHED: ON", XRSAPI_v100.NotifyInfoToString(XRSAPI_v100.PNR_SQUELCHED, 1, null));
        }
    }
}
