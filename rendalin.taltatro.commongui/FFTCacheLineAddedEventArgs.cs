namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// FFT cache line added event handler
    /// </summary>
    public delegate void FFTCacheLineAddedEventHandler(object sender, FFTCacheLineAddedEventArgs e);

    /// <summary>
    /// FFT cache line added event arguments
    /// </summary>
    public class FFTCacheLineAddedEventArgs : System.EventArgs
    {
    }
}
