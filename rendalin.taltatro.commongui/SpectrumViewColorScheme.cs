namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// Spectrum view color scheme
    /// </summary>
    public enum SpectrumViewColorScheme
    {
        /// <summary>
        /// The first member is zero and so is the default scheme.
        /// </summary>
        Grey,
        Hot,
        Cool,
        Copper,
        RGB
    }
}
