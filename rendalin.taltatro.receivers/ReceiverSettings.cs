using System;

namespace rendalin.taltatro.receivers
{
    /// <summary>Receiver settings</summary>
    public struct ReceiverSettings
    {
        /// <summary>Receiver frequency in Hz</summary>
        public double RxFrequency { get; set; }
        /// <summary>Receiver demodulator</summary>
        public Demodulator Demodulator { get; set; }
        /// <summary>Demodulator band widht in Hz</summary>
        public double DemodulatorBW { get; set; }
        /// <summary>Receiver AGC mode</summary>
        public AutomaticGainControlMode AGCMode { get; set; }
        /// <summary>Receiver squelch level</summary>
        public double SquelchLevel { get; set; }
        /// <summary>Antenna input</summary>
        public string Input { get; set; }

        /// <summary>Static factory method to crate ReceiverSettings from an <seealso cref="IReceiver"/></summary>
        /// <param name="aReceiver"><seealso cref="IReceiver"/> to copy settings from</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public static ReceiverSettings FromReceiver(IReceiver aReceiver)
        {
            // Checked before any property read so a null receiver fails with the parameter name
            // instead of a null dereference.
            if (aReceiver == null)
            {
                throw new ArgumentNullException("aReceiver");
            }
            // Copies every field from the receiver; adding a field to this struct means adding it
            // here too.
            return new ReceiverSettings()
            { AGCMode = aReceiver.AGCMode, Demodulator = aReceiver.Demodulator,
              DemodulatorBW = aReceiver.DemodulatorBW, RxFrequency = aReceiver.RxFrequency,
              SquelchLevel = aReceiver.SquelchLevel, Input = aReceiver.Input };
        }

        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aAGCMode">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetAGCMode(AutomaticGainControlMode aAGCMode)
        {
            // The struct is treated as immutable: each setter returns a copy with one field
            // changed and leaves this instance untouched. Every setter must list all six fields,
            // or the omitted one falls back to its default in the copy.
            return new ReceiverSettings() { AGCMode = aAGCMode, Demodulator = Demodulator,
                DemodulatorBW = DemodulatorBW, RxFrequency = RxFrequency,
                SquelchLevel = SquelchLevel, Input = Input };
        }

        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aDemodulator">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetDemodulator(Demodulator aDemodulator)
        {
            // Only the demodulator changes; the other five fields are copied from this instance.
            return new ReceiverSettings()
            {
                AGCMode = AGCMode,
                Demodulator = aDemodulator,
                DemodulatorBW = DemodulatorBW,
                RxFrequency = RxFrequency,
                SquelchLevel = SquelchLevel,
                Input = Input
            };
        }

        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aDemodulatorBW">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetDemodulatorBW(double aDemodulatorBW)
        {
            // Only the bandwidth changes; no range check is made against any minimum or maximum.
            return new ReceiverSettings()
            {
                AGCMode = AGCMode,
                Demodulator = this.Demodulator,
                DemodulatorBW = aDemodulatorBW,
                RxFrequency = RxFrequency,
                SquelchLevel = SquelchLevel,
                Input = Input
            };
        }

        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aRxFrequency">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetRxFrequency(double aRxFrequency)
        {
            // Only the frequency changes; the value is taken as given, in Hz, with no range check.
            return new ReceiverSettings()
            {
                AGCMode = AGCMode,
                Demodulator = this.Demodulator,
                DemodulatorBW = this.DemodulatorBW,
                RxFrequency = aRxFrequency,
                SquelchLevel = SquelchLevel,
                Input = Input
            };
        }

        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aSquelchLevel">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetSquelchLevel(double aSquelchLevel)
        {
            // Only the squelch level changes; the other fields are carried over unchanged.
            return new ReceiverSettings()
            {
                AGCMode = AGCMode,
                Demodulator = Demodulator,
                DemodulatorBW = DemodulatorBW,
                RxFrequency = RxFrequency,
                SquelchLevel = aSquelchLevel,
                Input = Input
            };
        }
        
        /// <summary>Function to generate a new instan ce with a new value</summary>
        /// <param name="aInput">New value to use</param>
        /// <returns>New <seealso cref="ReceiverSettings"/> instance</returns>
        public ReceiverSettings SetInput(string aInput)
        {
            // Only the input changes; a null input is stored as given.
            return new ReceiverSettings()
            {
                AGCMode = AGCMode,
                Demodulator = Demodulator,
                DemodulatorBW = DemodulatorBW,
                RxFrequency = RxFrequency,
                SquelchLevel = SquelchLevel,
                Input = aInput
            };
        }
    }
}
