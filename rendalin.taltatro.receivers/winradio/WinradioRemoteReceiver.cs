/*
 * Puts a remote receiver server behind IReceiver, with the supported demodulators, AGC modes and
 * inputs fixed from the server's capabilities when the object is built. Start connects through the
 * client and replays the stored settings through the property setters. While started, a setter
 * only sends a command, and the backing field changes later, when _OnNotification receives the
 * server's confirmation on the client's reader thread. Both paths write the same m_ fields through
 * _Update, which raises PropertyChanged only when a value really changes. Stop closes the
 * connection and keeps the last confirmed values, so the next Start sends them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using rendalin.taltatro.receivers.xrs;

namespace rendalin.taltatro.receivers.winradio
{
    /// <summary>
    /// Receiver controlled through a remote receiver server (see <see cref="ObrozaXRSPluginClient"/>).
    /// Name, Id and limits come from the server's capabilities. While started, setters send their
    /// command and the property changes when the server's notification confirms the value; while
    /// stopped they only store the value, which Start sends.
    /// </summary>
    public class WinradioRemoteReceiver : IReceiver
    {
        /// <summary>
        /// The three lists are built once from aDevCaps and never refreshed. lpRxModeDefs must not
        /// be null, or Select throws.
        /// </summary>
        public WinradioRemoteReceiver(XRSAPI_v100.RADIODEVCAPS aDevCaps)
        {
            m_tDevCaps = aDevCaps;
            // Modes that map to UNKNOWN are dropped. Distinct keeps one entry when two mode
            // definitions map to the same demodulator.
            m_tSupportedDemodulators = aDevCaps.lpRxModeDefs.Select(aDef => XRSAPI_v100.XRSRadioMode_2_Demodulator((short)aDef.iMode)).Where(aDemod => aDemod != Demodulator.UNKNOWN).Distinct().ToList();
            // iAgcSpeeds holds one RXAGCCAPS_ bit per supported AGC speed.
            for (int lCap = XRSAPI_v100.RXAGCCAPS_OFF; lCap <= XRSAPI_v100.RXAGCCAPS_VFAST; lCap <<= 1)
            {
                // Each set bit goes through RXAGCCAPS_ to RXAGC to the AGC mode, so one supported
                // speed adds exactly one mode, in bit order.
                if ((aDevCaps.iAgcSpeeds & lCap) != 0)
                {
                    m_tSupportedAGCModes.Add(XRSAPI_v100.XRS_AGC_2_EAGCMode(XRSAPI_v100.XRS_RXAGCCAPS_2_XRS_RXAGC(lCap)));
                }
            }
            // Input names are 1-based while the protocol index is 0-based: with iNumRfInputs 2
            // this gives "RF#1" (index 0) and "RF#2" (index 1). A count of 0 gives an empty list,
            // and a negative count makes Range throw.
            m_tSupportedInputs = Enumerable.Range(1, aDevCaps.iNumRfInputs).Select(aNumber => "RF#" + aNumber).ToList();
            // m_Client comes from its field initializer, which runs before this body. The handler
            // stays subscribed for the object's lifetime, so it serves every later Start on the
            // same client.
            m_Client.NotificationReceived += _OnNotification;
        }

        /// <summary>
        /// Host name or address of the receiver server.
        /// </summary>
        public string Server { get; set; } = "localhost";

        #region IReceiver implementation

        /// <summary>
        /// Connects to Server:ServerPort and sends the current settings. Returns false if the
        /// server cannot be reached.
        /// </summary>
        public bool Start()
        {
            // A second Start neither reconnects nor replays the settings.
            if (IsStarted == true)
            {
                return true;
            }
            try
            {
                m_Client.Connect(Server, ServerPort, cConnectTimeout);
            }
            catch (Exception)
            {
                // Connect can fail after the TCP connection is open, while it reads the
                // capabilities. Disconnect closes that connection.
                m_Client.Disconnect();
                return false;
            }
            // IsStarted must be true before the replay below, so each setter sends its command
            // instead of only storing the value. Values without a mapping, such as a null Input,
            // are not sent.
            IsStarted = true;
            RxFrequency = m_dRxFrequency;
            Demodulator = m_eDemodulator;
            DemodulatorBW = m_dDemodulatorBW;
            AGCMode = m_eAGCMode;
            SquelchLevel = m_dSquelchLevel;
            Input = m_sInput;
            return true;
        }
        public void Stop()
        {
            // Closing the connection ends the reader thread. Notifications still in flight are
            // lost, and the fields keep their last values.
            m_Client.Disconnect();
            IsStarted = false;
        }
        public ushort ServerPort
        {
            get
            {
                return m_ServerPort;
            }
            set
            {
                m_ServerPort = value;
            }
        }
        public string Name
        {
            get
            {
                // Concatenating a null name gives an empty string, and Trim removes the separator:
                // a null manufacturer with product "X" yields "X".
                return (m_tDevCaps.szManufacturer + " " + m_tDevCaps.szProduct).Trim();
            }
        }
        /// <summary>
        /// The serial number from the capabilities.
        /// </summary>
        public string Id
        {
            get
            {
                return m_tDevCaps.szSerialNum;
            }
        }
        public bool IsStarted
        {
            get
            {
                return m_boIsStarted;
            }
            private set
            {
                _Update(ref m_boIsStarted, value, "IsStarted");
            }
        }
        public double RxFrequency
        {
            get
            {
                return m_dRxFrequency;
            }
            set
            {
                if (IsStarted == true)
                {
                    // The field, and so the getter, keeps the old value until PNR_FREQUENCY
                    // arrives. 14200000 Hz is sent as 14200000. 5000000007 Hz is at least
                    // 0x80000000, so it is sent in tens of Hz and confirmed as 5000000010.
                    m_Client.SendCommand(XRSAPI_v100.PMR_FREQUENCY, ObrozaXRSPluginClient.EncodeFrequency(value), null);
                }
                else
                {
                    _Update(ref m_dRxFrequency, value, "RxFrequency");
                }
            }
        }
        /// <summary>
        /// Highest end of the receive frequency ranges (given in kHz).
        /// </summary>
        public double MaxRxFrequency
        {
            get
            {
                // The kHz value is multiplied as a double, so it cannot overflow uint: 1800000 kHz
                // gives 1.8e9 Hz. An empty range array makes Max throw InvalidOperationException.
                return m_tDevCaps.lpRxFreqRanges.Max(aRange => aRange.dwMaxFreqkHz) * 1000.0;
            }
        }
        /// <summary>
        /// Lowest end of the receive frequency ranges (given in kHz).
        /// </summary>
        public double MinRxFrequency
        {
            get
            {
                return m_tDevCaps.lpRxFreqRanges.Min(aRange => aRange.dwMinFreqkHz) * 1000.0;
            }
        }
        public double FreqOffset
        {
            get
            {
                return m_dFreqOffset;
            }
            set
            {
                // Kept only locally: no command is sent, and no notification changes it.
                _Update(ref m_dFreqOffset, value, "FreqOffset");
            }
        }
        /// <summary>
        /// A demodulator without an XRS mode code is not sent.
        /// </summary>
        public Demodulator Demodulator
        {
            get
            {
                return m_eDemodulator;
            }
            set
            {
                if (IsStarted == true)
                {
                    short lMode = XRSAPI_v100.Demodulator_2_XRSRadioMode(value);
                    // A negative code means the demodulator has no XRS mode, so nothing is sent
                    // and the property keeps its value.
                    if (lMode >= 0)
                    {
                        m_Client.SendCommand(XRSAPI_v100.PMR_MODE, (uint)lMode, null);
                    }
                }
                else
                {
                    _Update(ref m_eDemodulator, value, "Demodulator");
                }
            }
        }
        public IEnumerable<Demodulator> SupportedDemodulators
        {
            get
            {
                return m_tSupportedDemodulators;
            }
        }
        public double DemodulatorBW
        {
            get
            {
                return m_dDemodulatorBW;
            }
            set
            {
                if (IsStarted == true)
                {
                    // Math.Round rounds halves to even: 2400.6 is sent as 2401, 2400.5 as 2400.
                    // The confirmed value then arrives as a whole number through PNR_BANDWIDTH.
                    m_Client.SendCommand(XRSAPI_v100.PMR_BANDWIDTH, (uint)Math.Round(value), null);
                }
                else
                {
                    _Update(ref m_dDemodulatorBW, value, "DemodulatorBW");
                }
            }
        }
        /// <summary>
        /// Largest IF bandwidth of all demodulation modes.
        /// </summary>
        public double MaxDemodulatorBW
        {
            get
            {
                // The largest dwMaxIfBw over all modes, not the limit of the current demodulator.
                // An empty mode list makes Max throw.
                return m_tDevCaps.lpRxModeDefs.Max(aDef => aDef.dwMaxIfBw);
            }
        }
        /// <summary>
        /// Smallest IF bandwidth of all demodulation modes.
        /// </summary>
        public double MinDemodulatorBW
        {
            get
            {
                return m_tDevCaps.lpRxModeDefs.Min(aDef => aDef.dwMinIfBw);
            }
        }
        public AutomaticGainControlMode AGCMode
        {
            get
            {
                return m_eAGCMode;
            }
            set
            {
                if (IsStarted == true)
                {
                    m_Client.SendCommand(XRSAPI_v100.PMR_AGC, (uint)XRSAPI_v100.EAGCMode_2_XRS_AGC(value), null);
                }
                else
                {
                    _Update(ref m_eAGCMode, value, "AGCMode");
                }
            }
        }
        public IEnumerable<AutomaticGainControlMode> SupportedAGCModes
        {
            get
            {
                return m_tSupportedAGCModes;
            }
        }
        public bool SquelchSupported
        {
            get
            {
                // Only the signal-level squelch bit counts. The setter and notification handler
                // use this same flag.
                return (m_tDevCaps.iSquelchFeatures & XRSAPI_v100.RXSQUELCH_SLEVEL) != 0;
            }
        }
        public bool SquelchActive
        {
            get
            {
                return m_boSquelchActive;
            }
        }
        /// <summary>
        /// Signal level squelch in whole dB, sent as an Int32 in the command's data.
        /// </summary>
        public double SquelchLevel
        {
            get
            {
                return m_dSquelchLevel;
            }
            set
            {
                if (IsStarted == true)
                {
                    // The parameter names the squelch kind, and the data carries the rounded level
                    // as 4 bytes, so -73.6 is sent as -74. _OnNotification reads it back with
                    // BitConverter.ToInt32.
                    m_Client.SendCommand(XRSAPI_v100.PMR_SQUELCH, XRSAPI_v100.RXSQUELCH_SLEVEL, BitConverter.GetBytes((int)Math.Round(value)));
                }
                else
                {
                    _Update(ref m_dSquelchLevel, value, "SquelchLevel");
                }
            }
        }
        public double MinSquelchLevel
        {
            get
            {
                return m_tDevCaps.iMinSquelchLevel;
            }
        }
        public double MaxSquelchLevel
        {
            get
            {
                return m_tDevCaps.iMaxSquelchLevel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReceiverDescriptor GetDescriptor()
        {
            return ReceiverDescriptor.FromReceiver(this);
        }
        public ReceiverSettings GetSettings()
        {
            return ReceiverSettings.FromReceiver(this);
        }
        /// <summary>
        /// Same bounds as <see cref="DummyReceiver.ApplySettings"/>: each setting inside its
        /// inclusive limits or supported set is applied, any other is skipped silently.
        /// </summary>
        public void ApplySettings(ReceiverSettings aSettings)
        {
            // While started, each accepted setting becomes one command, in the order frequency,
            // demodulator, bandwidth, AGC, squelch, input. The properties change only as
            // confirmations arrive.
            if (aSettings.RxFrequency >= MinRxFrequency && aSettings.RxFrequency <= MaxRxFrequency)
            {
                RxFrequency = aSettings.RxFrequency;
            }
            if (SupportedDemodulators.Contains(aSettings.Demodulator))
            {
                Demodulator = aSettings.Demodulator;
            }
            if (aSettings.DemodulatorBW >= MinDemodulatorBW && aSettings.DemodulatorBW <= MaxDemodulatorBW)
            {
                DemodulatorBW = aSettings.DemodulatorBW;
            }
            if (SupportedAGCModes.Contains(aSettings.AGCMode))
            {
                AGCMode = aSettings.AGCMode;
            }
            if (aSettings.SquelchLevel >= MinSquelchLevel && aSettings.SquelchLevel <= MaxSquelchLevel)
            {
                SquelchLevel = aSettings.SquelchLevel;
            }
            if (SupportedInputs.Contains(aSettings.Input))
            {
                Input = aSettings.Input;
            }
        }

        /// <summary>
        /// None of these file, streaming, recording or pause properties is read anywhere in this
        /// class. They are only stored.
        /// </summary>
        public string WideBandFileName { get; set; }
        public string NarrowBandFileName { get; set; }

        public bool StreamWBSamples { get; set; }
        public bool StreamNBSamples { get; set; }
        public bool StreamNBDecodingSamples { get; set; }

        public bool RecordWideBand { get; set; }
        public bool RecordNarrowBand { get; set; }
        public bool WideBandRecordPaused { get; set; }
        public bool NarrowBandRecordPaused { get; set; }

        /// <summary>
        /// One of <see cref="SupportedInputs"/>, sent as its index; other values are not sent.
        /// </summary>
        public string Input
        {
            get
            {
                return m_sInput;
            }
            set
            {
                if (IsStarted == true)
                {
                    // The list position is the protocol index: "RF#2" is sent as 1. A name not in
                    // the list gives -1 and is not sent.
                    int lIndex = m_tSupportedInputs.IndexOf(value);
                    if (lIndex >= 0)
                    {
                        m_Client.SendCommand(XRSAPI_v100.PMR_RFINPUT, (uint)lIndex, null);
                    }
                }
                else
                {
                    _Update(ref m_sInput, value, "Input");
                }
            }
        }
        /// <summary>
        /// "RF#1" up to the number of RF inputs; a new list is built on each call.
        /// </summary>
        public List<string> SupportedInputs
        {
            get
            {
                // A copy is returned, so callers cannot change the list that maps input names to
                // protocol indexes.
                return new List<string>(m_tSupportedInputs);
            }
        }

        public bool SpeakerOutput { get; set; }
        #endregion

        #region Private
        /// <summary>
        /// Milliseconds, used both to wait for the TCP connect and as the receive timeout while
        /// reading the capabilities.
        /// </summary>
        private const uint cConnectTimeout = 5000;

        private readonly XRSAPI_v100.RADIODEVCAPS m_tDevCaps;
        private readonly ObrozaXRSPluginClient m_Client = new ObrozaXRSPluginClient();
        private readonly List<Demodulator> m_tSupportedDemodulators;
        private readonly List<AutomaticGainControlMode> m_tSupportedAGCModes = new List<AutomaticGainControlMode>();
        private readonly List<string> m_tSupportedInputs;

        /// <summary>
        /// Default port of the receiver server when ServerPort is not set.
        /// </summary>
        private ushort m_ServerPort = 27000;
        private bool m_boIsStarted;

        private double m_dRxFrequency;
        private double m_dFreqOffset;
        private Demodulator m_eDemodulator;
        private double m_dDemodulatorBW;
        private AutomaticGainControlMode m_eAGCMode;
        private double m_dSquelchLevel;
        private bool m_boSquelchActive;
        private string m_sInput;

        /// <summary>
        /// Runs on the client's reader thread: each notification sets the value now in force.
        /// </summary>
        private void _OnNotification(int aCode, uint aParam, byte[] aData)
        {
            // PropertyChanged is raised on the reader thread, so UI subscribers must marshal to
            // their own thread. Unknown codes are ignored.
            switch (aCode)
            {
            case XRSAPI_v100.PNR_FREQUENCY:
                _Update(ref m_dRxFrequency, ObrozaXRSPluginClient.DecodeFrequency(aParam), "RxFrequency");
                break;
            case XRSAPI_v100.PNR_MODE:
                // The parameter is narrowed to short before mapping, and an unknown mode becomes
                // UNKNOWN.
                _Update(ref m_eDemodulator, XRSAPI_v100.XRSRadioMode_2_Demodulator((short)aParam), "Demodulator");
                break;
            case XRSAPI_v100.PNR_BANDWIDTH:
                _Update(ref m_dDemodulatorBW, aParam, "DemodulatorBW");
                break;
            case XRSAPI_v100.PNR_AGC:
                _Update(ref m_eAGCMode, XRSAPI_v100.XRS_AGC_2_EAGCMode((int)aParam), "AGCMode");
                break;
            case XRSAPI_v100.PNR_SQUELCH:
                // Notifications for other squelch kinds are ignored, so SquelchLevel holds only
                // the signal-level value.
                if ((aParam & XRSAPI_v100.RXSQUELCH_SLEVEL) != 0)
                {
                    _Update(ref m_dSquelchLevel, BitConverter.ToInt32(aData, 0), "SquelchLevel");
                }
                break;
            case XRSAPI_v100.PNR_SQUELCHED:
                _Update(ref m_boSquelchActive, aParam != 0, "SquelchActive");
                break;
            case XRSAPI_v100.PNR_RFINPUT:
                // An index past the list is ignored: with two inputs, a parameter of 2 leaves
                // Input unchanged.
                if (aParam < m_tSupportedInputs.Count)
                {
                    _Update(ref m_sInput, m_tSupportedInputs[(int)aParam], "Input");
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Compares with the default equality comparer, so doubles compare by value and strings by
        /// content.
        /// </summary>
        private void _Update<T>(ref T aField, T aValue, string aPropertyName)
        {
            // An unchanged value raises no PropertyChanged, as in DummyReceiver.
            if (EqualityComparer<T>.Default.Equals(aField, aValue) == false)
            {
                aField = aValue;
                _NotifyPropertyChanged(aPropertyName);
            }
        }

        private void _NotifyPropertyChanged(string aPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
            }
        }
        #endregion
    }
}
