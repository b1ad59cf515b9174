using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using rendalin.taltatro.receivers.xrs;

namespace rendalin.taltatro.receivers.winradio
{
    /// <summary>
    /// Client of a remote receiver server. The connection is TCP. Right after accepting, the server
    /// sends its device capabilities (see <see cref="WriteDevCaps"/>). After that both sides send
    /// little-endian messages of an Int32 code, a UInt32 parameter, an Int32 data length and the
    /// data: the client sends PMR_ commands and the server answers each with the matching PNR_
    /// notification carrying the value now in force.
    /// </summary>
    public class ObrozaXRSPluginClient
    {
        /// <summary>
        /// Raised on the reader thread for each notification with its code, parameter and data.
        /// </summary>
        public event Action<int, uint, byte[]> NotificationReceived;

        /// <summary>
        /// Connects within the timeout, reads the server's capabilities and closes. Any failure
        /// gives false and a null aDevCaps.
        /// </summary>
        public static bool IsServerAvailable(string aHost, ushort aPort, out XRSAPI_v100.RADIODEVCAPS aDevCaps, uint aTimeout)
        {
            return _IsServerAvailable(aHost, aPort, out aDevCaps, aTimeout);
        }

        /// <summary>
        /// Connects, reads the server's capabilities and starts reading notifications. Throws if
        /// the server cannot be reached or sends no capabilities within the timeout.
        /// </summary>
        public XRSAPI_v100.RADIODEVCAPS Connect(string aHost, ushort aPort, uint aTimeout)
        {
            XRSAPI_v100.RADIODEVCAPS lDevCaps = new XRSAPI_v100.RADIODEVCAPS();
            m_Client = _Connect(aHost, aPort, aTimeout);
            NetworkStream lStream = m_Client.GetStream();
            ReadDevCaps(lStream, lDevCaps);
            // Notifications may be far apart, so the reader waits without a timeout.
            m_Client.ReceiveTimeout = 0;
            m_Stream = lStream;
            Thread lReader = new Thread(() => _ReadNotifications(lStream));
            lReader.IsBackground = true;
            lReader.Start();
            return lDevCaps;
        }

        /// <summary>
        /// Closes the connection, which also ends the reader thread.
        /// </summary>
        public void Disconnect()
        {
            if (m_Client != null)
            {
                m_Client.Close();
                m_Client = null;
                m_Stream = null;
            }
        }

        /// <summary>
        /// Sends one command; aData may be null.
        /// </summary>
        public void SendCommand(int aCommand, uint aParam, byte[] aData)
        {
            lock (m_SendLock)
            {
                WriteMessage(m_Stream, aCommand, aParam, aData);
            }
        }

        /// <summary>
        /// Frequencies below 0x80000000 Hz are sent in Hz. Higher ones are sent in tens of Hz with
        /// the top bit (PLUGIN_CB_FAIL) set, which is how XRSAPI_v100's text methods read them.
        /// </summary>
        public static uint EncodeFrequency(double aFrequency)
        {
            if (aFrequency < XRSAPI_v100.PLUGIN_CB_FAIL)
            {
                return (uint)Math.Round(aFrequency);
            }
            return XRSAPI_v100.PLUGIN_CB_FAIL | (uint)Math.Round(aFrequency / 10d);
        }

        /// <summary>
        /// Inverse of <see cref="EncodeFrequency"/>.
        /// </summary>
        public static double DecodeFrequency(uint aParam)
        {
            if ((aParam & XRSAPI_v100.PLUGIN_CB_FAIL) != 0)
            {
                return 10d * (aParam & ~XRSAPI_v100.PLUGIN_CB_FAIL);
            }
            return aParam;
        }

        /// <summary>
        /// Writes one message: Int32 code, UInt32 parameter, Int32 data length, data.
        /// </summary>
        public static void WriteMessage(Stream aStream, int aCode, uint aParam, byte[] aData)
        {
            int lLength = (aData == null) ? 0 : aData.Length;
            byte[] lMessage = new byte[cHeaderSize + lLength];
            BinaryPrimitives.WriteInt32LittleEndian(lMessage.AsSpan(0), aCode);
            BinaryPrimitives.WriteUInt32LittleEndian(lMessage.AsSpan(4), aParam);
            BinaryPrimitives.WriteInt32LittleEndian(lMessage.AsSpan(8), lLength);
            if (lLength > 0)
            {
                Array.Copy(aData, 0, lMessage, cHeaderSize, lLength);
            }
            aStream.Write(lMessage, 0, lMessage.Length);
        }

        /// <summary>
        /// Reads one message and returns its code. Throws EndOfStreamException when the peer
        /// closes the connection.
        /// </summary>
        public static int ReadMessage(Stream aStream, out uint aParam, out byte[] aData)
        {
            byte[] lHeader = new byte[cHeaderSize];
            aStream.ReadExactly(lHeader, 0, cHeaderSize);
            aParam = BinaryPrimitives.ReadUInt32LittleEndian(lHeader.AsSpan(4));
            aData = new byte[BinaryPrimitives.ReadInt32LittleEndian(lHeader.AsSpan(8))];
            aStream.ReadExactly(aData, 0, aData.Length);
            return BinaryPrimitives.ReadInt32LittleEndian(lHeader.AsSpan(0));
        }

        /// <summary>
        /// Writes the capability fields the receivers read, led by cbTotalSize (the byte count of
        /// the whole block, itself included): manufacturer, product and serial number, receive
        /// frequency ranges, demodulation modes with their IF bandwidths, squelch features and
        /// levels, AGC speeds (RXAGCCAPS_ bits) and the number of RF inputs.
        /// </summary>
        public static void WriteDevCaps(Stream aStream, XRSAPI_v100.RADIODEVCAPS aDevCaps)
        {
            MemoryStream lBuffer = new MemoryStream();
            BinaryWriter lWriter = new BinaryWriter(lBuffer);
            lWriter.Write(0);
            lWriter.Write(aDevCaps.szManufacturer ?? String.Empty);
            lWriter.Write(aDevCaps.szProduct ?? String.Empty);
            lWriter.Write(aDevCaps.szSerialNum ?? String.Empty);
            lWriter.Write(aDevCaps.iNumRxFreqRanges);
            for (int i = 0; i < aDevCaps.iNumRxFreqRanges; i++)
            {
                lWriter.Write(aDevCaps.lpRxFreqRanges[i].dwMinFreqkHz);
                lWriter.Write(aDevCaps.lpRxFreqRanges[i].dwMaxFreqkHz);
                lWriter.Write(aDevCaps.lpRxFreqRanges[i].iRfInputs);
            }
            lWriter.Write(aDevCaps.iNumRxModes);
            for (int i = 0; i < aDevCaps.iNumRxModes; i++)
            {
                lWriter.Write(aDevCaps.lpRxModeDefs[i].iMode);
                lWriter.Write(aDevCaps.lpRxModeDefs[i].dwMinIfBw);
                lWriter.Write(aDevCaps.lpRxModeDefs[i].dwMaxIfBw);
            }
            lWriter.Write(aDevCaps.iSquelchFeatures);
            lWriter.Write(aDevCaps.iMinSquelchLevel);
            lWriter.Write(aDevCaps.iMaxSquelchLevel);
            lWriter.Write(aDevCaps.iAgcSpeeds);
            lWriter.Write(aDevCaps.iNumRfInputs);
            lWriter.Flush();
            byte[] lBytes = lBuffer.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(lBytes, lBytes.Length);
            aStream.Write(lBytes, 0, lBytes.Length);
        }

        /// <summary>
        /// Reads a block written by <see cref="WriteDevCaps"/> into aDevCaps.
        /// </summary>
        public static void ReadDevCaps(Stream aStream, XRSAPI_v100.RADIODEVCAPS aDevCaps)
        {
            byte[] lSize = new byte[4];
            aStream.ReadExactly(lSize, 0, lSize.Length);
            aDevCaps.cbTotalSize = BinaryPrimitives.ReadInt32LittleEndian(lSize);
            byte[] lBytes = new byte[aDevCaps.cbTotalSize - lSize.Length];
            aStream.ReadExactly(lBytes, 0, lBytes.Length);
            BinaryReader lReader = new BinaryReader(new MemoryStream(lBytes));
            aDevCaps.szManufacturer = lReader.ReadString();
            aDevCaps.szProduct = lReader.ReadString();
            aDevCaps.szSerialNum = lReader.ReadString();
            aDevCaps.iNumRxFreqRanges = lReader.ReadInt32();
            aDevCaps.lpRxFreqRanges = new XRSAPI_v100.FREQRANGE[aDevCaps.iNumRxFreqRanges];
            for (int i = 0; i < aDevCaps.iNumRxFreqRanges; i++)
            {
                aDevCaps.lpRxFreqRanges[i] = new XRSAPI_v100.FREQRANGE() { dwMinFreqkHz = lReader.ReadUInt32(), dwMaxFreqkHz = lReader.ReadUInt32(), iRfInputs = lReader.ReadInt32() };
            }
            aDevCaps.iNumRxModes = lReader.ReadInt32();
            aDevCaps.lpRxModeDefs = new XRSAPI_v100.DEMODDEF[aDevCaps.iNumRxModes];
            for (int i = 0; i < aDevCaps.iNumRxModes; i++)
            {
                aDevCaps.lpRxModeDefs[i] = new XRSAPI_v100.DEMODDEF() { iMode = lReader.ReadInt32(), dwMinIfBw = lReader.ReadUInt32(), dwMaxIfBw = lReader.ReadUInt32() };
            }
            aDevCaps.iSquelchFeatures = lReader.ReadInt32();
            aDevCaps.iMinSquelchLevel = lReader.ReadInt32();
            aDevCaps.iMaxSquelchLevel = lReader.ReadInt32();
            aDevCaps.iAgcSpeeds = lReader.ReadInt32();
            aDevCaps.iNumRfInputs = lReader.ReadInt32();
        }

        #region Protected

        /// <summary>
        /// Shared by the probes of both receiver kinds, which differ only in the capabilities type.
        /// </summary>
        protected static bool _IsServerAvailable<T>(string aHost, ushort aPort, out T aDevCaps, uint aTimeout) where T : XRSAPI_v100.RADIODEVCAPS, new()
        {
            aDevCaps = null;
            try
            {
                using (TcpClient lClient = _Connect(aHost, aPort, aTimeout))
                {
                    T lDevCaps = new T();
                    ReadDevCaps(lClient.GetStream(), lDevCaps);
                    aDevCaps = lDevCaps;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Private
        private const int cHeaderSize = 12;

        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private readonly object m_SendLock = new object();

        private static TcpClient _Connect(string aHost, ushort aPort, uint aTimeout)
        {
            // The blocking connect runs on a thread of its own: the probes run in parallel on the
            // thread pool, where waiting for an asynchronous connect can starve it of the threads
            // its completion needs.
            TcpClient lClient = new TcpClient();
            Exception lError = null;
            Thread lConnector = new Thread(() =>
            {
                try
                {
                    lClient.Connect(aHost, aPort);
                }
                catch (Exception lException)
                {
                    lError = lException;
                }
            });
            lConnector.IsBackground = true;
            lConnector.Start();
            if (lConnector.Join((int)aTimeout) == false)
            {
                lClient.Close();
                throw new TimeoutException("No connection to " + aHost + ":" + aPort + " within " + aTimeout + " ms.");
            }
            if (lError != null)
            {
                lClient.Close();
                throw lError;
            }
            lClient.ReceiveTimeout = (int)aTimeout;
            return lClient;
        }

        private void _ReadNotifications(NetworkStream aStream)
        {
            // Ends when the connection is closed by either side.
            try
            {
                while (true)
                {
                    uint lParam;
                    byte[] lData;
                    int lCode = ReadMessage(aStream, out lParam, out lData);
                    if (NotificationReceived != null)
                    {
                        NotificationReceived(lCode, lParam, lData);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
        #endregion
    }
}
