/*
 * Prepares and starts the editing application. The UI thread is switched to the invariant culture,
 * the shared document folders are created under the common documents folder, and then the main
 * window is shown through a new WPF Application.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading;
using System.Globalization;
using libpxgfnet;
using rendalin.taltatro.commongui;
using rendalin.taltatro.pxgfutils;

namespace rendalin.taltatro.taltatroediting
{
    public class Program
    {
        public static readonly string OBROZA_DOCUMENTS_FOLDERPATH = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Obroza/"));
        public static readonly string APP_DOCUMENTS_FOLDERPATH = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Obroza/WSPEED/"));
        public static readonly string RECORDINGS_FOLDERPATH = Path.GetFullPath(Path.Combine(APP_DOCUMENTS_FOLDERPATH, "Recordings/"));
        /// <summary>
        /// Application Main Start
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both the formatting and the UI culture are fixed, so number and date text is
            // produced and parsed the same way on every machine locale.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            // The application folder comes first because the recordings folder is nested inside
            // it.
            FileIOUtil.TryCreateFolder(APP_DOCUMENTS_FOLDERPATH);
            FileIOUtil.TryCreateFolder(RECORDINGS_FOLDERPATH);

            MainWindow tMainWnd = new MainWindow();
            Application tApp = new Application();
            tApp.Run(tMainWnd);
        }
    }
}
