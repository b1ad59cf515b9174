namespace rendalin.taltatro.commongui
{
    /// <summary>
    /// Graphic line cache line added event handler
    /// </summary>
    public delegate void GraphicLineCacheLineAddedEventHandler(object sender, GraphicLineCacheLineAddedEventArgs e);

    /// <summary>
    /// Graphic line cache line added event arguments
    /// </summary>
    public class GraphicLineCacheLineAddedEventArgs : System.EventArgs
    {
    }
}
