// Stand-in for a receiver server running beside the receiver hardware. There is no hardware here:
// it serves one receiver over the protocol of ObrozaXRSPluginClient (capabilities on accept, then
// each PMR_ command answered with the matching PNR_ notification carrying the value it was sent)
// and prints each command it receives, so that the remote receiver clients can run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using rendalin.taltatro.receivers.winradio;
using rendalin.taltatro.receivers.xrs;

namespace rendalin.taltatro.stubs
{
    /// <summary>
    /// Serves one receiver on 127.0.0.1 at a port, for the program and for tests in-process.
    /// </summary>
    public class StandInReceiverServer
    {
        public StandInReceiverServer(ushort aPort, string aSerialNum, string aProduct)
        {
            int[] lModes = { XRSAPI_v100.RADIOMODE_CW, XRSAPI_v100.RADIOMODE_AM, XRSAPI_v100.RADIOMODE_SAM, XRSAPI_v100.RADIOMODE_FMN, XRSAPI_v100.RADIOMODE_FMW, XRSAPI_v100.RADIOMODE_LSB, XRSAPI_v100.RADIOMODE_USB };
            m_Port = aPort;
            m_tDevCaps = new XRSAPI_v100.RADIODEVCAPS()
            {
                szManufacturer = "Stand-in",
                szProduct = aProduct,
                szSerialNum = aSerialNum,
                iNumRxFreqRanges = 1,
                lpRxFreqRanges = new XRSAPI_v100.FREQRANGE[] { new XRSAPI_v100.FREQRANGE() { dwMinFreqkHz = 9, dwMaxFreqkHz = 3500000, iRfInputs = 2 } },
                iNumRxModes = lModes.Length,
                lpRxModeDefs = lModes.Select(aMode => new XRSAPI_v100.DEMODDEF() { iMode = aMode, dwMinIfBw = 100, dwMaxIfBw = 200000 }).ToArray(),
                iSquelchFeatures = XRSAPI_v100.RXSQUELCH_SLEVEL,
                iMinSquelchLevel = -130,
                iMaxSquelchLevel = 0,
                iAgcSpeeds = XRSAPI_v100.RXAGCCAPS_OFF | XRSAPI_v100.RXAGCCAPS_SLOW | XRSAPI_v100.RXAGCCAPS_MEDIUM | XRSAPI_v100.RXAGCCAPS_FAST,
                iNumRfInputs = 2
            };
        }

        public void Start()
        {
            m_Listener = new TcpListener(IPAddress.Loopback, m_Port);
            m_Listener.Start();
            Thread lAcceptThread = new Thread(_Accept);
            lAcceptThread.IsBackground = true;
            lAcceptThread.Start();
        }

        /// <summary>
        /// Stops listening and closes every open connection.
        /// </summary>
        public void Stop()
        {
            m_Listener.Stop();
            lock (m_tClients)
            {
                foreach (TcpClient lClient in m_tClients)
                {
                    lClient.Close();
                }
            }
        }

        #region Private
        private static readonly Dictionary<int, int> s_tAnswers = new Dictionary<int, int>()
        {
            { XRSAPI_v100.PMR_FREQUENCY, XRSAPI_v100.PNR_FREQUENCY },
            { XRSAPI_v100.PMR_MODE, XRSAPI_v100.PNR_MODE },
            { XRSAPI_v100.PMR_BANDWIDTH, XRSAPI_v100.PNR_BANDWIDTH },
            { XRSAPI_v100.PMR_AGC, XRSAPI_v100.PNR_AGC },
            { XRSAPI_v100.PMR_SQUELCH, XRSAPI_v100.PNR_SQUELCH },
            { XRSAPI_v100.PMR_RFINPUT, XRSAPI_v100.PNR_RFINPUT }
        };

        private readonly ushort m_Port;
        private readonly XRSAPI_v100.RADIODEVCAPS m_tDevCaps;
        private readonly List<TcpClient> m_tClients = new List<TcpClient>();
        private TcpListener m_Listener;

        private void _Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient lClient = m_Listener.AcceptTcpClient();
                    lock (m_tClients)
                    {
                        m_tClients.Add(lClient);
                    }
                    Thread lServeThread = new Thread(() => _Serve(lClient));
                    lServeThread.IsBackground = true;
                    lServeThread.Start();
                }
            }
            catch (SocketException)
            {
                // Stop closed the listener.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void _Serve(TcpClient aClient)
        {
            try
            {
                NetworkStream lStream = aClient.GetStream();
                ObrozaXRSPluginClient.WriteDevCaps(lStream, m_tDevCaps);
                while (true)
                {
                    uint lParam;
                    byte[] lData;
                    int lCommand = ObrozaXRSPluginClient.ReadMessage(lStream, out lParam, out lData);
                    string lText = XRSAPI_v100.CommandInfoToString(lCommand, lParam, lData);
                    Console.WriteLine((lText.Length > 0) ? lText : "0x" + lCommand.ToString("X") + ": " + lParam);
                    int lNotification;
                    if (s_tAnswers.TryGetValue(lCommand, out lNotification) == true)
                    {
                        ObrozaXRSPluginClient.WriteMessage(lStream, lNotification, lParam, lData);
                    }
                }
            }
            catch (IOException)
            {
                // The client closed the connection (a probe closes right after the capabilities).
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                aClient.Close();
                lock (m_tClients)
                {
                    m_tClients.Remove(aClient);
                }
            }
        }
        #endregion
    }
}
