/*
 * Wraps the native HtmlHelpW entry point of hhctrl.ocx so WPF windows can open a compiled help
 * file. The two convenience methods each pick a command and a topic, then go through ShowHelp.
 * ShowHelp turns the optional owner window into a native handle and passes the topic number to the
 * native call as its data argument.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;


namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// Encapsulate the native HTML Help APIs.
    /// </summary>
    public static class HTMLHelp
    {
        /// <summary>
        /// Internal use
        /// </summary>
        [DllImport("hhctrl.ocx", EntryPoint = "HtmlHelpW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr _HtmlHelp(IntPtr hWndCaller, [MarshalAs(UnmanagedType.LPWStr)] string helpFile, Command command, IntPtr data);

        /// <summary>
        /// Help file as index page.
        /// </summary>
        public static void ShowHelpStartPage(Window aParentWindow, string aHelpFile)
        {
            // Uses the display-topic command with the no-topic value, so the viewer opens on the
            // file's default page rather than on a context-mapped topic.
            ShowHelp(aParentWindow, aHelpFile, Command.HH_DISPLAY_TOPIC, HelpTopics.IDH_notopic);
        }

        public static void ShowHelpTopic(Window aParentWindow, string aHelpFile, HelpTopics aHelpTopic)
        {
            // The help-context command makes the viewer look the topic number up in the help
            // file's context map.
            ShowHelp(aParentWindow, aHelpFile, Command.HH_HELP_CONTEXT, aHelpTopic);
        }

        public static void ShowHelp(Window aParentWindow, string aHelpFile, Command aCommand, HelpTopics aHelpTopic = HelpTopics.IDH_notopic)
        {
            // A null window gives a zero handle, so the viewer opens without an owner. The handle
            // is also zero for a window that has not been shown yet.
            IntPtr aParentWindowHandle = (aParentWindow != null) ? new WindowInteropHelper(aParentWindow).Handle : IntPtr.Zero;
            // The topic enum value is widened into a pointer-sized integer. The native return
            // value and the last error code are not inspected.
            _HtmlHelp(aParentWindowHandle, aHelpFile, aCommand, new IntPtr((Int32)aHelpTopic));
        }

        /// <remarks>hh_commands.htm of the Hhelp SDK has not exhaustive definition of the commands</remarks>
        [Flags]
        public enum Command : uint
        {
            HH_DISPLAY_TOPIC = 0x0000,
            HH_DISPLAY_TOC = 0x0001,
            HH_DISPLAY_INDEX = 0x0002,
            HH_DISPLAY_SEARCH = 0x0003,
            HH_DISPLAY_TEXT_POPUP = 0x000e,
            HH_HELP_CONTEXT = 0x000f,
            HH_CLOSE_ALL = 0x0012,
        }
    }
}
