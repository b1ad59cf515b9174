/*
 * Computes the full path of the help file once, at type initialization, expecting it next to the
 * program's entry assembly. It falls back to the bare file name when that path cannot be worked
 * out.
 */
using System.IO;
using System.Reflection;


namespace rendalin.taltatro.commongui
{
    public static class HelpTopicsUtils
    {
        private const string HELP_FILE_NAME = "obroza-monitoring-system.chm";

        public static readonly string HELP_FILEPATH = _CalcHelpFilePath();

        /// <summary>
        /// Help file located beside the entry assembly.
        /// </summary>
        private static string _CalcHelpFilePath()
        {
            try
            {
                string anAssemblyLocation = Assembly.GetEntryAssembly().Location;
                string aDirectory = new FileInfo(anAssemblyLocation).Directory.FullName;
                return Path.Combine(aDirectory, HELP_FILE_NAME);
            }
            catch
            {
                // Reached when any step above throws, for example when there is no entry assembly.
                return HELP_FILE_NAME;
            }
        }
    }
}
