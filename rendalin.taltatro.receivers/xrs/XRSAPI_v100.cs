using System;
using System.Linq;

namespace rendalin.taltatro.receivers.xrs
{
	/// <summary>
	/// Constants and structures from the Remote Control API section of XRS user manual v1 (May 2017) 
	/// </summary>
	public static class XRSAPI_v100
	{
		#region Constants
        //radio and receiver capability flags (RADIODEVCAPS::dwFeatures)
		public const int RADIOCAPS_RECEIVER   = 0x00000001;	//radio supports receive (mandatory)
		public const int RADIOCAPS_TRANSMITTER = 0x00000002;// radio supports transmit
		public const int RADIOCAPS_POWER		  = 0x00000004;// supports power on/off via lpPowerFunc
		public const int RADIOCAPS_EXTREFOSC  = 0x00000008;	//radio has external reference input jack
	    public const int RADIOCAPS_BASSTREBLE = 0x00000010;	 //radio has bass and treble tone controls
	    public const int RADIOCAPS_MIDRANGE   = 0x00000020;	 //radio has midrange tone control
	    public const int RADIOCAPS_BPFILTER   = 0x00000040;	 //radio has bandpass filter for audio output
	    public const int RADIOCAPS_PARAMETRIC = 0x00000080;	  //radio has parametric audio equalizer
	    public const int RADIOCAPS_EQUALIZER  = 0x00000100;	 //radio has graphic audio equalizer

	    /// <summary>
	    /// Bits 0x1000 and up overlap the RADIOTXCAPS values. Test them only against the receive
	    /// feature word.
	    /// </summary>
	    public const int RADIORXCAPS_PREAMP   = 0x00001000;	 //radio supports rx preamp control
	    public const int RADIORXCAPS_ATTEN    = 0x00002000;	 //radio supports rx attenuator control
	    public const int RADIORXCAPS_AGC      = 0x00004000;	 //radio supports rx agc mode selection
	    public const int RADIORXCAPS_ADJAGC   = 0x00008000;	 //radio supports rx agc mode parameter adjustments
	    public const int RADIORXCAPS_IFGAIN   = 0x00010000;	 //radio supports rx IF gain adjustment
	    public const int RADIORXCAPS_AGCGAIN  = 0x00020000;	 //radio supports separate rx fixed AGC threshold control
	    public const int RADIORXCAPS_AFC      = 0x00040000;	 //radio supports rx AFC
	    /// <summary>
	    /// Bit 0x00080000 is skipped in this list.
	    /// </summary>
	    public const int RADIORXCAPS_FMWSTEREO = 0x00100000;	//radio supports rx FMW stereo
	    public const int RADIORXCAPS_STEREO   = 0x00200000;	 //radio supports rx stereo in other modes
	    public const int RADIORXCAPS_BLOCKSCAN = 0x00400000;	// radio supports rx block scanning feature
	    public const int RADIORXCAPS_TRUNKING = 0x00800000;	 //radio supports trunk tracking feature
	    public const int RADIORXCAPS_BALANCE  = 0x01000000;	 //radio supports audio channel balance control
	    public const int RADIORXCAPS_LOUD     = 0x02000000;	 //radio supports audio loudness control
	    public const int RADIORXCAPS_NOISEBLANKER = 0x04000000;	//radio supports noise blanker feature
	    public const int RADIORXCAPS_AUTONOTCH   = 0x08000000;	//radio supports automatic notch filter feature
	    public const int RADIORXCAPS_MANUALNOTCH  = 0x10000000;	//radio supports manual notch filter feature
	    public const int RADIORXCAPS_NOISEREDUCT  = 0x20000000;	//radio supports noise suppression feature

	    /// <summary>
	    /// These reuse the same bit values as the RADIORXCAPS flags, for example 0x1000 is both
	    /// PREAMP and SUBCARRIER. They only mean something when tested against the transmit feature
	    /// word, never the receive one.
	    /// </summary>
	    public const int RADIOTXCAPS_SUBCARRIER  = 0x00001000;	 //radio supports transmit subcarrier
	    public const int RADIOTXCAPS_ANTIVOX  = 0x00002000;	 //radio supports transmit antivox
	    public const int RADIOTXCAPS_AUDIOGAIN   = 0x00004000;	 //radio supports transmit audio input gain
	    public const int RADIOTXCAPS_TXRELEASE   = 0x00008000;	//supports transmit release delay | for big transmitters
	    public const int RADIOTXCAPS_ADJDTMFBURST = 0x00010000;	 //supports adjustment of preamble/postamble dtmf burst lengths
	    public const int RADIOTXCAPS_ADJTONERATE  = 0x00020000;	 //radio supports adjustment of transmit burst tone rate
	    public const int RADIOTXCAPS_FMWSTEREO = 0x00100000;	//radio supports tx FMW stereo
	    public const int RADIOTXCAPS_STEREO = 0x00200000;	//radio supports tx stereo in other modes

	    //calibration data flags (RADIODEVCAPS::dwCalibrated)
	    public const int RADIOCAL_SLEVEL      = 0x00000001; //radio is calibrated for S-Level measurement
	    public const int RADIOCAL_ATTEN       = 0x00000002;	//radio is calibrated for attenuation
	    public const int RADIOCAL_PREAMP      = 0x00000004;	 //radio is calibrated for preamp
	    public const int RADIOCAL_IFGAIN      = 0x00000008;	 //radio is calibrated for ifgain
	    public const int RADIOCAL_VOLUME      = 0x00000010;	 //radio is calibrated for volume
	    public const int RADIOCAL_BALANCE     = 0x00000020;	 //radio is calibrated for audio channel balance
	    public const int RADIOCAL_TONE        = 0x00000040;	 //radio is calibrated for bass, treble, midrange
	    public const int RADIOCAL_EQUALIZER   = 0x00000080;	 //radio is calibrated for equalizer

	    /// <summary>
	    /// Receive calibration flags use the low 16 bits and transmit flags start at 0x10000, so
	    /// both fit in one dwCalibrated word.
	    /// </summary>
	    public const int RADIOCAL_TXPOWER     = 0x00010000;	  //radio is calibrated for RF transmit power
	    public const int RADIOCAL_ANTIVOX     = 0x00020000;	  //radio is calibrated for transmit antivox level
	    public const int RADIOCAL_AUDIOGAIN   = 0x00040000;	  //radio is calibrated for transmit audio input gain
	    public const int RADIOCAL_SSBMODPEP   = 0x00080000;	  //radio is calibrated for transmit ssb modulation amplitude
	    public const int RADIOCAL_AMMODDEPTH  = 0x00100000;	  //radio is calibrated for transmit am modulation depth
	    public const int RADIOCAL_FMDEV       = 0x00200000;	  //radio is calibrated for transmit fm deviation level
	    public const int RADIOCAL_FMWPILOTTONE = 0x00400000;	//radio is calibrated for transmit fmw pilot tone level

	    //radio demodulation modes
	    public const int RADIOMODE_CW         = 0;// continuous wave
	    public const int RADIOMODE_AM         = 1;// amplitude modulation
	    public const int RADIOMODE_FMN        = 2;// fm narrow band
	    public const int RADIOMODE_FMW        = 3;// fm wide band
	    public const int RADIOMODE_LSB        = 4;// lower sideband
	    public const int RADIOMODE_USB        = 5;// upper sideband
	    public const int RADIOMODE_FMM        = 6;// fm with muting and deemphasis
	    public const int RADIOMODE_FSK        = 7;// frequency shift keying
	    public const int RADIOMODE_SAM        = 8; //synchronous am demodulation mode
	    public const int RADIOMODE_DAB        = 9; //digital audio broadcast (wbfm)
	    public const int RADIOMODE_DSB        = 13; //dual sideband (am with lsb and usb on separate outputs)
	    public const int RADIOMODE_ISB        = 14; //independent sideband (lsb and usb on separate outputs)
	    public const int RADIOMODE_RDS        = 16; //Radio Data System mode
	    public const int RADIOMODE_MBS        = 17; //Multi-Bit Streaming mode
	    public const int RADIOMODE_UDM        = 20; //Uniform Demodulation

	    //audio rx filtering modes
	    public const int  AUDIOFILTER_NONE    = 0;	  //turn off
	    public const int  AUDIOFILTER_TONE    = 1;	  //bass, mid, treble tone controls
	    public const int  AUDIOFILTER_BANDPASS = 2;	//bandpass filter
	    public const int  AUDIOFILTER_PARAMETRIC  = 3;	//parametric equalizer
	    public const int  AUDIOFILTER_GRAPHIC  = 4;	//graphic equalizer

	    //rx audio squelch mode flags
	    public const int  RXSQUELCH_SLEVEL      = 0x00000001; //signal level squelch
	    public const int  RXSQUELCH_NOISE       = 0x00000002;	//noise squelch
	    public const int  RXSQUELCH_CTCSS       = 0x00000004;	//continuous tone coded squelch system
	    public const int  RXSQUELCH_SYLLABIC    = 0x00000008;	//syllabic squelch
	    public const int  RXSQUELCH_DTMF        = 0x00000010;	 //dtmf-based squelch opening
	    public const int  RXSQUELCH_2TONE       = 0x00000020;	 //2-tone squelch code opening
	    public const int  RXSQUELCH_5TONE       = 0x00000040;	 //5-tone squelch code opening
	    public const int  RXSQUELCH_DPL         = 0x00000080;	//digital private line squelch

	    //rx agc modes
	    public const int  RXAGC_OFF     = 0; //agc off
	    public const int  RXAGC_SLOW     = 1; //slow mode
	    public const int  RXAGC_MEDIUM    = 2; //medium mode
	    public const int  RXAGC_FAST    = 3; //fast mode
	    public const int  RXAGC_VSLOW     = 4; //very slow
	    public const int  RXAGC_VFAST     = 5; //very fast

	    //rx agc mode caps
	    public const int  RXAGCCAPS_OFF     = 0x00000001; //agc off
	    public const int  RXAGCCAPS_SLOW     = 0x00000002; //slow mode
	    public const int  RXAGCCAPS_MEDIUM    = 0x00000004; //medium mode
	    public const int  RXAGCCAPS_FAST    = 0x00000008; //fast mode
	    public const int  RXAGCCAPS_VSLOW     = 0x00000010; //very slow
	    public const int  RXAGCCAPS_VFAST     = 0x00000020; //very fast

	    //rx audio source modes
	    public const int  RXAUDIOSRC_RADIO     = 0; //normal radio receiver audio
	    public const int  RXAUDIOSRC_EXT     = 1; //external audio input
	    public const int  RXAUDIOSRC_DSP     = 2; //dsp audio output

	    //rx audio source caps
	    public const int  RXAUDIOSRCCAPS_RADIO     = 0x00000001; //normal radio receiver audio
	    public const int  RXAUDIOSRCCAPS_EXT     = 0x00000002; //external audio input
	    public const int  RXAUDIOSRCCAPS_DSP     = 0x00000004; //dsp audio output

	    //tx modulation source modes
	    public const int  TXMODSRC_MIC     = 0; //microphone
	    public const int  TXMODSRC_EXT     = 1; //external audio source
	    public const int  TXMODSRC_DSP     = 2; //dsp modulation source
	    public const int  TXMODSRC_KEY     = 3; //automatic modulation source (cw keying or function test)
	    public const int  TXMODSRC_MISC1     = 4; //vendor-specific modulation source mode #1
	    public const int  TXMODSRC_MISC2     = 5; //vendor-specific modulation source mode #2

	    //tx modulation source caps
	    public const int  TXMODSRCCAPS_MIC     = 0x00000001; //microphone
	    public const int  TXMODSRCCAPS_EXT     = 0x00000002; //external audio source
	    public const int  TXMODSRCCAPS_DSP     = 0x00000004; //dsp modulation source
	    public const int  TXMODSRCCAPS_KEY     = 0x00000008; //automatic modulation source (cw keying or function test)
	    public const int  TXMODSRCCAPS_MISC1   = 0x00000010; //vendor-specific modulation source mode #1
	    public const int  TXMODSRCCAPS_MISC2   = 0x00000020; //vendor-specific modulation source mode #2

	    //tx audio processsing flags
	    public const short  TXAUDIOPROC_COMP     = 1; //audio compression
	    public const short  TXAUDIOPROC_CLIP     = 2; //audio clipping and peaking
	    public const short  TXAUDIOPROC_AGC      = 4; //automatic gain control

	    //tx selective call types
	    public const byte  TXSELCALL_NORMAL     = 0; //normal modulation (no selective call)
	    public const byte  TXSELCALL_CTCSS     = 1; //cotinuous tone coded squelch system
	    public const byte  TXSELCALL_SINGLE     = 2; //single-tone burst
	    public const byte  TXSELCALL_DTMF     = 3; //dual-tone multi-frequency tone burst
	    public const byte  TXSELCALL_2TONE     = 4; //four-digit two-tone tone burst
	    public const byte  TXSELCALL_5TONE     = 5; //five-digit five-tone tone burst
	    public const byte  TXSELCALL_DPL     = 6; //digital private line modulation

	    //tx selective call caps
	    public const short  TXSELCALLCAPS_NORMAL     = 0x00000001; //normal modulation (no selective call)
	    public const short  TXSELCALLCAPS_CTCSS      = 0x00000002; //cotinuous tone coded squelch system
	    public const short  TXSELCALLCAPS_SINGLE     = 0x00000004; //single-tone burst
	    public const short  TXSELCALLCAPS_DTMF       = 0x00000008; //dual-tone multi-frequency tone burst
	    public const short  TXSELCALLCAPS_2TONE      = 0x00000010; //four-digit two-tone tone burst
	    public const short  TXSELCALLCAPS_5TONE      = 0x00000020; //five-digit five-tone tone burst
	    public const short  TXSELCALLCAPS_DPL       = 0x00000040; //digital private line modulation

	    //tx ptt flags
	    public const short  TXINITIATE_MICSWITCH      = 0x0001; //microphone ptt switch
	    public const short  TXINITIATE_SECONARY       = 0x0002; //secondary ptt
	    public const short  TXINITIATE_SOFTWARE       = 0x0004; //software-controlled ptt
	    public const short  TXINITIATE_VOX            = 0x0008; //vox

	    //flags that specify memory attributes supported (RADIODEVCAPS::dwMemFeatures)
	    public const int RADIOMEM_BANKS        = 0x00000001; //supports memory banking
	    public const int RADIOMEM_FOLDERS      = 0x00000002; //supports folder structuring (includes subfolders)
	    public const int RADIOMEM_NAME         = 0x00000010; //supports named memories  in around c 240 formats
	    public const int RADIOMEM_MODE         = 0x00000020; //supports mode settings
	    public const int RADIOMEM_SQUELCH      = 0x00000040; //supports squelch settings
	    public const int RADIOMEM_STEPSIZE     = 0x00000080; //supports tuning step size setting
	    public const int RADIOMEM_GROUPS       = 0x00000100; //supports 256 user-defined flags (groups) (often Priority)
	    public const int RADIOMEM_ATTEN        = 0x00000200; //supports rf attenuator setting
	    public const int RADIOMEM_PREAMP       = 0x00000400; //supports rf preamp control setting
	    public const int RADIOMEM_BANDWIDTH    = 0x00000800; //supports bandwidth setting
	    public const int RADIOMEM_IFSHIFT      = 0x00001000; //supports bandwidth setting
	    public const int RADIOMEM_AGC          = 0x00002000; //supports agc setting
	    public const int RADIOMEM_AFC          = 0x00004000; //supports afc setting
	    public const int RADIOMEM_HITCOUNT     = 0x00008000; //supports on-air hits statistics
	    public const int RADIOMEM_SLEVEL       = 0x00010000; //supports signal level statistics
	    public const int RADIOMEM_SCHEDULE     = 0x00020000; //supports scheduled transmit execution
	    public const int RADIOMEM_DATETIME     = 0x00040000; //supports Date/Time timestamps
	    public const int RADIOMEM_LOCKOUT      = 0x00080000; //supports scanning lockout flag
	    public const int RADIOMEM_CALLSIGN     = 0x00100000; //supports separate callsign stored with memory (Priority)
	    public const int RADIOMEM_COMMENT      = 0x00200000; //supports separate comment stored with memory (Priority)

	    //DSP parallel I/O features
	    public const int RADIODSP_ADC          = 0x00000001; //adc  mode is supported
	    public const int RADIODSP_DAC          = 0x00000002; //dac mode is supported
	    public const int RADIODSP_DSP          = 0x00000004; //dsp  mode is supported
	    public const int RADIODSP_AUDIO        = 0x00000008; //audio output  mode is supported
	    public const int RADIODSP_IF           = 0x00000010; //IF output  mode is supported
	    public const int RADIODSP_MULTIPLE     = 0x00000020; //multiple inputs are permitted
	    
	    /// <summary>
	    /// Bits 0 to 5 describe I/O modes, bits 16 to 19 word widths, bits 20 to 28 sample rates
	    /// and bits 29 and 30 channel layout. All of them share one feature word.
	    /// </summary>
	    public const int RADIODSP_8BIT         = 0x00010000; //support 8-bit transfers
	    public const int RADIODSP_16BIT        = 0x00020000; //support 16-bit transfers
	    public const int RADIODSP_24BIT        = 0x00040000; //support 24-bit transfers
	    public const int RADIODSP_32BIT        = 0x00080000; //support 32-bit transfers
	    
	    public const int RADIODSP_8KHZ         = 0x00100000; //support 8kHz update rate
	    public const int RADIODSP_11KHZ        = 0x00200000; //support 11kHz update rate
	    public const int RADIODSP_16KHZ        = 0x00400000; //support 16kHz update rate
	    public const int RADIODSP_22KHZ        = 0x00800000; //support 22kHz update rate
	    public const int RADIODSP_32KHZ        = 0x01000000; //support 32kHz update rate
	    public const int RADIODSP_44KHZ        = 0x02000000; //support 44kHz update rate
	    public const int RADIODSP_48KHZ        = 0x04000000; //support 48kHz update rate
	    public const int RADIODSP_64KHZ        = 0x08000000; //support 64kHz update rate
	    public const int RADIODSP_96KHZ        = 0x10000000; //support 96kHz update rate

	    public const int RADIODSP_MONO         = 0x20000000; //support mono mode
	    public const int RADIODSP_STEREO       = 0x40000000; //support stereo mode (if mono+stereo, stereo always mono+mono)

	    
	    /*********** PLUGIN DESCRIPTION (only where default values are overridden) *************/

	    public  const int PN_DISABLED	= 0x00000000;	//no plugin notifications (default)

	    // general notifications
	    public  const int PN_POWER		= 0x00000100;	//plugin needs power on/off notifications
	    public  const int PN_MEMRECALL	= 0x00000200;	//plugin needs memory recall notifications
	    public  const int PN_MEMCHANGE	= 0x00000201;	//plugin needs current memory changed notifications
	    public  const int PN_MEMFILE	= 0x00000202;	//plugin needs memory file changed notifications
	    public  const int PN_MEMBANK	= 0x00000203;	//plugin needs memory bank changed notifications
	    public  const int PN_MEMFOLDER	= 0x00000204;	//plugin needs memory folder changed notifications
	    public  const int PN_PLUGINSTARTED	= 0x00000300; //plugin needs other plugins started or close notifications
	    public  const int PN_PLUGINSTOPPED	= 0x00000301; //plugin needs other plugins started or close notifications
	    //receiver notifications
	    public  const int PNR_FREQUENCY	= 0x00000800;	//plugin needs rx frequency changed notifications
	    public  const int PNR_TRUNKFREQ	= 0x00000801;	//plugin needs rx trunk frequency changed notifications
	    public  const int PNR_TRACKID	= 0x00000802;	//plugin needs rx trunk track ID changed notifications
	    public  const int PNR_TRUNKID	= 0x00000803;	//plugin needs rx trunk ID code changed notifications
	    public  const int PNR_MODE      = 0x00000900;	//plugin needs rx demodulation mode changed notifications
	    public  const int PNR_MODEXDATA	= 0x00000901;	//plugin needs rx mode parameter changed notifications
	    public  const int PNR_EXTOSC	= 0x00000A00;	//plugin needs rx ext osc settings changed notifications
	    /// <summary>
	    /// PNR_SLEVEL (0xB00) has the same value as PMR_SQUELCH, while PNR_SQUELCH is 0xB01. A
	    /// switch must not mix notification and message constants.
	    /// </summary>
	    public  const int PNR_SLEVEL	= 0x00000B00;	//plugin needs rx signal level measurement notifications
	    public  const int PNR_SQUELCH	= 0x00000B01;	//plugin needs squelch settings changed notifications
	    public  const int PNR_SQUELCHED	= 0x00000B02;	//plugin needs toggled squelch opened/closed notifications
	    public  const int PNR_RFINPUT	= 0x00000C00;	//plugin needs rx rf input changed notifications
	    public  const int PNR_ATTEN		= 0x00000C01;	//plugin needs rx rf attenuation changed notifications
	    public  const int PNR_PREAMP	= 0x00000C02;	//plugin needs rx preamp changed notifications
	    /// <summary>
	    /// The receiver notification and message numbering diverge from here on: PNR_BANDWIDTH is
	    /// 0xD00 but PMR_BANDWIDTH is 0x902.
	    /// </summary>
	    public  const int PNR_BANDWIDTH	= 0x00000D00;	 //plugin needs rx bandwidth changed notifications
	    public  const int PNR_AGC		= 0x00000D01;	//plugin needs rx agc changed notifications
	    public  const int PNR_IFGAIN	= 0x00000D02;	//plugin needs rx ifgain changed notifications
	    public  const int PNR_IFSHIFT	= 0x00000D03;	//plugin needs rx ifshift changed notifications
	    public  const int PNR_AFC		= 0x00000D04;	//plugin needs rx afc changed notifications
	    public  const int PNR_VOLUME	= 0x00000E00;	//plugin needs rx volume changed notifications
	    public  const int PNR_MUTE		= 0x00000E01;	//plugin needs rx mute changed notifications
	    public  const int PNR_BALANCE	= 0x00000E02;	//plugin needs rx balance changed notifications
	    public  const int PNR_MONO		= 0x00000E03;	//plugin needs mono/stereo changed notifications
	    public  const int PNR_LOUD		= 0x00000E04;	//plugin needs rx loudness changed notifications
	    public  const int PNR_AUDIOSRC	= 0x00000E05;	//plugin needs rx audio source changed notifications
	    public  const int PNR_AUDIOFILTER	= 0x00000E06;	//plugin needs rx audio filter changed notifications
	    public  const int PNR_NOISEBLANKER	= 0x00000E10;	//plugin needs noise blanker changed notifications
	    public  const int PNR_NOTCH		= 0x00000E11;	//plugin needs rx notch changed notifications
	    public  const int PNR_NOISEREDUCT	= 0x00000E12;	//plugin needs rx noise reduction changed notifications
	    public  const int PNR_SCANNER	= 0x00000F00;	//plugin needs rx scanner notifications
	    public  const int PNR_DSP		= 0x00001000;	//plugin needs rx DSP notifications
	    public  const int PNR_DSPINPUT	= 0x00001001;	//plugin needs rx DSP input changed notifications
	    //transmitter notifications
	    public  const int PNT_FREQUENCY	= 0x00001400;	//plugin needs tx frequency changed notifications
	    public  const int PNT_MODE		= 0x00001500;	//plugin needs tx demodulation mode changed notifications
	    public  const int PNT_MODSRC	= 0x00001501;	//plugin needs tx modsrc changed notifications
	    public  const int PNT_EXTOSC	= 0x00001600;	//plugin needs tx ext osc settings changed notifications
	    public  const int PNT_AUDIOFILTER	= 0x00001700;	//plugin needs tx audio filter changed notifications
	    public  const int PNT_AUDIOPROC	= 0x00001701;	//plugin needs tx audio processing changed notifications
	    public  const int PNT_ANTIVOX	= 0x00001702;	//plugin needs tx antivox changed notifications
	    public  const int PNT_TX		= 0x00001800;	//plugin needs ptt changed notifications
	    public  const int PNT_RFPOWER	= 0x00001801;	//plugin needs tx power changed notifications
	    public  const int PNT_SELCALL	= 0x00001802;	//plugin needs tx selective call changed notifications
	    public  const int PNT_XMTCTL	= 0x00001803;	 //plugin needs tx selective call changed notifications
	    public  const int PNT_MEASUREMENT	= 0x00001900;	//plugin needs tx signal measurement changed notifications
	    public  const int PNT_DSP		= 0x00001A00;	//plugin needs tx DSP notifications
	    public  const int PNT_DSPINPUT	= 0x00001A01;	//plugin needs tx DSP input changed notifications


	    /*************** PLUGIN NOTIFICATIONS (Plugin->Host) *****************************/
	    //general receiver notifications
	    public  const int PN_CLOSE	        = 0x00004000;	//close the plugin [plugin to host]
	    public  const int PN_MINIMIZED	    = 0x00004001;	//plugin UI was minimized [plugin to host]
	    /// <summary>
	    /// PN_VISIBLE is 0x4002, which is not the same value as PM_VISIBLE (0x4005).
	    /// </summary>
	    public  const int PN_VISIBLE	    = PN_MINIMIZED+1;	//plugin UI set as visible [plugin to host]
	    public  const int PNR_SCANFINISHED	= 0x00004010;	//block scan operation has finished [plugin to host]
	    public  const int PNR_FMWDATA	    = PNR_SCANFINISHED+1; //new fmw data available [plugin to host]
	    public  const int PNR_DSPINBUFFULL	= 0x00008020;	 //send audio input buffer is full [plugin to host]
	    public  const int PNR_DSPSENDBUFDONE	= 0x00008021; //send audio output is done {plugin to host]
	    public  const int PNR_DSPREQUEST	= 0x00008022;	//send request to send or read a byte [plugin to host]
	    public  const int PNR_DSPREQREAD	= 0x00008023;	//send request to read a byte [plugin to host]
	    public  const int PNR_DSPREQSEND	= 0x00008024;	//send request to send a byte [plugin to host]
	    //transmitter notifications
	    public  const int PNT_DSPINBUFFULL	= 0x00008030;	//send audio input buffer is full [plugin to host]
	    public  const int PNT_DSPSENDBUFDONE	= 0x00008031; //send audio output is done}
	    public  const int PNT_DSPREQUEST	= 0x00008032;	//send request to send or read a byte [plugin to host]
	    public  const int PNT_DSPREQREAD	= 0x00008033;	//send request to read a byte [plugin to host]
	    public  const int PNT_DSPREQSEND	= 0x00008034;	//end request to send a byte [plugin to host]

	    /********** PLUGIN MESSAGES (Host->Plugin) ********************/
	    //plugin management
	    public  const int PM_CLOSED			= 0x00004000;	// the plugin will close [host to plugin]
	    public  const int PM_DISABLE		= PM_CLOSED + 1;	//disable requested notifications [host to plugin]
	    public  const int PM_GETSETTINGS	= PM_CLOSED + 2;	//get plugin settings [host to plugin]
	    public  const int PM_FILTERFLAGS	= PM_CLOSED + 3;	//filter flags for requested notifications [host to plugin]
	    public  const int PM_MINIMIZE	    = PM_CLOSED + 4;	//minimize plugin UI [host to plugin]
	    public  const int PM_VISIBLE		= PM_CLOSED + 5;	//make plugin UI visible [host to plugin]
	    /// <summary>
	    /// PM_POWER is 0, the same value as PN_DISABLED.
	    /// </summary>
	    public  const int PM_POWER		    = 0x00000000;	//power toggled on(TRUE)/off(FALSE) [host to plugin]

	    //receiver messages
	    public  const int PMR_FREQUENCY	    = 0x00000800;	//set receive frequency [host to plugin]
	    /// <summary>
	    /// The PMR_FREQ, TRUNKFREQ and TRACKID codes are 0x801 to 0x803 and follow PMR_FREQUENCY.
	    /// </summary>
	    public  const int PMR_FREQ		    = PMR_FREQUENCY + 1;	//set receive freq without tuning side-effect [host to plugin]
	    public  const int PMR_TRUNKFREQ	    = PMR_FREQUENCY + 2;	//set trunk frequency [host to plugin]
	    public  const int PMR_TRACKID	    = PMR_FREQUENCY + 3;	//set trunk Track identifier [host to plugin]
	    public  const int PMR_MODE          = 0x00000900;	//set demod mode [host to plugin]
	    public  const int PMR_MODEXDATA	    = PMR_MODE + 1;	//set demod mode parameters [host to plugin]
	    public  const int PMR_BANDWIDTH	    = PMR_MODE + 2;	//set demod bandwidth [host to plugin]
	    public  const int PMR_SQUELCH	    = 0x00000b00;	//set squelch settings [host to plugin]
	    public  const int PMR_RFINPUT	    = 0x00000c00;	//set rf input block[host to plugin]
	    public  const int PMR_PREAMP	    = 0x00000d00;	//set preamp mode [host to plugin]
	    public  const int PMR_ATTEN		    = PMR_PREAMP+1;	//set attenuation level [host to plugin]
	    public  const int PMR_AGC		    = 0x00000e00;	//set agc mode [host to plugin]
	    public  const int PMR_IFGAIN	    = PMR_AGC + 1;	//set ifgain level [host to plugin]
	    public  const int PMR_IFSHIFT	    = 0x00000f00;	//set ifshift [host to plugin]
	    public  const int PMR_AFC		    = 0x00001000;	//set afc mode [host to plugin]
	    public  const int PMR_VOLUME	    = 0x00001100;	//set volume level [host to plugin]
	    public  const int PMR_MUTE		    = PMR_VOLUME + 1;	//set mute [host to plugin]
	    public  const int PMR_BALANCE	    = PMR_VOLUME + 2;	//set audio channel balance [host to plugin]
	    public  const int PMR_MONO		    = PMR_VOLUME + 3;	//set mono(TRUE)/stereo(FALSE) [host to plugin]
	    public  const int PMR_LOUD		    = PMR_VOLUME + 4;	//set loudness [host to plugin]
	    public  const int PMR_AUDIOSRC	    = PMR_VOLUME + 5;	//set audio source [host to plugin]
	    public  const int PMR_AUDIOFILTER	= PMR_VOLUME + 6;	//set tone mode [host to plugin]
	    public  const int PMR_NOISEBLANKER	= PMR_VOLUME + 7;	//set noise blanker [host to plugin]
	    /// <summary>
	    /// The PMR_NOTCH and PMR_NOISEREDUCT codes are 0x1108 and 0x1109, chained from
	    /// PMR_NOISEBLANKER, which is itself PMR_VOLUME + 7.
	    /// </summary>
	    public  const int PMR_NOTCH		    = PMR_NOISEBLANKER+1;	//set notch [host to plugin]
	    public  const int PMR_NOISEREDUCT	= PMR_NOISEBLANKER+2;	//set noise reduction [host to plugin]
	    public  const int PMR_EXTOSC	    = 0x00001300;	//set receiver external oscillator settings [host to plugin]
	    public  const int PMR_BLOCKSCAN	    = 0x00001400;	//run block scanning operation[host to plugin]
	    public  const int PMR_STOPSCAN	    = PMR_BLOCKSCAN + 1;	//abort block scanning operation [host to plugin]
	    /// <summary>
	    /// The nine DSP commands are 0x1500 to 0x1508. The transmit set at 0x1F00 uses the same
	    /// offsets.
	    /// </summary>
	    public  const int PMR_DSPADCSTART	= 0x00001500;	//start dsp adc mode operation [host to plugin]
	    public  const int PMR_DSPDACSTART	= PMR_DSPADCSTART + 1;	//start dsp dac mode operation [host to plugin]
	    public  const int PMR_DSPSTART		= PMR_DSPADCSTART + 2;	//start both dsp adc and dac mode operation[host to plugin]
	    public  const int PMR_DSPCLOSE		= PMR_DSPADCSTART + 3;	//close dsp communication[host to plugin]
	    public  const int PMR_DSPSENDBUF	= PMR_DSPADCSTART + 4;	//set output array of data [host to plugin]
	    public  const int PMR_DSPADDINBUF	= PMR_DSPADCSTART + 5;	//add data to input array [host to plugin]
	    public  const int PMR_DSPSENDBYTE	= PMR_DSPADCSTART + 6;	//send single byte [host to plugin]
	    public  const int PMR_DSPREADBYTE	= PMR_DSPADCSTART + 7;	//read in byte [host to plugin]
	    public  const int PMR_DSPINPUT		= PMR_DSPADCSTART + 8;	//set DSP input in parallel with other receiver/transmitter  notifications[host to plugin]

	    //transmitter messages
	    public  const int PMT_FREQUENCY	    = 0x00001800;	//set transmit frequency [host to plugin]
	    public  const int PMT_FREQ		    = PMT_FREQUENCY + 1;	//set transmit freq without tuning side-effect [host to plugin]
	    public  const int PMT_MODE		    = 0x00001900;	//set tx demod mode [host to plugin]
	    public  const int PMT_MODSRC		= PMT_MODE + 1;	//set modulation source [host to plugin]
	    public  const int PMT_TX		    = 0x00001a00;	//key the transmitter [host to plugin]
	    public  const int PMT_AUDIOFILTER	= 0x00001b00;	//set transmit audio filtering state [host to plugin]
	    public  const int PMT_AUDIOPROC	    = PMT_AUDIOFILTER + 1;	//set transmit audio processing [host to plugin]
	    public  const int PMT_ANTIVOX		= PMT_AUDIOFILTER + 2;	//set transmit antivox [host to plugin]
	    public  const int PMT_RFPOWER	    = 0x00001c00;	//set rf output power [host to plugin]
	    public  const int PMT_SELCALL	    = 0x00001d00;	//set selective call tone parameters [host to plugin]
	    public  const int PMT_XMTCTL	    = 0x00001d01;	//set transmit control settings [host to plugin]
	    public  const int PMT_EXTOSC	    = 0x00001e00;	//set transmitter external oscillator settings [host to plugin]
	    public  const int PMT_DSPADCSTART	= 0x00001F00;	//start dsp adc mode operation [host to plugin]
	    public  const int PMT_DSPDACSTART	= PMT_DSPADCSTART + 1;	//start dsp dac mode operation [host to plugin]
	    public  const int PMT_DSPSTART		= PMT_DSPADCSTART + 2;	//start both dsp adc and dac mode operation [host to plugin]
	    public  const int PMT_DSPCLOSE		= PMT_DSPADCSTART + 3;	//close dsp communication [host to plugin]
	    public  const int PMT_DSPSENDBUF	= PMT_DSPADCSTART + 4;	//set output array of data
	    public  const int PMT_DSPADDINBUF	= PMT_DSPADCSTART + 5;	//add data to input array
	    public  const int PMT_DSPSENDBYTE	= PMT_DSPADCSTART + 6;	//send single byte [host to plugin]
	    public  const int PMT_DSPREADBYTE	= PMT_DSPADCSTART + 7;	//read in byte
	    public  const int PMT_DSPINPUT	    = PMT_DSPADCSTART + 8;	//set DSP input in parallel with other receiver/transmitter notifications [host to plugin]

	    //memory manager messages
	    public  const int PM_RECALLMEM	    = 0x00004100;	//load memory into rx or tx [host to plugin]
	    public  const int PM_STOREMEM	    = 0x00004101;	//scrape memory from rx or tx state [host to plugin]
	    public  const int PM_GETMEM	        = 0x00004102;	//get current memory location [host to plugin]
	    public  const int PM_GETNUMMEMS	    = 0x00004103;	//get number of stored memories [host to plugin]
	    public  const int PM_GETNEXTMEM	    = 0x00004104;	//get a specified memory entry [host to plugin]
	    public  const int PM_GETMEMFILE	    = 0x00004105;	//get current memory file name [host to plugin]
	    public  const int PM_SETMEMFILE	    = 0x00004106;	//set working memory file name [host to plugin]
	    public  const int PM_SELECTBANK	    = 0x00004107;	//select bank [host to plugin]
	    public  const int PM_OPENFOLDER		= 0x00004110;	//open folder [host to plugin]
	    public  const int PM_GETNEXTFOLDER	= 0x00004111;	//get next folder settings [host to plugin]
	    public  const int PM_GETSUBFOLDER	= 0x00004112;	//get current folder subfolder ID {host to plugin]
	    public  const int PM_CREATEFOLDER	= 0x00004113;	//create folder [host to plugin]
	    public  const int PM_DELETEFOLDER	= 0x00004114;	//delete folder [host to plugin]
	    public  const int PM_MOVEFOLDER		= 0x00004115;	//move folder [host to plugin]

	    /// <summary>
	    /// The low word of the parameter carries the plugin index.
	    /// </summary>
	    public  const int PM_GETNEXTPLUGIN	= 0x00004200;	//get next available plugin name, use low word as index [host to plugin]
	    public  const int PM_STARTPLUGIN	= 0x00004201;	//launch plugin by name  [host to plugin]
	    public  const int PM_STOPPLUGIN		= 0x00004202;	//close plugin by name [host to plugin]

	    /// <summary>
	    /// The top bit is tested on feedback parameters by the two ToString methods below. When it
	    /// is set, they read the remaining 31 bits as tens of hertz. The type is uint because
	    /// 0x80000000 does not fit in an int.
	    /// </summary>
	    public const uint PLUGIN_CB_FAIL		= 0x80000000;	//the message was not processed

	    #endregion

	    #region Static Methods
        //these methods convert data values between the application's values and the XRS App API
	    public static Int16 Demodulator_2_XRSRadioMode(Demodulator aDemodulator)
	    {
		    // This maps application demodulators to XRS mode codes. Any demodulator without a
		    // case, such as UNKNOWN, yields -1, which is not a valid XRS mode. Callers must check
		    // for it before sending PMR_MODE.
		    switch (aDemodulator)
		    {
		    case Demodulator.CW:
			    return RADIOMODE_CW;
		    case Demodulator.AM:
			    return RADIOMODE_AM;
		    case Demodulator.FMN:
			    return RADIOMODE_FMN;
		    case Demodulator.FMW:
			    return RADIOMODE_FMW;
		    case Demodulator.LSB:
			    return RADIOMODE_LSB;
		    case Demodulator.USB:
			    return RADIOMODE_USB;
		    case Demodulator.FMM:
			    return RADIOMODE_FMM;
		    case Demodulator.FSK:
			    return RADIOMODE_FSK;
		    // The application calls it AMS and XRS calls it SAM. The pairing must stay the same in
		    // the reverse switch so round trips hold.
		    case Demodulator.AMS:
			    return RADIOMODE_SAM;
		    case Demodulator.DAB:
			    return RADIOMODE_DAB;
		    case Demodulator.DSB:
			    return RADIOMODE_DSB;
		    case Demodulator.ISB:
			    return RADIOMODE_ISB;
		    case Demodulator.RDS:
			    return RADIOMODE_RDS;
		    case Demodulator.MBS:
			    return RADIOMODE_MBS;
		    case Demodulator.UDM:
			    return RADIOMODE_UDM;
		    default:
			    return -1;
		    }
	    }

	    public static Demodulator XRSRadioMode_2_Demodulator(Int16 aXRSRadioMode)
	    {
		    // This is the inverse of the mapping above. Codes in the gaps (10 to 12, 15, 18, 19),
		    // negative values and -1 all come back as Demodulator.UNKNOWN.
		    switch (aXRSRadioMode)
		    {
		    case RADIOMODE_CW:
			    return Demodulator.CW;
		    case RADIOMODE_AM:
			    return Demodulator.AM;
		    case RADIOMODE_FMN:
			    return Demodulator.FMN;
		    case RADIOMODE_FMW:
			    return Demodulator.FMW;
		    case RADIOMODE_LSB:
			    return Demodulator.LSB;
		    case RADIOMODE_USB:
			    return Demodulator.USB;
		    case RADIOMODE_FMM:
			    return Demodulator.FMM;
		    case RADIOMODE_FSK:
			    return Demodulator.FSK;
		    case RADIOMODE_SAM:
			    return Demodulator.AMS;
		    case RADIOMODE_DAB:
			    return Demodulator.DAB;
		    case RADIOMODE_DSB:
			    return Demodulator.DSB;
		    case RADIOMODE_ISB:
			    return Demodulator.ISB;
		    case RADIOMODE_RDS:
			    return Demodulator.RDS;
		    case RADIOMODE_MBS:
			    return Demodulator.MBS;
		    case RADIOMODE_UDM:
			    return Demodulator.UDM;
		    default:
			    return Demodulator.UNKNOWN;
		    }
	    }

	    public static int EAGCMode_2_XRS_AGC(AutomaticGainControlMode aMode)
	    {
		    // INVALID and any unlisted value are sent as RXAGC_OFF. So INVALID does not survive a
		    // round trip: it comes back as Disabled.
		    switch (aMode)
		    {
		    case AutomaticGainControlMode.Disabled:
			    return RXAGC_OFF;
		    case AutomaticGainControlMode.VerySlow:
			    return RXAGC_VSLOW;
		    case AutomaticGainControlMode.Slow:
			    return RXAGC_SLOW;
		    case AutomaticGainControlMode.Medium:
			    return RXAGC_MEDIUM;
		    case AutomaticGainControlMode.Fast:
			    return RXAGC_FAST;
		    case AutomaticGainControlMode.VeryFast:
			    return RXAGC_VFAST;
		    case AutomaticGainControlMode.INVALID:
		    default:
			    return RXAGC_OFF;
		    }
	    }

	    public static AutomaticGainControlMode XRS_AGC_2_EAGCMode(int aXRS_AGC_Mode)
	    {
		    // Only codes 0 to 5 are known. Anything else gives INVALID rather than a guess.
		    switch (aXRS_AGC_Mode)
		    {
		    case RXAGC_OFF:
			    return AutomaticGainControlMode.Disabled;
		    case RXAGC_VSLOW:
			    return AutomaticGainControlMode.VerySlow;
		    case RXAGC_SLOW:
			    return AutomaticGainControlMode.Slow;
		    case RXAGC_MEDIUM:
			    return AutomaticGainControlMode.Medium;
		    case RXAGC_FAST:
			    return AutomaticGainControlMode.Fast;
		    case RXAGC_VFAST:
			    return AutomaticGainControlMode.VeryFast;
		    default:
			    return AutomaticGainControlMode.INVALID;
		    }
	    }

	    /// <summary>
	    /// This expects exactly one RXAGCCAPS bit. A mask with several bits set, for example 0x0A
	    /// (SLOW|FAST), matches no case and returns RXAGC_OFF. So does zero.
	    /// </summary>
	    public static int XRS_RXAGCCAPS_2_XRS_RXAGC(int aCaps)
	    {
		    switch (aCaps)
		    {
		    // Each capability bit is 1 shifted left by its mode code. For example, RXAGC_FAST = 3
		    // gives 0x08. The cases rely on that pairing.
		    case RXAGCCAPS_OFF:
			    return RXAGC_OFF;
		    case RXAGCCAPS_SLOW:
			    return RXAGC_SLOW;
		    case RXAGCCAPS_MEDIUM:
			    return RXAGC_MEDIUM;
		    case RXAGCCAPS_FAST:
			    return RXAGC_FAST;
		    case RXAGCCAPS_VSLOW:
			    return RXAGC_VSLOW;
		    case RXAGCCAPS_VFAST:
			    return RXAGC_VFAST;
		    default:
			    return RXAGC_OFF;
		    }
	    }

        //This method gets info from a command feedback notification
	    public static string CommandInfoToString(int aCommandMsg, uint aParam, byte[] aData)
	    {
            double freq, tunefreq;

		    switch (aCommandMsg)
		    {
		    case PMR_FREQUENCY:
			    freq = aParam;
			    if ((aParam & PLUGIN_CB_FAIL) != 0)
				    freq = 10d * (aParam & ~PLUGIN_CB_FAIL);
			    return "PMR_FREQUENCY: " + freq + " Hz";
		    case PMR_FREQ:
			    tunefreq = aParam;
			    if ((aParam & PLUGIN_CB_FAIL) != 0)
				    tunefreq = 10d * (aParam & ~PLUGIN_CB_FAIL);
			    return "PMR_FREQ:" + tunefreq + " Hz";
		    case PMR_MODE:
			    // The cast keeps only the low 16 bits of aParam. A mode code that is not listed in
			    // the reverse switch prints as UNKNOWN.
			    return "PMR_MODE: " + XRSRadioMode_2_Demodulator((short) aParam);
		    case PMR_BANDWIDTH:
			    return "PMR_BANDWIDTH: " + aParam + " Hz";
		    case PMR_AGC:
			    // An AGC code outside 0 to 5 prints as INVALID, not as an error.
			    return "PMR_AGC: " + XRS_AGC_2_EAGCMode((int) aParam);
		    case PMR_SQUELCH:
			    // This reads four bytes from the start of aData. A null or shorter array makes
			    // BitConverter throw instead of returning text, so callers must always pass at
			    // least four bytes here.
			    return "PMR_SQUELCH: " + BitConverter.ToInt32(aData, 0) + " dB";
		    default:
			    break;
		    }

		    // Unhandled command messages give an empty string, so callers can treat empty as
		    // nothing to show.
		    return String.Empty;
	    }

        //This method gets info from a status change notification
	    public static string NotifyInfoToString(int aCallbackMsg, uint aParam, byte[] aData)
	    {
            double freq;
		    switch (aCallbackMsg)
		    {
		    case PNR_FREQUENCY:
			    freq = aParam;
			    if ((aParam & PLUGIN_CB_FAIL) != 0)
				    freq = 10d * (aParam & ~PLUGIN_CB_FAIL);
			    return "PNR_FREQUENCY: " + freq + " Hz";
		    case PNR_MODE:
			    // This uses the same low-16-bit cast as PMR_MODE. Unlisted codes print as UNKNOWN.
			    return "PNR_MODE: " + XRSRadioMode_2_Demodulator((short) aParam);
		    case PNR_BANDWIDTH:
			    return "PNR_BANDWIDTH: " + aParam + " Hz";
		    case PNR_AGC:
			    return "PNR_AGC: " + XRS_AGC_2_EAGCMode((int) aParam);
		    case PNR_SQUELCH:
			    // The level in aData is printed only when the signal-level squelch bit is set.
			    // Other squelch kinds fall through to the empty string, and aData is not read for
			    // them.
			    if ((aParam & RXSQUELCH_SLEVEL) != 0)
				    return "PNR_SQUELCH: " + BitConverter.ToInt32(aData, 0) + " dB";
			    break;
		    case PNR_SQUELCHED:
			    return "PNR_SQUELCHED: " + ((aParam != 0) ? "ON" : "OFF");
		    default:
			    break;
		    }

		    // Unhandled notifications, and squelch notifications without the level bit, give an
		    // empty string.
		    return String.Empty;
	    }

	    #endregion

    #region Structures

    /// <summary>
    /// automatic gain control device extended capabilities
    /// </summary>
	public class AGCEXCAPS
	{
        public Int32 iMinAgcAttack;
        public Int32 iMaxAgcAttack;
        public Int32 iMinAgcHold;
        public Int32 iMaxAgcHold;
        public Int32 iMinAgcDecay;
        public Int32 iMaxAgcDecay;
	}

    /// <summary>
    /// automatic gain control device extended parameters
    /// </summary>
	public class AGCEXPARAMS
	{
        public UInt32 dwAgcAttack;
        public UInt32 dwAgcHold;
        public UInt32 dwAgcDecay;
	}

    /// <summary>
    /// single demodulation technique info
    /// </summary>
	public class DEMODDEF
	{
        public Int32 iMode;	    //demod mode
        /// <summary>
        /// This is a scaled integer with three implied decimals, for example 2500 means 2.5.
        /// </summary>
        public Int32 iMaxScanRate;// in precision 3 decimal digits
        public UInt32 dwMinIfBw;	//min supported IF bw in Hz
        public UInt32 dwMaxIfBw;	//max supported IF bw in Hz
        public Int32 iIfBwStep;	//IF bw setting steps
        public UInt32 dwMaxIfShift;//max supported IF shift in Hz
        public UInt32 dwMaxExData;//max supported mode extended parameter count/version
	}

    /// <summary>
    /// DSP hardware device capabilities
    /// </summary>
	public class DSPCAPS
	{
        public string szDspManufacturer; //dsp module manufacturer
        public string szDspProduct;   //dsp module product type
        public UInt32 dwDspFeatures;//supported dsp transfer types and features
        public Int32 iNumDspInputs;	//supported DSP inputs count
        public Int32 iCodeWordSize; //bit size of words in code memory
        public Int32 iDataWordSize; //bit size of words in data memory
        public Int32 iExtWordSize;	//bit size of words in extended memory, if available
        public UInt32 dwCodeSize; //number of words in code (program) memory
        public UInt32 dwDataSize; //number of words in data memory
        public UInt32 dwExtSize;	//number of words in extended memory, if available
	}

    /// <summary>
    /// frequency range description
    /// </summary>
	public class FREQRANGE
	{
        /// <summary>
        /// Both bounds are in kHz, while tuning messages carry hertz, so multiply by 1000 before
        /// comparing.
        /// </summary>
        public UInt32 dwMinFreqkHz;	//minimum frequency in range in kHz
        public UInt32 dwMaxFreqkHz;	//maximum frequency in range in kHz
        public Int32  iRfInputs;	    //rf inputs supported in range
	}

    /// <summary>
    /// graphic equalizer device capabilities
    /// </summary>
	public class GRAPHEQCAPS
	{
        public Int32 iLevelRange;//graphic equalizer level relative to nominal in dB
        public Int32 iLevelStep;	//graphic equalizer setting step in dB
        public Int32 iNumFreqs;		//number of user-settable frequencies in equalizer
        public Int32 iFreq;		//equalizer frequency setting for device 0
	}

    /// <summary>
    /// preset tx operations schedule entry
    /// </summary>
	public class TXSCHEDULE
	{
        /// <summary>
        /// Days are bit positions within one 32-bit word.
        /// </summary>
        public UInt32 dwDays;	//days to enable  (day-of-month bits 0-30, day-of-week bits 32-6)
        public UInt32 dwStartTime;//starting time for transmit  (in precision-3 Julian date )
        public UInt32 dwStopTime;	//ending time for transmit (in precision-3 Julian date )
	}

    /// <summary>
    /// a preset (stored) receiver or transmitter state (applies to RMM-V2)
    /// </summary>
	public class MEMORYENTRY
	{
        /// <summary>
        /// cbSize lets readers tell which layout of the entry was sent.
        /// </summary>
        public UInt32 cbSize;			//size of memory entry, minus C1-1/2 specific fields
        private string szName;		//memory entry name
        public UInt32 dwFrequency;	//carrier frequency in Hz
        public UInt32 dwStepSize;	//nominal tuning step size in Hz
        public UInt32 dwMode;			//demodulation/modulation mode
        public UInt32 dwModeExData;    //extra mode data, if applicable
        private Int64 dwSquelch;		//squelch setting
        public UInt32 dwRfInput;		//rf input block
        public UInt32 dwAtten;			//attenuator setting in dB
        public UInt32 dwPreamp;		//rf preamp setting
        public UInt32 dwBandwidth;	//IF bandwidth setting in Hz
        public UInt32 dwAgc;			//automatic gain control mode
        private Int64 dwIfGain;		//IF gain setting
        private Int64 dwIfShift;		//IF shift setting
        public UInt32 dwAfc;			//automatic frequency correction mode
        public UInt32 dwNumHits;		//number hits observed on this memory
        public UInt32 dwLastSLevel;	//last signal level observed on this memory
        public UInt32 dwMaxSLevel;	//maximum signal level observed on this memory
        public UInt32 dwNumSchedules;	// number of preset transmit schedules this entry
        /// <summary>
        /// This is a byte offset counted from the start of this entry. It is meaningful only when
        /// dwNumSchedules is non-zero.
        /// </summary>
        public UInt32 dwScheduleOffset; // offset of schedules from start of this entry, if present
        public UInt32 dwGroups;		//use to specify bit-mapped  memory groups to which this belongs
        private double tStored;		//timestamp when first entered into memory (julian day )
        private double tModified;		//timestamp when last overwritten by user (Julian day )
        private double tRecalled;		// timestamp of most recent appearance on the rx or tx in julian day )
        public UInt32 fLockout;			//non-zero if memory has scanning lockout selected
        private string szCallsign;	//memory callsign (user-entered, if available)
        private string szComments;	//user-entered comments (if available)
	}

    /// <summary>
    /// single modulation technique info
    /// </summary>
	public class MODDEF
	{
        public Int32 iMode;		    //demod mode
        public UInt32 dwMaxParam1;	//max supported 1st modulating param#1 value
        public UInt32 dwMaxParam2;	//max supported 2nd modulating param#1 value
        public UInt32 dwMaxParam3;	//max supported 3rd modulating param#1 value
        public UInt32 dwMaxParam4;	//max supported 4th modulating param#1 value
	}

    /// <summary>
    /// single modulation technique parameters
    /// </summary>
	public class MODPARAMS
	{
        public UInt32 dwPrimaryModeParam1;//primary modulating parameter#1                                 
        public UInt32 dwPrimaryModeParam2;//primary modulating parameter#1                                 
        public UInt32 dwPrimaryModeParam3;//primary modulating parameter#1                                 
        public UInt32 dwPrimaryModeParam4;//primary modulating parameter#1                                 
        public UInt32 dwSecondaryCarrier; //frequency of secondary channel carrier, if present (center=0) 
        public UInt32 dwSecondaryModeParam1;//secondary carrier modulating parameter #1                     
        public UInt32 dwSecondaryModeParam2;//secondary carrier modulating parameter#2                      
        public UInt32 dwSecondaryModeParam3;//secondary carrier modulating parameter#3                      
        public UInt32 dwSecondaryModeParam4;//secondary carrier modulating parameter#4    
	}

    /// <summary>
    /// parametric equalizer device capabiltiies
    /// </summary>
	public class PARAEQCAPS
	{
        public Int32 iMaxParaPoles;//maximum number of supported parametric equalizer selections
        public Int32 iMinParaFreq; //minimum supported equalizer passband frequency  in Hz
        public Int32 iMaxParaFreq; //maximum supported passband frequency in Hz
        public Int32 iMinParaQ;		//minimum supported filter Q
        public Int32 iMaxParaQ;		//maximum supported filter Q
        public Int32 iParaLevelRange;//parametric gain range in dB
        public Int32 iParaLevelStep;// parametric gain setting step in dB
	}

    /// <summary>
    /// parametric equalizer device parameters
    /// </summary>
	public class PARAEQPARAMS
	{
        public UInt32 dwFreq;	//parametric filter passband center frequency
        public UInt32 dwQ;		//parametric filter quality factor
        public UInt32 dwLevel;	//parametric filter gain
	}

    /// <summary>
    /// squelch settings
    /// </summary>
	public class SQUELCHSETTINGS
	{
        public UInt32 dwSLevel;	   //signal level squelch setting
        public UInt32 dwNLevel;	   //noise squelch setting in dB SINAD
        public UInt32 dwCtcssFreq;   //ctcss tone frequency in Hz
        public UInt32 dwBurstType;   //selcall burst type:  dtmf, 2-tone, or 5-tone
        public UInt32 dwBurstData;   //digits for selcall decoding
	}

    /// <summary>
    /// audio tone control capabilities
    /// </summary>
	public class TONECAPS
	{
        public Int32 iBassRange; //bass adjustment range in dB
        public Int32 iBassStep;  //bass adjustment step in dB
        public Int32 iMidRange;	//midrange adjustment range in dB
        public Int32 iMidStep;	  //midrange adjustment step in dB
        public Int32 iTrebleRange;//treble adjustment range in dB
        public Int32 iTrebleStep;	//treble adjustment step in dB
	}

    /// <summary>
    /// settings for transmit audio processing
    /// </summary>
	public class TXAUDIOPROC
	{
        public UInt32 dwCompression;	//audio compression ratio
        public UInt32 dwClipping;		//audio clipping level
        public UInt32 dwAgc;			//transmit automatic gain control mode
	}

    /// <summary>
    /// device capabilities structure
    /// </summary>
	public class RADIODEVCAPS
	{
        public Int32 cbTotalSize;//total bytes transferred from the plugin
        /// <summary>
        /// Comparing this against known sizes selects the layout version of the structure.
        /// </summary>
        public Int32 cbFixedSize;//sizeof RADIODEVCAPS to determine which version is in use
        public Int32 cbFreqRangeSize;//sizeof FREQRANGE if needed
        public string szManufacturer;//manufacturer ID string
        public string szProduct;//product ID string
        public string szSerialNum;//serial numner string, if available
        public string szUserDefName;//user programmable string, if available
        public UInt32 dwAppVersion;//remote control application protocol version
        public Int32 iDeviceNum;//device identifier
        public UInt32 dwFreqRes;//receiver's tuning resolution or minimum transmit frequency increment
        /// <summary>
        /// This holds RADIOCAL_ bits. Receive bits are in the low word and transmit bits from
        /// 0x10000.
        /// </summary>
        public UInt32 dwCalibrated;//RADIOCAL_xxxx flags indicating which controls are calibrated
        public TONECAPS lpToneCaps;//describes the capabilities of the tone controls
        public Int32 iMinBpFreq;//describes the minimum passable audio bandpass filter frequency
        public Int32 iMaxBpFreq;//describes the maximum passable audio bandpass filter frequency
        public PARAEQCAPS lpParaEqCaps;//describes the capabilities of the parametric equalizer
        public GRAPHEQCAPS lpGraphEqCaps;//describes the capabilities of the graphic equalizer
        public UInt32 dwRxFeatures;//RADIORXCAPS_xxxx flags indicating supported receiver control features
        public byte[] lpRxExtraInfo;//de pointer to future receiver capabilities data
        public Int32 iSquelchFeatures;//RXSQUELCH_xxxx set of supported squelch features/modes
        public Int32 iMinSquelchLevel;//receiver signal level squelch minimum setting in dB
        public Int32 iMaxSquelchLevel;//receiver signal level squelch maximum setting in dBm
        public Int32 iMinSquelchNoise;//receiver noise squelch minimum setting in dB SINAD if valid
        public Int32 iMaxSquelchNoise;//reveiver noise squelch maximum setting in dB SINAD if valid
        /// <summary>
        /// This count should match the length of lpRxFreqRanges.
        /// </summary>
        public Int32 iNumRxFreqRanges;//number frequency ranges that the receiver is capable of
        public FREQRANGE[] lpRxFreqRanges;//amorphic array of rx frequency ranges
        /// <summary>
        /// This count should match the length of lpRxModeDefs, each element being cbDemodDefSize
        /// bytes on the wire.
        /// </summary>
        public Int32 iNumRxModes;//number of demodulation modes supported by the receiver
        public Int32 cbDemodDefSize;//sizeof(DEMODDEF)
        public DEMODDEF[] lpRxModeDefs;//amorphic array of supported rx demodulation modes and parameters
        public Int32 iNumRfInputs;//Number of RF rx input blocks supported
        public Int32 iMaxAtten;// Maximum attenuation level in dB
        public Int32 iAttenStep;// Setting step for rf attenuation in dB
        public Int32 iMaxPreamp;// Maximum preamp index supported
        public Int32 iPreampStep;//Preamp index step
        public Int32 iAgcSpeeds;//count of agc control speeds supported
        public AGCEXCAPS lpAgcExCaps;//extended agc capabilities
        public Int32 iMinIfGain;//minimum ifgain setting in dB
        public Int32 iMaxIfGain;//maximum ifgain setting in dB
        public Int32 iMaxVolume;//maximum volume setting
        public Int32 iVolumeStep;//volume setting step
        public Int32 iBalanceRange;//fullscale audio balance control range
        public Int32 iBalanceStep;//audio channel balance setting step
        public Int32 iRxAudioSources;// audio output content types supported
        public Int32 iMaxNbThreshold;//maximum noise blanker threshold setting
        public Int32 iMaxNotchFreq;// max auto notch filter frequency
        public Int32 iMaxNoiseReduction;//max noise reduction setting
        public DSPCAPS lpRxDspCaps;//digital signal processor interface capabilities, if available
        public UInt32 dwTxFeatures;//supported transmit controls features
        public byte[] lpTxExtraInfo;//pointer to future transmitter capabilities data
        public Int32 iNumTxFreqRanges;//number frequency ranges that the transmitter is capable of
        public FREQRANGE[] lpTxFreqRanges;//amorphic array of tx frequency ranges
        /// <summary>
        /// This count should match the length of lpTxModeDefs, each element being cbModDefSize
        /// bytes.
        /// </summary>
        public Int32 iNumTxModes;//number of demodulation modes supported by the transmitter
        public Int32 cbModDefSize;//sizeof (MODDEF)
        public MODDEF[] lpTxModeDefs;//amorphic array of supported transmit modulation modes and parameters
        public Int32 iTxModSources;//modulation sources supported
        public Int32 iMaxTxPower;//maximum tx power in dBm
        public Int32 iMaxAntiVox;//maximum antivox setting if tx is supported
        public Int32 iAudioProcFlags;//device audio processing flags
        public Int32 cbAudioProcSize;//size of acutall audio processing control data
        public TXAUDIOPROC lpAudioProcCaps;//valid if device support audio processing functions
        /// <summary>
        /// This holds TXSELCALLCAPS_ bits, each being 1 &lt;&lt; a TXSELCALL_ code.
        /// </summary>
        public Int32 iTxSelCallTypes;//TXSELCALL_xxxx defines supported selective call modes
        public Int32 iMaxToneLevel;//maximum selective call tone level settingif available
        public Int32 iMaxToneDuration;//maximum selective call burst duration setting if available
        public Int32 iTxInitiators;//TXINITIATE_xxxx mask of supported transmit activation modes
        public Int32 iTxMaxReleaseDelay;//maximum tx release timeout if configurable
        public DSPCAPS lpTxDspCaps;//digital signal processor interface capabilities, if available
        public UInt32 dwMemFeatures;//RADIOMEM_xxxx indicates supported memory management features
        public UInt32 dwMaxMemories;//maximum stored memories supported (if memory management avaliable
        public Int32 iNumBanks;//number of banks or zero for none

	}

    #endregion

    #region Control Enums
    
    /// <summary>
    /// disable notification flags description (bitmask)
    /// </summary>
	[Flags]
	public enum EDisableFlags : uint
	{
		/// <summary>
		/// PD_ALL also sets PD_POWER, even though that flag says not to disable power at startup.
		/// </summary>
		PD_NONE                 =0x00000000,
		PD_ALL                  =0xffffffff,//all of the following
		PD_POWER                =0x00000001,//disable power: notifications (do not disable to prevent power-off at start up)
		PD_CLOSE                =0x00000002,//ignore plugin_msg_close
		PD_ACCESSORIES          =0x00000004,//plugin will toggle the receiver UI
		PD_SCHEDULER            =0x00000008,//ignore plugin_msg_playschedule
		PD_PLUGINS              =0x00000010,//send no plugin notifications
		/// <summary>
		/// This covers bits 8 to 23. The named receive flags use only bits 8 to 21.
		/// </summary>
		PD_RXALL                =0x00FFFF00,//receiver plugin notifications disabled
		PD_RXFREQ               =0x00000100,//disable receiver frequency notifications
		PD_RXMODE               =0x00000200,//disable receiver mode notifications
		PD_RXSLEVEL             =0x00000400,//disable signal strength notifications
		PD_RXSQUELCH            =0x00000800,//disable squelch changed notifications
		PD_RXRFINPUT            =0x00001000,//disable rfinput changed notifications
		PD_RXRFGAIN             =0x00002000,//disable rfgain changed notifications
		PD_RXIFGAIN             =0x00004000,//disable ifgain changed notifications
		PD_RXIFSHIFT            =0x00008000,//disable ifshift changed notifications
		PD_RXAFC                =0x00010000,//disable afc changed notifications
		PD_RXAUDIO              =0x00020000,//disable audio changed notifications
		PD_RXEXTOSC             =0x00040000,//disable receiver external tcxo notifications
		PD_RXMEMORY             =0x00080000,//memory recall, store, and bank/folder notifications
		PD_RXSCANNER            =0x00100000,//disable block scanner notifications
		PD_RXDSP                =0x00200000,//disable receiver dsp notifications
		/// <summary>
		/// This covers bits 24 to 31, exactly the eight transmit flags below.
		/// </summary>
		PD_TXALL                =0xFF000000,//transmitter notifications disabled
		PD_TXFREQ               =0x01000000,//disable transmit frequency notifications
		PD_TXMODE               =0x02000000,//disable transmit mode notifications
		PD_TX                   =0x04000000,//disable transmit activation notifications
		PD_TXINPUT              =0x08000000,//disable transmit modsource notifications
		PD_TXPOWER              =0x10000000,//disable transmitter rfpower notifications
		PD_TXSETTINGS           =0x20000000,//disable transmit keying,selcall, antivox, and extosc notifications
		PD_TXEXTOSC             =0x40000000,//disable transmit external tcxo notifications
		PD_TXDSP                =0x80000000,//disable transmitter dsp notifications
	}
    
    /// <summary>
    /// notification flags description (bitmask)
    /// </summary>
	[Flags]
	public enum ENotificationFlags : uint
	{
		/// <summary>
		/// PNF_ALL also sets PNF_DISABLED and every bit reserved inside the group masks.
		/// </summary>
		PNF_ALL     =0xffffffff,
		PNF_NONE    =0x00000000,
		PNF_DISABLED=0x00000001,//send RADIO_NOTIFY_DISABLED when non-responsive
		PNF_POWER   =0x00000002,//send notifications for power on/off
		PNF_MEMORY  =0x00000004,//send notifications for memory recall/store, bank, and folder selection
		PNF_PLUGIN  =0x00000008,//send notifications if any other plugins start up or close
		/// <summary>
		/// This covers bits 8 to 19. The named receive flags use bits 8 to 16.
		/// </summary>
		PNF_ALLRX   =0x000FFF00,//all of the following
		PNF_RXFREQ  =0x00000100,//send notifications for receiver frequency
		PNF_RXMODE  =0x00000200,//send notifications for mode change
		PNF_RXEXTOSC=0x00000400,//send notifications for external tcxo
		PNF_SLEVEL  =0x00000800,//send signal level notifications if available
		PNF_RF      =0x00001000,//send notifications if squelch, rfinput, preamp, or attenuator change
		PNF_IF      =0x00002000,//send notifications if ifgain, ifshift, bandwidth, or afc change
		PNF_RXAUDIO =0x00004000,//send notifications if volume, loudness, balance, or tone change
		PNF_SCANNER =0x00008000,//send notifications if a block scan operation has completed
		PNF_RXDSP   =0x00010000,//send notifications for dsp operational requests
		/// <summary>
		/// This covers bits 20 to 31. The named transmit flags use bits 20 to 26.
		/// </summary>
		PNF_ALLTX   =0xFFF00000,//all of the following
		PNF_TXFREQ  =0x00100000,//send notifications for transmit frequency
		PNF_TXMODE  =0x00200000,//send notifications for tx mode change
		PNF_TXEXTOSC=0x00400000,//send notifications for external tcxo
		PNF_TXAUDIO =0x00800000,//send notifications for audio filtering
		PNF_TXSETTINGS=0x01000000,//send notifications if ptt, rfpower, selective call, or antivox change
        PNF_MEASUREMENT = 0x02000000,//send notifications for tx measurement
		PNF_TXDSP   =0x04000000 //send notifications for dsp operational requests
	}
    #endregion
	}
}
