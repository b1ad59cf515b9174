using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace rendalin.taltatro.receivers
{
    public class DummyReceiver: IReceiver
    {
        #region IReceiver implementation

        /// <summary>
        /// Always reports success. PropertyChanged("IsStarted") fires only on a real transition, so
        /// a second Start without a Stop raises nothing but still returns true.
        /// </summary>
        public bool Start()
        {
            IsStarted = true;
            return true;
        }
        /// <summary>
        /// Stopping an already stopped receiver raises no event.
        /// </summary>
        public void Stop()
        {
            IsStarted = false;
        }
        /// <summary>
        /// Starts at 27000. Unlike the tuned properties, changing it raises no PropertyChanged.
        /// </summary>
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
                return "Dummy Receiver";
            }
        }
        public string Id
        {
            get
            {
                return "Dummy Receiver ID";
            }
        }
        public bool IsStarted
        {
            get
            {
                return m_boIsStarted;
            }
            // Only Start and Stop write this, so listeners learn of start state changes solely
            // through PropertyChanged("IsStarted").
            private set
            {
                if (m_boIsStarted != value)
                {
                    m_boIsStarted = value;
                    _NotifyPropertyChanged("IsStarted");
                }
            }
        }
        public double RxFrequency
        {
            get
            {
                return m_dRxFrequency;
            }
            // Not range-checked here. Only ApplySettings compares against MinRxFrequency and
            // MaxRxFrequency.
            set
            {
                if (m_dRxFrequency != value)
                {
                    m_dRxFrequency = value;
                    _NotifyPropertyChanged("RxFrequency");
                }
            }
        }

        /// <summary>
        /// The fixed tuning range is 100.0 to 1.5e10, and ApplySettings treats both bounds as
        /// inclusive.
        /// </summary>
        public double MaxRxFrequency
        {
            get
            {
                return 1.5e10;
            }
        }
        public double MinRxFrequency
        {
            get
            {
                return 100.0;
            }
        }
        public double FreqOffset
        {
            get
            {
                return m_dFreqOffset;
            }
            // ApplySettings never writes FreqOffset, so it changes only through this setter.
            set
            {
                if (m_dFreqOffset != value)
                {
                    m_dFreqOffset = value;
                    _NotifyPropertyChanged("FreqOffset");
                }
            }
        }
        public Demodulator Demodulator
        {
            get
            {
                return m_eDemodulator;
            }
            set
            {
                if(m_eDemodulator != value)
                {
                    m_eDemodulator = value;
                    _NotifyPropertyChanged("Demodulator");
                }
            }
        }

        /// <summary>
        /// Builds a fresh sequence of every declared Demodulator value on each read. The Contains
        /// check in ApplySettings therefore rejects only values outside the enum's declared
        /// members, such as an arbitrary integer cast to Demodulator.
        /// </summary>
        public IEnumerable<Demodulator> SupportedDemodulators
        {
            get
            {
                return Enum.GetValues(typeof(Demodulator)).Cast<Demodulator>();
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
                if (m_dDemodulatorBW != value)
                {
                    m_dDemodulatorBW = value;
                    _NotifyPropertyChanged("DemodulatorBW");
                }
            }
        }

        /// <summary>
        /// The fixed bandwidth range is 0.0 to 1e6, inclusive in ApplySettings.
        /// </summary>
        public double MaxDemodulatorBW
        {
            get
            {
                return 1e6;
            }
        }
        public double MinDemodulatorBW
        {
            get
            {
                return 0.0;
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
                if (m_eAGCMode != value)
                {
                    m_eAGCMode = value;
                    _NotifyPropertyChanged("AGCMode");
                }
            }
        }
        public IEnumerable<AutomaticGainControlMode> SupportedAGCModes
        {
            get
            {
                return Enum.GetValues(typeof(AutomaticGainControlMode)).Cast<AutomaticGainControlMode>();
            }
        }

        public bool SquelchSupported
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Constant false, independent of SquelchLevel, even though SquelchSupported is true.
        /// </summary>
        public bool SquelchActive
        {
            get
            {
                return false;
            }
        }
        public double SquelchLevel
        {
            get
            {
                return m_dSquelchLevel;
            }
            set
            {
                if (m_dSquelchLevel != value)
                {
                    m_dSquelchLevel = value;
                    _NotifyPropertyChanged("SquelchLevel");
                }
            }
        }

        public event Action<bool> Squelched;

        /// <summary>
        /// The squelch level range is -100.0 to 0.0, inclusive in ApplySettings.
        /// </summary>
        public double MinSquelchLevel
        {
            get
            {
                return -100.0;
            }
        }
        public double MaxSquelchLevel
        {
            get
            {
                return 0.0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The descriptor is built by reading this receiver's capability properties, plus a
        /// settings snapshot, at call time.
        /// </summary>
        public ReceiverDescriptor GetDescriptor()
        {
            return ReceiverDescriptor.FromReceiver(this);
        }
        public ReceiverSettings GetSettings()
        {
            return ReceiverSettings.FromReceiver(this);
        }
        /// <summary>
        /// Each field is checked on its own, and a rejected value is skipped silently while the
        /// others are still applied. For example, RxFrequency 50.0 (below 100.0) keeps the current
        /// frequency, while SquelchLevel -20.0 (inside -100.0..0.0) is applied. Each accepted value
        /// goes through its setter, so it raises PropertyChanged only if it differs from the
        /// current one.
        /// </summary>
        public void ApplySettings(ReceiverSettings aSettings)
        {
            // Bounds are inclusive: exactly 100.0 or exactly 1.5e10 is accepted.
            if(aSettings.RxFrequency >= MinRxFrequency && aSettings.RxFrequency <= MaxRxFrequency)
            {
                RxFrequency = aSettings.RxFrequency;
            }
            if(SupportedDemodulators.Contains(aSettings.Demodulator))
            {
                Demodulator = aSettings.Demodulator;
            }

            if(aSettings.DemodulatorBW >= MinDemodulatorBW && aSettings.DemodulatorBW <= MaxDemodulatorBW)
            {
                DemodulatorBW = aSettings.DemodulatorBW;
            }

            if(SupportedAGCModes.Contains(aSettings.AGCMode))
            {
                AGCMode = aSettings.AGCMode;
            }

            if(aSettings.SquelchLevel >= MinSquelchLevel && aSettings.SquelchLevel <= MaxSquelchLevel)
            {
                SquelchLevel = aSettings.SquelchLevel;
            }
        }

        /// <summary>
        /// Plain stored values with no change notification. ApplySettings does not touch them.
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

        public string Input { get; set; }
        /// <summary>
        /// A new list is returned on every read, so editing it does not change what the receiver
        /// reports. Input is not validated against it.
        /// </summary>
        public List<string> SupportedInputs
        {
            get
            {
                return new List<string> { "AFIF#1" };
            }
        }

        public bool SpeakerOutput { get; set; }
        #endregion
        
        #region Private
        private ushort m_ServerPort = 27000;
        private bool m_boIsStarted;

        private double m_dRxFrequency;
        private double m_dFreqOffset;
        private Demodulator m_eDemodulator;
        private List<Demodulator> m_tSupportedDemodulators = new List<Demodulator>();

        private double m_dDemodulatorBW;

        private AutomaticGainControlMode m_eAGCMode;

        private double m_dSquelchLevel;

        private void _NotifyPropertyChanged(string aPropertyName)
        {
            // The event is null when no handler is subscribed, and invoking it then would throw
            // NullReferenceException.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
            }
        }
        #endregion
    }
}
