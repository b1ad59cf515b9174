// Stand-in for the PXGF stream server the program plays recordings to (TcpClientSocketIODevice).
// The real server is not part of this project: this one accepts stream clients one after another
// on 127.0.0.1, reads each stream with libpxgfnet.PxgfReader and prints every chunk's type, sample
// count and timestamp, so that playing can run.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using libpxgfnet;
using rendalin.taltatro.pxgfutils;

namespace rendalin.taltatro.stubs
{
    /// <summary>
    /// Reads PXGF streams on 127.0.0.1 at a port, for the program and for tests in-process.
    /// </summary>
    public class StandInStreamServer
    {
        /// <summary>
        /// Raised on the serving thread for each chunk read, after it is printed.
        /// </summary>
        public event Action<PxgfChunk> ChunkRead;

        public StandInStreamServer(ushort aPort)
        {
            m_Port = aPort;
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
        /// Stops listening and closes the open connection.
        /// </summary>
        public void Stop()
        {
            m_Listener.Stop();
            lock (m_Locker)
            {
                if (m_Client != null)
                {
                    m_Client.Close();
                }
            }
        }

        #region Private
        /// <summary>
        /// The accepted socket as a PXGF device: reads block until bytes come, and give -1 once
        /// the connection is closed.
        /// </summary>
        private class SocketDevice : PxgfIODevice
        {
            public SocketDevice(NetworkStream aStream)
            {
                m_Stream = aStream;
            }

            protected override int OnRead(byte[] aBuffer, int aLength)
            {
                try
                {
                    int lRead = m_Stream.Read(aBuffer, 0, aLength);
                    return (lRead > 0) ? lRead : -1;
                }
                catch (IOException)
                {
                    return -1;
                }
                catch (ObjectDisposedException)
                {
                    return -1;
                }
            }

            protected override bool OnIsValid()
            {
                return true;
            }

            private readonly NetworkStream m_Stream;
        }

        private readonly ushort m_Port;
        private readonly object m_Locker = new object();
        private TcpListener m_Listener;
        private TcpClient m_Client;

        private void _Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient lClient = m_Listener.AcceptTcpClient();
                    lock (m_Locker)
                    {
                        m_Client = lClient;
                    }
                    Console.WriteLine("Stream client connected from " + lClient.Client.RemoteEndPoint);
                    _Serve(lClient);
                    Console.WriteLine("Stream client disconnected");
                }
            }
            catch (SocketException)
            {
                // Stop closed the listener.
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Stop came while a client was served.
            }
        }

        private void _Serve(TcpClient aClient)
        {
            using (SocketDevice lDevice = new SocketDevice(aClient.GetStream()))
            using (PxgfReader lReader = new PxgfReader(lDevice))
            {
                // Read gives null once the client has closed the connection.
                for (PxgfChunk lChunk = lReader.Read(); lChunk != null; lChunk = lReader.Read())
                {
                    Console.WriteLine(lChunk.Type + ": " + lChunk.GetSampleCount() + " samples" + (lChunk.HasTimestamp() ? ", " + lChunk.GetTimestamp().ToString("yyyy-MM-dd HH:mm:ss.fffffff") : String.Empty));
                    Action<PxgfChunk> lChunkRead = ChunkRead;
                    if (lChunkRead != null)
                    {
                        lChunkRead(lChunk);
                    }
                }
            }
            aClient.Close();
        }
        #endregion
    }
}
