/*
 * Opens a PXGF recording and draws its spectrum as a scrolling grey waterfall, plays the recording
 * to a TCP stream server, and shows that connection's state. The FFT calculator hands over lines
 * of values, each line becomes one row of pixels in the scrolling buffer, and the buffer's
 * BufferChanged handler copies the rows into the bitmap the image shows. For playing, a file
 * reader feeds a real-time chunk reader, and each chunk it hands on is written and flushed through
 * the PXGF writer under a lock. Open stops any playing and any FFT run before it resets the buffer
 * and the bitmap, and Closing stops every activity before it disposes the writer and the player.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using libpxgfnet;
using rendalin.taltatro.commongui;
using rendalin.taltatro.pxgfutils;
using rendalin.taltatro.wspeedplayer;

namespace rendalin.taltatro.taltatroediting
{
    /// <summary>
    /// Main window: opens a recording and draws its spectrum as a waterfall, plays it in real time
    /// to the stream server, and opens the converter, the help and the about window.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Waterfall size: one pixel per FFT bin, one row per FFT line.
        /// </summary>
        private const int FFT_SIZE = 2048;
        /// <summary>
        /// The number of FFT lines the waterfall shows at once.
        /// </summary>
        private const int WATERFALL_HEIGHT = 512;

        /// <summary>
        /// The default is a one-element array holding Disconnected, so the property has a value
        /// before the timer's first tick.
        /// </summary>
        public static readonly DependencyProperty StreamStatusProperty = DependencyProperty.Register(
                                                                            "StreamStatus",
                                                                            typeof(WSpeedGUIStreamStatus[]),
                                                                            typeof(MainWindow),
                                                                            new PropertyMetadata(new WSpeedGUIStreamStatus[] { WSpeedGUIStreamStatus.Disconnected }));

        private PxgfFileAsyncFFTCalculator m_tFFTCalculator;
        private ScrollingARGBBitmapBuffer m_tBitmapBuffer;
        private WriteableBitmap m_tBitmap;
        private string m_strRecordingPath;

        private PxgfInputParams m_tStreamParams;
        private TcpClientSocketIODevice m_tStreamDevice;
        private PxgfWriter m_tPxgfWriter;
        /// <summary>
        /// Held while a chunk is written and flushed, so that two chunks never interleave on the
        /// writer.
        /// </summary>
        private object m_tWriterLocker;
        private RealTimeChunkReader m_tChunkReader;
        /// <summary>
        /// Set only while a recording is playing; _UpdatePlayerControls uses a non-null reader to
        /// tell that playing has just ended.
        /// </summary>
        private PxgfFileReader m_tPlayFileReader;
        private CWSpeedPlayerWrapper m_tPlayer;

        private DispatcherTimer m_tStreamStatusTimer;

        public WSpeedGUIStreamStatus[] StreamStatus
        {
            get { return (WSpeedGUIStreamStatus[])GetValue(StreamStatusProperty); }
            set { SetValue(StreamStatusProperty, value); }
        }

        public MainWindow()
        {
            InitializeComponent();

            m_tBitmapBuffer = new ScrollingARGBBitmapBuffer();
            m_tBitmapBuffer.BufferChanged += m_tBitmapBuffer_BufferChanged;

            m_tFFTCalculator = new PxgfFileAsyncFFTCalculator();
            m_tFFTCalculator.FFTCalculated = _OnFFTCalculated;
            // Calculator callbacks reach controls only through Dispatcher.BeginInvoke, so controls
            // are touched only on the UI thread.
            m_tFFTCalculator.ProgressDone = (aSender, aPercentDone) => Dispatcher.BeginInvoke(new Action(() => m_tSpectrumProgressBar.Value = aPercentDone));
            // A run ended by Open posts this after the next run started: its controls stay as they are.
            m_tFFTCalculator.Finished = (aSender, aHasFile) => Dispatcher.BeginInvoke(new Action(() => { if (!m_tFFTCalculator.IsRunning) _ResetSpectrumControls(); }));

            m_tStreamDevice = new TcpClientSocketIODevice();
            // The server address starts as the device's own host and port; Play copies these back
            // to the device before it connects.
            m_tStreamParams = new PxgfInputParams() { Host = m_tStreamDevice.Host, Port = m_tStreamDevice.Port };
            m_tPxgfWriter = new PxgfWriter(m_tStreamDevice);
            m_tWriterLocker = new object();

            m_tChunkReader = new RealTimeChunkReader();
            m_tChunkReader.ChunkRead += _OnChunkRead;
            m_tChunkReader.PropertyChanged += (aSender, aArgs) => Dispatcher.BeginInvoke(new Action(_UpdatePlayerControls));

            m_tPlayer = new CWSpeedPlayerWrapper();
            // The player starts with whatever the two text boxes hold when the window is built.
            _ApplyPlayerSettings();

            // The stream state is polled while the window is open.
            m_tStreamStatusTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
            m_tStreamStatusTimer.Tick += (aSender, aArgs) => _UpdateStreamStatus();
            m_tStreamStatusTimer.Start();
        }

        #region Spectrum

        private void m_tOpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog lDialog = new OpenFileDialog()
            {
                Filter = "PXGF recordings (*.pxgf)|*.pxgf|All files (*.*)|*.*",
                InitialDirectory = Program.RECORDINGS_FOLDERPATH
            };
            if (lDialog.ShowDialog(this) != true)
                return;

            // Playing stops first, because the play reader is tied to the old recording path.
            _StopPlaying();
            m_tFFTCalculator.Stop();

            m_strRecordingPath = lDialog.FileName;
            Title = "Recordings - " + m_strRecordingPath;

            // The buffer and the bitmap get the same size and DPI, because BufferChanged copies a
            // rectangle of the buffer's width into the bitmap.
            m_tBitmapBuffer.Reset(FFT_SIZE, WATERFALL_HEIGHT, 96.0, 96.0);
            m_tBitmap = new WriteableBitmap(FFT_SIZE, WATERFALL_HEIGHT, 96.0, 96.0, PixelFormats.Bgra32, null);
            m_tWaterfallImage.Source = m_tBitmap;

            try
            {
                m_tFFTCalculator.Run(m_strRecordingPath, FFT_SIZE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Open recording", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Pause and Stop follow IsRunning after the attempt, whether or not Run threw.
            m_tSpectrumPauseBtn.IsEnabled = m_tSpectrumStopBtn.IsEnabled = m_tFFTCalculator.IsRunning;
            m_tSpectrumResumeBtn.IsEnabled = false;
            // Play becomes available now that a recording path is set.
            _UpdatePlayerControls();
        }

        /// <summary>
        /// Each FFT line (values 0 to 1) becomes one row of grey pixels.
        /// </summary>
        private void _OnFFTCalculated(object aSender, PxgfMetaData aMetaData, double[] aLine)
        {
            // For example, 0.5 gives 255 * 0.5 = 127.5, which truncates to 127 and becomes
            // 0xFF7F7F7F: opaque, with equal blue, green and red. Values below 0 or above 1 are
            // clamped first, so they give black or white.
            uint[] lPixels = aLine.Select(aValue =>
            {
                uint lGrey = (uint)(255.0 * Math.Min(1.0, Math.Max(0.0, aValue)));
                return 0xFF000000u | (lGrey << 16) | (lGrey << 8) | lGrey;
            }).ToArray();
            // The pixels are built before the post, so the UI thread only writes the finished row.
            Dispatcher.BeginInvoke(new Action(() => m_tBitmapBuffer.WritePixels(lPixels)));
        }

        private void m_tBitmapBuffer_BufferChanged(object sender, EventArgs e)
        {
            // Nothing is drawn before the first Open creates the bitmap, or while the buffer has
            // no lines.
            if (m_tBitmap == null || m_tBitmapBuffer.LineCount == 0)
                return;

            // Only the top LineCount rows are copied, so the rows not yet filled keep their
            // earlier content.
            m_tBitmap.WritePixels(new Int32Rect(0, 0, m_tBitmapBuffer.PixelWidth, m_tBitmapBuffer.LineCount),
                                  m_tBitmapBuffer.Buffer, m_tBitmapBuffer.ByteCount, m_tBitmapBuffer.Stride);
        }

        private void m_tSpectrumPauseBtn_Click(object sender, RoutedEventArgs e)
        {
            m_tFFTCalculator.Pause();
            m_tSpectrumPauseBtn.IsEnabled = false;
            m_tSpectrumResumeBtn.IsEnabled = true;
        }

        private void m_tSpectrumResumeBtn_Click(object sender, RoutedEventArgs e)
        {
            m_tFFTCalculator.Unpause();
            m_tSpectrumPauseBtn.IsEnabled = true;
            m_tSpectrumResumeBtn.IsEnabled = false;
        }

        private void m_tSpectrumStopBtn_Click(object sender, RoutedEventArgs e)
        {
            m_tFFTCalculator.Stop();
        }

        /// <summary>
        /// Called from Finished only when no newer run has started.
        /// </summary>
        private void _ResetSpectrumControls()
        {
            m_tSpectrumProgressBar.Value = 0;
            m_tSpectrumPauseBtn.IsEnabled = m_tSpectrumResumeBtn.IsEnabled = m_tSpectrumStopBtn.IsEnabled = false;
        }

        #endregion

        #region Player

        private void m_tPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier playing ends first, so each Play opens a new reader from the start of
            // the file.
            _StopPlaying();
            try
            {
                m_tPlayFileReader = new PxgfFileReader();
                m_tPlayFileReader.OpenFile(m_strRecordingPath);

                m_tStreamDevice.Host = m_tStreamParams.Host;
                m_tStreamDevice.Port = m_tStreamParams.Port;
                m_tStreamDevice.AutoConnect = true;
                // Connected before reading, so the first chunks are not written to an unconnected device.
                m_tStreamDevice.Connect();

                // Loop is read from the check box only here, so changing it during playing has no
                // effect until the next Play.
                m_tChunkReader.Read(new PxgfFileEnumerator(m_tPlayFileReader) { Loop = m_tLoopCheckBox.IsChecked == true });
                m_tPlayer.Unpause();
            }
            catch (Exception ex)
            {
                // On failure the same cleanup as Stop closes the reader and disconnects.
                _StopPlaying();
                MessageBox.Show(this, ex.Message, "Play", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            _UpdatePlayerControls();
        }

        /// <summary>
        /// Each chunk is written to the stream server as the real-time reader hands it on.
        /// </summary>
        private void _OnChunkRead(object aSender, PxgfChunk aChunk)
        {
            lock (m_tWriterLocker)
            {
                // Write returns the writer, and the Flush sends each chunk on at once rather than
                // holding it.
                m_tPxgfWriter.Write(aChunk).Flush();
            }
        }

        private void m_tPlayStopBtn_Click(object sender, RoutedEventArgs e)
        {
            _StopPlaying();
            _UpdatePlayerControls();
        }

        private void m_tPlayPauseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are left to _UpdatePlayerControls, which the reader's PropertyChanged
            // handler posts.
            m_tChunkReader.Pause();
            m_tPlayer.Pause();
        }

        private void m_tPlayResumeBtn_Click(object sender, RoutedEventArgs e)
        {
            m_tChunkReader.Unpause();
            m_tPlayer.Unpause();
        }

        private void _StopPlaying()
        {
            m_tChunkReader.Stop();
            // AutoConnect is cleared before Disconnect, so the status timer shows Disconnected
            // rather than Connecting. This is safe to call when nothing is playing, because the
            // reader is closed only if it exists.
            m_tStreamDevice.AutoConnect = false;
            m_tStreamDevice.Disconnect();
            if (m_tPlayFileReader != null)
            {
                m_tPlayFileReader.CloseFile();
                m_tPlayFileReader = null;
            }
        }

        private void _UpdatePlayerControls()
        {
            ChunkReaderStatus lStatus = m_tChunkReader.Status;
            // Play needs a recording and a reader that has stopped.
            m_tPlayBtn.IsEnabled = (m_strRecordingPath != null) && (lStatus == ChunkReaderStatus.Stop);
            m_tPlayStopBtn.IsEnabled = lStatus != ChunkReaderStatus.Stop;
            m_tPlayPauseBtn.IsEnabled = lStatus == ChunkReaderStatus.Read;
            m_tPlayResumeBtn.IsEnabled = lStatus == ChunkReaderStatus.ReadPause;
            // A recording played to its end stops playing as the Stop button does.
            if (lStatus == ChunkReaderStatus.Stop && m_tPlayFileReader != null)
                _StopPlaying();
        }

        private void m_tPlayerTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                _ApplyPlayerSettings();
        }

        private void m_tPlayerTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _ApplyPlayerSettings();
        }

        /// <summary>
        /// Demodulator bandwidth and frequency offset, in Hz, go to the player; a text that is not
        /// a number is left unapplied.
        /// </summary>
        private void _ApplyPlayerSettings()
        {
            double lValue;
            // The invariant culture means "2500.5" parses the same in every locale, while "2,5"
            // fails and leaves the player's value unchanged.
            if (double.TryParse(m_tDemodBWTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lValue))
                m_tPlayer.SetDemodBW(lValue);
            if (double.TryParse(m_tFreqOffsetTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lValue))
                m_tPlayer.SetFreqOffset(lValue);
        }

        private void _UpdateStreamStatus()
        {
            // Connected takes precedence over Connecting. For example, AutoConnect set without a
            // connection yet gives Connecting.
            WSpeedGUIStreamStatus lStatus = m_tStreamDevice.IsConnected ? WSpeedGUIStreamStatus.Connected
                                          : m_tStreamDevice.AutoConnect ? WSpeedGUIStreamStatus.Connecting
                                          : WSpeedGUIStreamStatus.Disconnected;
            // Each tick assigns a new array, so the property changes on every tick even when the
            // state is the same.
            StreamStatus = new WSpeedGUIStreamStatus[] { lStatus };
        }

        #endregion

        #region Menu, help and closing

        private void m_tConvertMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Both file pickers of the converter start in the recordings folder.
            Wav2PxgfWnd lWnd = new Wav2PxgfWnd()
            {
                Owner = this,
                SelectInputFileInitialDirectoryPath = Program.RECORDINGS_FOLDERPATH,
                SelectOutputFileInitialDirectoryPath = Program.RECORDINGS_FOLDERPATH
            };
            lWnd.ShowDialog();
        }

        private void m_tAboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new AboutWnd() { Owner = this }.ShowDialog();
        }

        private void m_tHelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            HTMLHelp.ShowHelpStartPage(this, HelpTopicsUtils.HELP_FILEPATH);
        }

        private void m_tThis_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HTMLHelp.ShowHelpStartPage(this, HelpTopicsUtils.HELP_FILEPATH);
                // Handled keeps F1 from also reaching the control that has focus.
                e.Handled = true;
            }
        }

        private void m_tExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void m_tThis_Closing(object sender, CancelEventArgs e)
        {
            // The timer stops first so that no tick reads the device while it is being shut down.
            // Both the FFT run and playing stop before the writer and the player are disposed,
            // because chunks are written through the writer.
            m_tStreamStatusTimer.Stop();
            m_tFFTCalculator.Stop();
            _StopPlaying();
            m_tPxgfWriter.Dispose();
            m_tPlayer.Dispose();
        }

        #endregion
    }
}
