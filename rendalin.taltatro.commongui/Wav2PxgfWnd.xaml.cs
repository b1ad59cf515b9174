/*
 * Runs a window that converts a WAV recording into a PXGF file through a converter object. The
 * user picks or drops the input and output paths and enters a carrier frequency and a timestamp.
 * The start handler checks the WAV header's sample rate and length, then launches the converter's
 * task with a progress callback. A two-state status decides which controls are enabled: it
 * switches to Running on start and back to ReadyToStart when the task ends. Progress and fault
 * callbacks may arrive off the UI thread and re-dispatch themselves onto it.
 */
using System;
using Microsoft.Win32;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using rendalin.taltatro.pxgfutils;


namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// Interaction logic for Wav2PxgfWnd.xaml
    /// </summary>
    public partial class Wav2PxgfWnd : Window
    {
        /// <summary>
        /// Folder the open dialog starts in; it is updated whenever the input path text changes.
        /// </summary>
        public static readonly DependencyProperty SelectInputFileInitialDirectoryPathProperty = DependencyProperty.Register(
                                                                                                            "SelectInputFileInitialDirectoryPath",
                                                                                                            typeof(string),
                                                                                                            typeof(Wav2PxgfWnd),
                                                                                                            new PropertyMetadata(null));

        public static readonly DependencyProperty SelectOutputFileInitialDirectoryPathProperty = DependencyProperty.Register(
                                                                                                   "SelectOutputFileInitialDirectoryPath",
                                                                                                   typeof(string),
                                                                                                   typeof(Wav2PxgfWnd),
                                                                                                   new PropertyMetadata(null));

        /// <summary>
        /// The coerce callback keeps this value from going below zero; the change callback does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty CarrierFrequencyProperty = DependencyProperty.Register(
                                                                                "CarrierFrequency",
                                                                                typeof(double),
                                                                                typeof(Wav2PxgfWnd),
                                                                                new PropertyMetadata(
                                                                                       0.0,
                                                                                       new PropertyChangedCallback(_OnCarrierFrequencyChanged),
                                                                                       new CoerceValueCallback(_CoerceCarrierFrequency)));

        /// <summary>
        /// Running disables every input control and enables Stop; ReadyToStart does the reverse.
        /// </summary>
        private enum Wav2PxgfConverterGUIStatus
        {
            ReadyToStart,
            Running
        }

        /// <summary>
        /// A WAV sample rate is accepted from this value up to the converter's PXGF maximum,
        /// inclusive at both ends.
        /// </summary>
        public const int MIN_WAV_SAMPLERATE_HZ = 48000;
        public static readonly int MAX_WAV_SAMPLERATE_HZ = Wav2PxgfConverter.MAX_PXGF_SAMPLERATE_HZ;

        /// <summary>
        /// One converter instance serves every conversion started from this window and is shared by
        /// start, stop and window closing.
        /// </summary>
        public Wav2PxgfConverter m_tWav2PxgfConverter;
        private Wav2PxgfConverterGUIStatus m_tStatus;

        public string SelectInputFileInitialDirectoryPath { get { return (string)GetValue(SelectInputFileInitialDirectoryPathProperty); } set { SetValue(SelectInputFileInitialDirectoryPathProperty, value); } }
        public string SelectOutputFileInitialDirectoryPath { get { return (string)GetValue(SelectOutputFileInitialDirectoryPathProperty); } set { SetValue(SelectOutputFileInitialDirectoryPathProperty, value); } }

        #region CarrierFrequency DP

        private static void _OnCarrierFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only the lower bound is enforced: -5.0 becomes 0.0, while 0.0 and any positive value
        /// pass unchanged. Non-double values are returned as given.
        /// </summary>
        private static object _CoerceCarrierFrequency(DependencyObject d, object baseValue)
        {
            if (baseValue is double)
            {
                double aValue = (double)baseValue;
                if (aValue < 0.0)
                    return 0.0;
            }
            return baseValue;
        }

        #endregion

        #region Timestamp DP

        public DateTime Timestamp
        {
            get { return (DateTime)GetValue(TimestampProperty); }

            set { SetValue(TimestampProperty, value); }
        }

        /// <summary>
        /// The default DateTime.Now is evaluated only once, when the property is registered. The
        /// Loaded handler therefore sets a fresh value when the window loads.
        /// </summary>
        public static readonly DependencyProperty TimestampProperty =
            DependencyProperty.Register(
                    "Timestamp", typeof(DateTime), typeof(Wav2PxgfWnd), new PropertyMetadata(DateTime.Now));

        #endregion

        public double CarrierFrequency
        {
            get { return (double)GetValue(CarrierFrequencyProperty); }
            set { SetValue(CarrierFrequencyProperty, value); }
        }


        public Wav2PxgfWnd()
        {
            m_tWav2PxgfConverter = new Wav2PxgfConverter();

            InitializeComponent();

            Loaded += delegate(object o, RoutedEventArgs e)
            {
                // Fixing MaxHeight and MinHeight to the laid-out height stops vertical resizing
                // and leaves the width free.
                this.MaxHeight = this.MinHeight = this.ActualHeight;
                Timestamp = DateTime.Now;
                // Called directly because the Status setter only refreshes the controls on a
                // change, and the field already starts at ReadyToStart.
                _ResetGUIStatus();
            };
        }

        /// <summary>
        /// Shows fixed texts rather than the exception's message. InvalidDataException and
        /// NotSupportedException are reported as an unsupported sample format; anything else is
        /// reported as a permission or path problem.
        /// </summary>
        private void _OnWav2PxgfConverterFaulted(Exception e)
        {
            // When called from a worker thread, the call is queued on the dispatcher and repeats
            // itself on the UI thread, where the message box can be shown.
            if (CheckAccess())
            {
                if ((e is InvalidDataException) || (e is NotSupportedException))
                {
                    MessageBox.Show(String.Format("Unsupported file format: only 8, 16, 24 and 32 bits per sample are supported."), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(String.Format("Error converting file. Please check user permissions and file paths."), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                Dispatcher.BeginInvoke((Action<AggregateException>)delegate(AggregateException _e) { _OnWav2PxgfConverterFaulted(_e); }, e);
        }

        /// <summary>
        /// The setter ignores assignments of the current value, so the controls are only reset on a
        /// real transition.
        /// </summary>
        Wav2PxgfConverterGUIStatus Status
        {
            get { return m_tStatus; }
            set
            {
                if (m_tStatus != value)
                {
                    m_tStatus = value;
                    _ResetGUIStatus();
                }
            }
        }

        void _ResetGUIStatus()
        {
            switch (Status)
            {
                case Wav2PxgfConverterGUIStatus.ReadyToStart:
                    m_tInputFileTextBox.IsEnabled = true;
                    m_tOutputFileTextBox.IsEnabled = true;
                    m_tSelectInputFileBtn.IsEnabled = true;
                    m_tSelectOutputFileBtn.IsEnabled = true;
                    m_tCarrierFrequencyTextBox.IsEnabled = true;
                    m_tTimestampTextBox.IsEnabled = true;
                    m_tSetNowDateTimeBtn.IsEnabled = true;
                    m_tStartConvertBtn.IsEnabled = true;
                    m_tStopConvertBtn.IsEnabled = false;
                    m_tProgressBar.IsEnabled = false;
                    // Clears the progress left from a previous run, so the next start begins at
                    // zero.
                    m_tProgressBar.Value = 0;
                    m_tProgressBarText.Visibility = Visibility.Hidden;
                    break;

                case Wav2PxgfConverterGUIStatus.Running:
                    m_tInputFileTextBox.IsEnabled = false;
                    m_tOutputFileTextBox.IsEnabled = false;
                    m_tSelectInputFileBtn.IsEnabled = false;
                    m_tSelectOutputFileBtn.IsEnabled = false;
                    m_tCarrierFrequencyTextBox.IsEnabled = false;
                    m_tTimestampTextBox.IsEnabled = false;
                    m_tSetNowDateTimeBtn.IsEnabled = false;
                    m_tStartConvertBtn.IsEnabled = false;
                    m_tStopConvertBtn.IsEnabled = true;
                    m_tProgressBar.IsEnabled = true;
                    m_tProgressBarText.Visibility = Visibility.Visible;
                    break;
            }
        }

        void _OnConvertProgress(double aProgress)
        {
            if (this.CheckAccess())
            {
                // Progress arrives as a fraction from 0 to 1 and is scaled to percent.
                double percent = (aProgress * 100);
                // Updates the bar only when the change exceeds one percentage point, to limit
                // redraws. With the bar at 49.5, a report of 0.5 (50%) is skipped, while 0.51
                // (51%) is applied.
                if (Math.Abs(percent - m_tProgressBar.Value) > 1.0)
                    m_tProgressBar.Value = percent;
            }
            else
                Dispatcher.BeginInvoke((Action<double>)delegate(double _e) { _OnConvertProgress(_e); }, aProgress);
        }

        private void m_tSelectInputFileBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog anOpenFileDialog = new OpenFileDialog();
            anOpenFileDialog.CheckFileExists = true;
            anOpenFileDialog.Multiselect = false;
            anOpenFileDialog.Filter = "wav files (*.wav)|*.wav";
            try
            {
                // Directory.Exists returns false for a null or missing folder; the dialog then
                // keeps its own default location.
                if (Directory.Exists(SelectInputFileInitialDirectoryPath))
                    anOpenFileDialog.InitialDirectory = SelectInputFileInitialDirectoryPath;
            }
            catch
            {
            }

            bool? aResult = anOpenFileDialog.ShowDialog();
            // ShowDialog returns null or false when the dialog is cancelled; only a confirmed
            // choice replaces the text.
            if (aResult.HasValue && aResult.Value)
            {
                m_tInputFileTextBox.Text = anOpenFileDialog.FileName;
            }
        }

        private void m_tSelectOutputFileBtn_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog anSaveFileDialog = new SaveFileDialog();
            anSaveFileDialog.Filter = "pxgf files (*.pxgf)|*.pxgf";
            try
            {
                if (Directory.Exists(SelectOutputFileInitialDirectoryPath))
                    anSaveFileDialog.InitialDirectory = SelectOutputFileInitialDirectoryPath;
            }
            catch
            {
            }

            bool? aResult = anSaveFileDialog.ShowDialog();
            if (aResult.HasValue && aResult.Value)
            {
                m_tOutputFileTextBox.Text = anSaveFileDialog.FileName;
            }
        }

        private void m_tSetNowDateTimeBtn_Click(object sender, RoutedEventArgs e)
        {
            Timestamp = DateTime.Now;
        }

        private void m_tStartConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks before overwriting an existing output file. Answering No abandons the start
                // without changing the status.
                FileInfo aPxgfFileInfo = new FileInfo(m_tOutputFileTextBox.Text);
                if (aPxgfFileInfo.Exists)
                {
                    if (MessageBox.Show(String.Format("'{0}' already exists.{1}Do you want to replace it?",
                                                      aPxgfFileInfo.ToString(),
                                                      Environment.NewLine),
                                        "Convert a recording", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                WavFileReader aWavFileReader = new WavFileReader();
                // The WAV file is opened here only to read its header values and is closed before
                // conversion begins; the converter receives only the path.
                aWavFileReader.OpenFile(m_tInputFileTextBox.Text);
                UInt32 aSampleRatesps = aWavFileReader.SampleRate;
                // Length in seconds is data bytes divided by the sample-set size and then by the
                // sample rate. For example, 576000 bytes in 4-byte sets at 48000 Hz give 3.0 s,
                // which just passes the 3-second check below.
                double aRecordingLength = (double)aWavFileReader.DataSize / (double)aWavFileReader.SampleSetSize / (double)aWavFileReader.SampleRate;
                aWavFileReader.CloseFile();

                // The error text shows the rate and the lower limit in kHz and the upper limit in
                // MHz.
                if (aSampleRatesps < MIN_WAV_SAMPLERATE_HZ || aSampleRatesps > MAX_WAV_SAMPLERATE_HZ)
                {
                    MessageBox.Show(String.Format("Sampling rate of the WAV recording {0:0.000} kHz is out of the range [{1:0.000} kHz, {2:0.000} MHz].", (double)aSampleRatesps / 1.0e3, MIN_WAV_SAMPLERATE_HZ / 1.0e3, (float)MAX_WAV_SAMPLERATE_HZ / 1.0e6),
                                    "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (aRecordingLength < 3.0)
                {
                    MessageBox.Show(String.Format("The WAV recording is too short. The minimum length should be 3 seconds."),
                                    "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the WAV, including an empty or invalid path, is
                // reported through the same handler as conversion errors, and the start is
                // abandoned.
                _OnWav2PxgfConverterFaulted(ex);
                return;
            }

            // Captured on the UI thread so both continuations below run there and can touch
            // controls directly.
            TaskScheduler aUISchedulerUIThread = TaskScheduler.FromCurrentSynchronizationContext();
            Status = Wav2PxgfConverterGUIStatus.Running;

            // Start asynchronous conversion (it returns a Task object)
            // The carrier is entered in MHz and the converter takes micro-hertz.
            UInt64 aCarrierFrequencyMicroHz = (UInt64)(1.0e12 * CarrierFrequency);
            // The first continuation runs only if the conversion task faults and shows its inner
            // exception. The second has no options, so it runs whether the first ran or was
            // cancelled because the task did not fault. The window therefore returns to
            // ReadyToStart once the task ends. The timestamp is sent in UTC, and progress reports
            // pass through _OnConvertProgress.
            m_tWav2PxgfConverter.Start(m_tInputFileTextBox.Text, m_tOutputFileTextBox.Text, Timestamp.ToUniversalTime(), aCarrierFrequencyMicroHz, delegate(double aProgress) { _OnConvertProgress(aProgress); }).ContinueWith(delegate(Task aPreceding) { _OnWav2PxgfConverterFaulted(aPreceding.Exception.InnerException); },
                                                      CancellationToken.None,                 // no CancellationToken used for this method
                                                      TaskContinuationOptions.OnlyOnFaulted,  // Launch a task for this continuation only if "Start" is faulted (threw an uncaught exception)
                                                      aUISchedulerUIThread                    // GUI synchronizer
                                                      ).ContinueWith(delegate(Task aPreceding) { Status = Wav2PxgfConverterGUIStatus.ReadyToStart; }, aUISchedulerUIThread);
        }

        private void m_tStopConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            // The status is not changed here; it returns to ReadyToStart through the continuation
            // chained in the start handler when the task ends.
            m_tWav2PxgfConverter.Stop();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Asks the converter to stop before closing goes ahead.
            m_tWav2PxgfConverter.Stop();
            base.OnClosing(e);
        }

        private void m_This_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // A null owner means the help viewer opens without an owner window.
                HTMLHelp.ShowHelpTopic(null, HelpTopicsUtils.HELP_FILEPATH, HelpTopics.IDH_convertarecording);
                e.Handled = true;
            }
        }

        private void m_tInputFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty or malformed text makes FileInfo throw, and the catch leaves both the
                // remembered folder and the output box unchanged.
                FileInfo aFileInfo = new FileInfo(m_tInputFileTextBox.Text);

                string aRoot = Path.GetPathRoot(aFileInfo.FullName);
                string aDirectoryName = aFileInfo.DirectoryName;

                // For a normal path, the containing folder is remembered; when no folder can be
                // derived, the path root is used instead.
                if (aDirectoryName != null)
                {
                    // If the file exists and no output path has been chosen yet, one is proposed
                    // by swapping the extension, so C:\rec\a.wav becomes C:\rec\a.pxgf.
                    SelectInputFileInitialDirectoryPath = (new FileInfo(m_tInputFileTextBox.Text)).DirectoryName;
                    // set m_tOutputFileTextBox with .pxgf extension
                    if (aFileInfo.Exists && string.IsNullOrEmpty(m_tOutputFileTextBox.Text))
                        m_tOutputFileTextBox.Text = aFileInfo.FullName.Substring(0, aFileInfo.FullName.Length - aFileInfo.Extension.Length) + ".pxgf";
                }
                else if (aRoot != null)
                {
                    SelectInputFileInitialDirectoryPath = aRoot;
                }
            }
            catch
            {
            }
        }

        private void m_tOutputFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same path handling as the input box, but only the save dialog's starting folder
                // is remembered.
                FileInfo aFileInfo = new FileInfo(m_tOutputFileTextBox.Text);

                string aRoot = Path.GetPathRoot(aFileInfo.FullName);
                string aDirectoryName = aFileInfo.DirectoryName;

                if (aDirectoryName != null)
                {
                    SelectOutputFileInitialDirectoryPath = aDirectoryName;
                }
                else if (aRoot != null)
                {
                    SelectOutputFileInitialDirectoryPath = aRoot;
                }
            }
            catch
            {
            }
        }

        private void m_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Pushes the typed text into its binding source when focus leaves, so edits count even
            // without pressing Enter.
            BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource(); //this updates the source of the control when the focus is lost
        }

        private void m_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the text to its binding source at once instead of waiting for focus to
            // move.
            if (e.Key == Key.Return && sender is TextBox)
            {
                BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource(); //this updates the source of the control wehn you press enter        
            }
        }

        private void m_tInputFileTextBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rewrites a relative entry as an absolute path resolved against the process's
                // current directory; text that cannot form a path is left as typed.
                FileInfo aFileInfo = new FileInfo(m_tInputFileTextBox.Text);
                m_tInputFileTextBox.Text = aFileInfo.FullName;
            }
            catch
            {
            }
        }

        private void m_tOutputFileTextBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                FileInfo aFileInfo = new FileInfo(m_tOutputFileTextBox.Text);
                m_tOutputFileTextBox.Text = aFileInfo.FullName;
            }
            catch
            {
            }
        }

        private void TextBoxFile_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only the first dropped file is used, and only if it exists. Data that is not a
                // DataObject makes the call throw, which the catch swallows, so nothing changes.
                DataObject aData = e.Data as DataObject;
                if (sender is TextBox && aData.ContainsFileDropList())
                {
                    TextBox aTextBox = (TextBox)sender;
                    StringCollection aFileList = aData.GetFileDropList();
                    if ((aFileList.Count > 0) && File.Exists(aFileList[0]))
                        aTextBox.Text = aFileList[0];
                }
            }
            catch
            {
            }
        }

        private void TextBoxFile_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            try
            {
                // The event is marked handled with a Copy effect only when the first file exists
                // and ends in .wav for the input box, or .pxgf for any other box, compared
                // case-insensitively. Otherwise the text box's default drag behaviour applies.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    DataObject aData = e.Data as DataObject;
                    StringCollection aFileList = aData.GetFileDropList();
                    string anExtension = (sender == m_tInputFileTextBox) ? ".wav" : ".pxgf";
                    if ((aFileList.Count > 0) && File.Exists(aFileList[0]) && aFileList[0].EndsWith(anExtension, StringComparison.CurrentCultureIgnoreCase))
                    {
                        e.Handled = true;
                        e.Effects = DragDropEffects.Copy;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
