/*
 * Discovers remote receivers by probing a fixed set of ports on one host with two client types and
 * keeping one receiver object per distinct Id. Ports 27000–27004 use the XRS plugin client and
 * ports 27005–27009 use the WPCIe client, with each range probed in parallel. Each probe is given
 * aTimeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rendalin.taltatro.receivers.winradio;
using System.Threading.Tasks;
using rendalin.taltatro.receivers.wpcie;
using rendalin.taltatro.receivers.xrs;

namespace rendalin.taltatro.receivers
{
    public class ReceiverManager
    {
        public static IEnumerable<IReceiver> GetAvailableReceivers(ushort aServerPort = 1000, string aHost = "localhost", uint aTimeout = 5000)
        {
            List<IReceiver> lResult = new List<IReceiver>();

            ushort[] lPorts = new ushort[5];
            for (int i = 0; i < lPorts.Length; i++) { lPorts[i] = (ushort)(27000 + i); }
            // Drops the caller's own server port, so a port of 27002 leaves four ports to probe.
            lPorts = lPorts.Where(val => val != aServerPort).ToArray();
            // Probes run concurrently, so adds happen under a lock on the list and are checked by
            // Id to drop duplicates. Serials containing "Remote" are skipped. Parallel.ForEach
            // blocks until every probe finishes, so this range completes before the next starts.
            Parallel.ForEach(lPorts, (aPort => { XRSAPI_v100.RADIODEVCAPS lDevCaps; if (ObrozaXRSPluginClient.IsServerAvailable(aHost, aPort, out lDevCaps, aTimeout) == true && lDevCaps.szSerialNum.Contains("Remote") == false) { WinradioRemoteReceiver lReceiver = new WinradioRemoteReceiver(lDevCaps); lReceiver.Server = aHost; lReceiver.ServerPort = aPort; lock (lResult) { if (lResult.Any(aReceiver => aReceiver.Id == lReceiver.Id) == false) { lResult.Add(lReceiver); } } } }));
            
            lPorts = new ushort[5];
            for (int i = 0; i < lPorts.Length; i++) { lPorts[i] = (ushort)(27005 + i); }
            lPorts = lPorts.Where(val => val != aServerPort).ToArray();
            // Same pattern, skipping serial "0" or null.
            Parallel.ForEach(lPorts, (aPort => { RADIODEVCAPS lDevCaps; if (ObrozaWPCIeClient.IsServerAvailable(aHost, aPort, out lDevCaps, aTimeout) == true && lDevCaps.szSerialNum != "0" && lDevCaps.szSerialNum != null) { ObrozaWPCIeRemoteReceiver lReceiver = new ObrozaWPCIeRemoteReceiver(lDevCaps); lReceiver.Server = aHost; lReceiver.ServerPort = aPort; lock (lResult) { if (lResult.Any(aReceiver => aReceiver.Id == lReceiver.Id) == false) { lResult.Add(lReceiver); } } } }));

            // Entry order depends on which probes finish first.
            return lResult;
        }
    }
}
