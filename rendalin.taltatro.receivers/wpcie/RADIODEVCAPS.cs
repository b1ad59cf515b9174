using rendalin.taltatro.receivers.xrs;

namespace rendalin.taltatro.receivers.wpcie
{
    /// <summary>
    /// Device capabilities of a PCIe receiver server; same fields and wire layout as
    /// <see cref="XRSAPI_v100.RADIODEVCAPS"/>.
    /// </summary>
    public class RADIODEVCAPS : XRSAPI_v100.RADIODEVCAPS
    {
    }
}
