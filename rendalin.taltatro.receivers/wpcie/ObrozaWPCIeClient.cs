using rendalin.taltatro.receivers.winradio;

namespace rendalin.taltatro.receivers.wpcie
{
    /// <summary>
    /// Client of a PCIe receiver server; same protocol as <see cref="ObrozaXRSPluginClient"/>.
    /// </summary>
    public class ObrozaWPCIeClient : ObrozaXRSPluginClient
    {
        /// <summary>
        /// Connects within the timeout, reads the server's capabilities and closes. Any failure
        /// gives false and a null aDevCaps.
        /// </summary>
        public static bool IsServerAvailable(string aHost, ushort aPort, out RADIODEVCAPS aDevCaps, uint aTimeout)
        {
            return _IsServerAvailable(aHost, aPort, out aDevCaps, aTimeout);
        }
    }
}
