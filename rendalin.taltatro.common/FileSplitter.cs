using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace rendalin.taltatro.common
{
    /// <summary>
    /// A custom class that reads in the given input file in a binary manner and writes it into several output binary files.
    /// The output files are named like <INPUTFILENAME>_<NUMBER>.<EXTENSION>
    /// </summary>
    public class FileSplitter
    {
        /// <summary>
        /// The progress indicator structure that records various progress statistics
        /// </summary>
        public struct FileSplitterProgress
        {
            /// <summary>
            /// The overall progress associated with the file split operation
            /// </summary>
            public double TotalProgress { get; set; }
            /// <summary>
            /// The progress associated with the current file, the file part
            /// </summary>
            public double CurrentFileProgress { get; set; }
            /// <summary>
            /// The number of output file parts already written
            /// </summary>
            public int PartsDone { get; set; }
            /// <summary>
            /// Total Number of output file parts that are to be written to disk
            /// </summary>
            public int PartsToDo { get; set; }
        }

        private Task                    m_tSplitTask;
        private CancellationTokenSource m_tCancellSource;
        /// <summary>
        /// Default CTOR
        /// </summary>
        public FileSplitter()
        {
            m_tCancellSource = new CancellationTokenSource();
            // A completed task as the start value lets Stop wait on it before any split has been
            // started.
            m_tSplitTask = CompletedTask.Task;
        }
        /// <summary>
        /// Starts a new file splitting process (executed on another thread)
        /// </summary>
        /// <param name="aInputFilePath">The file to be split into several output files</param>
        /// <param name="aOutputFolderPath">The output folder where to put the output files</param>
        /// <param name="aPartCount">The number of output parts to be written to the harddisk</param>
        /// <param name="aProgressHandler">An optional action that handles progress indication</param>
        /// <returns>The task being executed in another thread</returns>
        public Task Start(String                            aInputFilePath, 
                          String                            aOutputFolderPath, 
                          int                               aPartCount,
                          Action<FileSplitterProgress>      aProgressHandler                = null)
        {
            // Only one split runs per instance. A running one is cancelled and waited for before
            // the new token source replaces the old one.
            Stop();
            m_tCancellSource = new CancellationTokenSource();

            // The lambda reads m_tCancellSource when it runs, not when it is created, so a later
            // Start replacing the source changes which token it sees.
            m_tSplitTask = Task.Factory.StartNew(() => { _Split(aInputFilePath, aOutputFolderPath, aPartCount, m_tCancellSource.Token, aProgressHandler); }, m_tCancellSource.Token);
            return m_tSplitTask;
        }
        /// <summary>
        /// Stops the current file splitting process
        /// </summary>
        public void Stop()
        {
            m_tCancellSource.Cancel();
            try
            {
                // Wait throws an AggregateException when the task was cancelled or failed. Stop
                // deliberately swallows it, so errors from a stopped split are not reported here.
                m_tSplitTask.Wait();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Splits a file into several output file parts synchronously
        /// </summary>
        /// <param name="aInputFilePath">The input file to be split into several output file parts</param>
        /// <param name="aOutputFolderPath">The output folder in which to write the output file parts</param>
        /// <param name="aPartCount">The number of output file parts to be written</param>
        /// <param name="aProgressHandler">An optional progress handler function</param>
        public static void SplitSynchronous(String                      aInputFilePath, 
                                            String                      aOutputFolderPath, 
                                            int                         aPartCount,
                                            Action<FileSplitterProgress> aProgressHandler               = null)
        {
            _Split(aInputFilePath, aOutputFolderPath, aPartCount, aProgressHandler);
        }

        /// <summary>
        /// Splits a single input files into several output file parts synchronously
        /// </summary>
        /// <param name="aInputFilePath">The input file to be split into several output file parts</param>
        /// <param name="aOutputFolderPath">The output folder in which to write the output file parts</param>
        /// <param name="aPartCount">The number of output file parts to be written</param>
        /// <param name="aProgressHandler">An optional progress handler function</param>
        private static void _Split(String                      aInputFilePath, 
                                   String                      aOutputFolderPath, 
                                   int                         aPartCount,
                                   Action<FileSplitterProgress> aProgressHandler                = null)
        {
            _Split(aInputFilePath, aOutputFolderPath, aPartCount, CancellationToken.None, aProgressHandler);
        }

        /// <summary>
        /// Splits a single input files into several output file parts synchronously
        /// </summary>
        /// <param name="aInputFilePath">The input file to be split into several output file parts</param>
        /// <param name="aOutputFolderPath">The output folder in which to write the output file parts</param>
        /// <param name="aPartCount">The number of output file parts to be written</param>
        /// <param name="aCancellationToken">The cancellation token to abort while in progress</param>
        /// <param name="aProgressHandler">An optional progress handler function</param>
        private static void _Split(String                       aInputFilePath, 
                                   String                       aOutputFolderPath, 
                                   int                          aPartCount,
                                   CancellationToken            aCancellationToken,
                                   Action<FileSplitterProgress> aProgressHandler                = null)
        {
            if (!File.Exists(aInputFilePath))
            {
                throw new System.ArgumentException("The input file does not exist");
            }
            if (!Directory.Exists(aOutputFolderPath))
            {
                System.IO.Directory.CreateDirectory(aOutputFolderPath);
            }

            using (FileStream l_SourceStream = File.OpenRead(aInputFilePath))
            {
                // At least one byte per part is required. An empty input file fails here for any
                // positive part count.
                if (aPartCount > l_SourceStream.Length)
                {
                    throw new ArgumentException("The number of parts to split the file into is not valid (there are more parts than bytes in the file)");
                }
                // Integer division rounds down. Example: 10 bytes into 3 parts gives parts of 3, 3
                // and 4 bytes, because the last part takes the rest.
                long l_SplitSize = l_SourceStream.Length / aPartCount;

                // The buffer is at most 16 KiB and no larger than one part.
                byte[] l_TmpBuffer = new byte[Math.Min(16 << 10, l_SplitSize)];

                string l_SuffixFormat = _GetFileSuffixStringFormat(aPartCount);

                System.IO.FileInfo l_InputFileInfo = new FileInfo(aInputFilePath);
                // The output name is the input name without its extension. The part suffix and
                // then the extension are appended per part.
                string l_OutFilePath = Path.Combine(aOutputFolderPath, l_InputFileInfo.Name.Substring(0, l_InputFileInfo.Name.Length - l_InputFileInfo.Extension.Length));

                for (int i = 0; i < aPartCount; i++)
                {
                    // the last part also takes the remaining bytes of an uneven division
                    long l_FileSizeLeft = (i == aPartCount - 1) ? l_SourceStream.Length - l_SourceStream.Position : l_SplitSize;
                    int l_BufferOffset = 0;

                    // Part numbers start at 1. Example: 12 parts give the format "_{0:00}", so the
                    // names run file_01.ext up to file_12.ext.
                    string l_OutFilePathCurrent = l_OutFilePath + String.Format(l_SuffixFormat, i + 1) + l_InputFileInfo.Extension;

                    using (FileStream dest = File.Create(l_OutFilePathCurrent))
                    {
                        while (l_FileSizeLeft > 0)
                        {

                            // The read never goes past the end of the current part or the free
                            // room left in the buffer.
                            long l_ReadLength = Math.Min(l_FileSizeLeft, l_TmpBuffer.Length - l_BufferOffset);

                            l_ReadLength = l_SourceStream.Read(l_TmpBuffer, l_BufferOffset, (int)l_ReadLength);
                            l_FileSizeLeft -= l_ReadLength;
                            l_BufferOffset += (int)l_ReadLength;

                            // if we did not read any byte or
                            // we wrote everything that's left -> flush to stream and end file
                            if (l_ReadLength == 0 || l_FileSizeLeft <= 0)
                            {
                                if (l_BufferOffset > 0)
                                {
                                    dest.Write(l_TmpBuffer, 0, l_BufferOffset);
                                }
                                if (l_ReadLength == 0)
                                {
                                    // If the source returns no data early, setting i to aPartCount
                                    // ends the outer loop too, so no empty part files are created
                                    // afterwards.
                                    i = aPartCount;
                                    break;
                                }
                            }
                            // if temporary buffer is full, need to write that to stream too
                            else if (l_BufferOffset >= l_TmpBuffer.Length)
                            {
                                // A full buffer is written out and reused. Anything left over is
                                // written by the end-of-part branch above.
                                dest.Write(l_TmpBuffer, 0, l_TmpBuffer.Length);
                                l_BufferOffset = 0;
                            }

                            // throws an exception when the work item is about to end ;-)
                            aCancellationToken.ThrowIfCancellationRequested();

                            if (aProgressHandler != null)
                            {
                                // report progress
                                FileSplitterProgress lProgressInfo = new FileSplitterProgress() { PartsDone = i + 1, 
                                                                                                  PartsToDo = aPartCount, 
                                                                                                  TotalProgress = (double)l_SourceStream.Position / (double)l_SourceStream.Length, 
                                                                                                  CurrentFileProgress = (double)dest.Position / l_SplitSize};
                                aProgressHandler(lProgressInfo);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns an output file format string depending on the input number
        /// </summary>
        /// <param name="aPartCount">The number of file parts</param>
        /// <returns>The output file name format, always at least 1 padding zero</returns>
        private static string _GetFileSuffixStringFormat(int aPartCount)
        {
            // we need at least one "0" padding no matter what happens
            String lRet = "_{0:0";
            // One more zero is added for each extra decimal digit. Example: 5 parts give "_{0:0}",
            // and 100 parts give "_{0:000}".
            for (; aPartCount >= 10; aPartCount /= 10)
            {
                lRet += "0";
            }
            lRet += "}";
            return lRet;
        }

    }
}
