namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// FFT cache line added event handler
    /// </summary>
    public delegate void FFTCacheLineAddedEventHandler(object sender, FFTCacheLineAddedEventArgs e);
}
