namespace rendalin.taltatro.taltatroediting
{
    /// <summary>
    /// State of one output stream as the main window shows it.
    /// </summary>
    public enum WSpeedGUIStreamStatus
    {
        Disconnected,
        Connecting,
        Connected
    }
}
