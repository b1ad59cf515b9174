using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace rendalin.taltatro.receivers 
{
    #region Enumerations

    /// <summary>
    /// AGC Mode
    /// </summary>
    public enum AutomaticGainControlMode
    {
        /// <summary>
        /// Disabled has the implicit value 0, so it is also default(AutomaticGainControlMode). An
        /// unassigned field or a zeroed value therefore reads as AGC off rather than as INVALID.
        /// Moving another member to the top would change that default.
        /// </summary>
        Disabled,
        /// <summary>
        /// The AGC modes run from VerySlow = 1 up to VeryFast = 5, ordered by speed. Code that
        /// compares members numerically depends on this order, so keep new speeds in sequence
        /// between Disabled and INVALID.
        /// </summary>
        VerySlow,
        Slow,
        Medium,
        Fast,
        VeryFast,
        /// <summary>
        /// INVALID is a sentinel rather than a gain mode, and it takes the next implicit value, 6.
        /// Keep it last so that every real mode stays below it. A new mode added after it would sit
        /// past the sentinel, which breaks any check that compares against it.
        /// </summary>
        INVALID
    };

    /// <summary>
    /// Allowed demodulator.
    /// </summary>
    public enum Demodulator
    {
        /// <summary>
        /// CW has the implicit value 0, so default(Demodulator) is CW, not UNKNOWN. A Demodulator
        /// field that is never set, or a value cast from 0, reads as CW.
        /// </summary>
        CW,
        AM,
        AMS,
        FM,
        FMN,
        FMM,
        FMW,
        /// <summary>
        /// Values are numbered by position from CW = 0, so LSB is 7 and USB is 8. Inserting,
        /// removing or reordering members shifts every value after that point. Any integer form
        /// saved or sent elsewhere would then decode to a different demodulator.
        /// </summary>
        LSB, 
        USB,
        FSK, 
        DAB, 
        DSB, 
        ISB, 
        RDS,
        MBS,
        UDM,
        /// <summary>
        /// UNKNOWN is last and gets the next implicit value, 16. It acts as the fallback value and
        /// does not name a demodulator. Add new demodulators above it so that it stays the highest
        /// member.
        /// </summary>
        UNKNOWN
    };

    #endregion

    /// <summary>
    /// <see cref="IReceiver"/> is the main interface. It's used to control the receiver.
    /// </summary>
    public interface IReceiver : INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Start the receiver.
        /// </summary>
        bool Start();

        /// <summary>
        /// Stop the receiver.
        /// </summary>
        void Stop();

        #endregion 

        #region Properties

        /// <summary>
        /// The port for the local server.
        /// </summary>
        ushort ServerPort { get; set; }

        /// <summary>
        /// The friendly name of the receiver.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Return the device id of the usb device.
        /// </summary>
        String Id { get; }

        /// <summary>
        /// Return "True" if the receiver is already started, otherwise "False".
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Set the frequency or receive the current frequency. The frequncy is in Hz.
        /// </summary>
        Double RxFrequency { get; set; }

        /// <summary>
        /// Return the max. receiving frequency. The frequncy is in Hz.
        /// </summary>
        Double MaxRxFrequency { get; }

        /// <summary>
        /// Return the min. receiving frequency. The frequncy is in Hz.
        /// </summary>
        Double MinRxFrequency { get; }

        /// <summary>
        /// Set or return the frequency offset. The frequency is in Hz.
        /// </summary>
        Double FreqOffset { get; set; }

        /// <summary>
        /// Set or return the current demodulator.
        /// </summary>
        Demodulator Demodulator { get; set; }

        /// <summary>
        /// Return a list of the supported demodulators.
        /// </summary>
        IEnumerable<Demodulator> SupportedDemodulators { get; }

        /// <summary>
        /// Set or return the demodulator bandwith. The Bandwith is in Hz.
        /// </summary>
        Double DemodulatorBW { get; set; }

        /// <summary>
        /// Return the max. demodulator bandwith. The Bandwith is in Hz.
        /// </summary>
        Double MaxDemodulatorBW { get; }

        /// <summary>
        /// Return the min. demodulator bandwith. The Bandwith is in Hz.
        /// </summary>
        Double MinDemodulatorBW { get; }

        /// <summary>
        /// Set or return the current AGC mode.
        /// </summary>
        AutomaticGainControlMode AGCMode { get; set; }
 
 
        /// <summary>
        /// Return a list of the supported AGC modes.
        /// </summary>
        IEnumerable<AutomaticGainControlMode> SupportedAGCModes { get; }

        /// <summary>
        /// Return "True" if Squelch is supported, otherwise False.
        /// </summary>
        bool SquelchSupported { get; }

        /// <summary>
        /// Set or return the current squelch level in DB.
        /// </summary>
        Double SquelchLevel { get; set; }

        /// <summary>
        /// Return "True" is sqelch is active, othterwise "False".
        /// </summary>
        bool SquelchActive { get; }

        /// <summary>
        /// Return the min. squelch level in DB.
        /// </summary>
        Double MinSquelchLevel { get; }

        /// <summary>
        /// Return the max. squelch level in DB.
        /// </summary>
        Double MaxSquelchLevel { get; }

        /// <summary>
        /// Return the descriptor. See <see cref="ReceiverDescriptor"/>.
        /// </summary>
        /// <returns>The device descriptor.</returns>
        ReceiverDescriptor GetDescriptor();
  
        /// <summary>
        /// Will return all settings.
        /// </summary>
        /// <returns>All settings.</returns>
        ReceiverSettings GetSettings();

        /// <summary>
        /// Will apply all settings to re-initialize the receiver.
        /// </summary>
        /// <param name="aSettings">Settings to apply.</param>
        void ApplySettings(ReceiverSettings aSettings);

        /// <summary>
        /// Set or return the filename of the WAV file, might be null if user don't want to record.
        /// </summary>
        String WideBandFileName { get; set; }


        /// <summary>
        /// Transmit the wideband data as UDP packages. 
        /// </summary>
        Boolean StreamWBSamples { get;set; }

        /// <summary>
        /// Set or return the filename of the WAV file, might be null if user don't want to record.
        /// </summary>
        String NarrowBandFileName { get; set; }

        /// <summary>
        /// Transmit the narrowband data as UDP packages. 
        /// </summary>
        Boolean StreamNBSamples { get; set; }

        /// <summary>
        /// Transmit the narrowband data as UDP packages for a decoder. 
        /// </summary>
        Boolean StreamNBDecodingSamples { get; set; }
   
        /// <summary>
        /// Set or return an flag wether to record the wide band data or not.
        /// </summary>
        Boolean RecordWideBand { get; set; }

        /// <summary>
        /// Set or return an flag wether to record the narrow band data or not.
        /// </summary>
        Boolean RecordNarrowBand { get; set; }

        /// <summary>
        /// Wide band record paused.
        /// </summary>
        Boolean WideBandRecordPaused { get; set; }

        /// <summary>
        /// Narrow band record paused.
        /// </summary>
        Boolean NarrowBandRecordPaused { get; set; }

        
        /// <summary>
        /// Set or return the currently used input.
        /// </summary>
        String Input { get; set; }
        /// <summary>
        /// Return a list of all supported inputs.
        /// </summary>
        List<string> SupportedInputs { get; }


        /// <summary>
        /// Enable/disable receiver output.
        /// </summary>
        bool SpeakerOutput { get; set; }

        #endregion
   
    } 
}
