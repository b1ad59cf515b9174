using rendalin.taltatro.receivers.winradio;

namespace rendalin.taltatro.receivers.wpcie
{
    /// <summary>
    /// Receiver controlled through a PCIe receiver server; behaves as <see cref="WinradioRemoteReceiver"/>.
    /// </summary>
    public class ObrozaWPCIeRemoteReceiver : WinradioRemoteReceiver
    {
        public ObrozaWPCIeRemoteReceiver(RADIODEVCAPS aDevCaps) : base(aDevCaps)
        {
        }
    }
}
