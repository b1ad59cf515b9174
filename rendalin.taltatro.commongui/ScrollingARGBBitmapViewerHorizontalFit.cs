namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// Scrolling ARGB bitmap viewer horizontal fit
    /// </summary>
    public enum ScrollingARGBBitmapViewerHorizontalFit
    {
        /// <summary>
        /// The first member is zero and so is the default fit.
        /// </summary>
        None,
        FitUniform,
        FitNotUniform
    }
}
