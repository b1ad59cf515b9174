using System;
using System.IO;

namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// File system helpers for the program's folders.
    /// </summary>
    public static class FileIOUtil
    {
        /// <summary>
        /// Creates the folder, with its parents, when it is missing. A failure is not thrown, so
        /// the program goes on without the folder.
        /// </summary>
        /// <returns>True when the folder exists afterwards</returns>
        public static bool TryCreateFolder(string aFolderPath)
        {
            try
            {
                Directory.CreateDirectory(aFolderPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
