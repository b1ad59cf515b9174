/*
 * Sends PXGF data over a TCP client socket as a write-only PxgfIODevice, with an optional
 * background watcher that keeps the link up. The watcher runs on its own long-running task. While
 * connected it checks every 100 ms for a closed peer, and while disconnected it tries every 2 s to
 * reconnect if AutoConnect is set. m_tLocker guards the socket shared by the watcher, senders and
 * Disconnect, and starting a watcher always stops and waits for the previous one. A failed send
 * closes the socket and reports 0 bytes.
 */
namespace rendalin.taltatro.pxgfutils
{
    using System;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using System.Globalization;
    using rendalin.taltatro.common;
    using libpxgfnet;

    public class TcpClientSocketIODevice
		: PxgfIODevice
	{
		/// <summary>
		/// These are the watcher's check periods in milliseconds: short while connected, to notice
		/// a lost link, and long while disconnected, between reconnect attempts.
		/// </summary>
		const double CONNECTED_TIMER_INTERVAL = 100.0d;
		const double DISCONNECTED_TIMER_INTERVAL = 2000.0d;

		private object m_tLocker;

		private Socket m_tSocket;

		/// <summary>
		/// Set by _Connect and _Disconnect and read by the watcher loop.
		/// </summary>
		private double m_dTaskInterval = DISCONNECTED_TIMER_INTERVAL;
		private bool m_boWatchConnection;
		private Task m_tConnectionWatchTask;

		private bool m_boAutoConnect;

		public TcpClientSocketIODevice()
		{
			m_tLocker = new object();
			Host = "localhost";
			Port = 12000;
			// Gives _StopConnectionWatch a task to wait on before any watcher has started.
			m_tConnectionWatchTask = CompletedTask.Task;
		}

		public string Host { get; set; }
		public ushort Port { get; set; }

		public bool AutoConnect
		{
			get
			{
				return m_boAutoConnect;
			}
			set
			{
				m_boAutoConnect = value;
				if (value)
				{
					_StartConnectionWatch();
				}
				else
				{
					// While connected, turning AutoConnect off keeps the watcher running, so a
					// lost link is still detected and the socket released.
					if (!IsConnected)
					{
						_StopConnectionWatch();
					}
				}
			}
		}

		public bool IsConnected
		{
			get
			{
				bool tConnected;
				lock (m_tLocker)
				{
					tConnected = false;
					try
					{
						tConnected = (null != m_tSocket) && m_tSocket.Connected;
					}
					catch
					{
					}
				}
				return tConnected;
			}
		}

		public bool Connect(uint aTimeout = 200)
		{
			// The watcher is stopped so it cannot connect at the same time as this call. It is
			// restarted after a success, or after a failure when AutoConnect wants retries.
			_StopConnectionWatch();
			bool tResult = _Connect(aTimeout);
			if (tResult || AutoConnect)
			{
				_StartConnectionWatch();
			}
			return tResult;
		}

		public void Disconnect()
		{
			_StopConnectionWatch();
			// Under the lock, so a send on another thread never sees the socket go away midway.
			lock (m_tLocker)
			{
				_Disconnect();
			}
			if (AutoConnect)
			{
				_StartConnectionWatch();
			}
		}

		private bool _Connect(uint aTimeout = 200)
		{
			if (!IsConnected)
			{
				Socket tSocket = null;
				// The field is cleared up front so IsConnected stays false until the new socket
				// has connected.
				m_tSocket = null;
				try
				{
					tSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					// DontLinger is a Windows socket option: elsewhere setting it throws.
					if (OperatingSystem.IsWindows())
						tSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, false);
					tSocket.SendTimeout = 500;
					IAsyncResult tConnectResult = tSocket.BeginConnect(Host, Port, null, null);
					// Waits at most aTimeout ms, and the socket is kept only if it then reports
					// Connected; otherwise finally closes it. For example, a server that answers
					// after 300 ms misses the default 200 ms window.
					tConnectResult.AsyncWaitHandle.WaitOne((int)aTimeout, false);
					if (tSocket.Connected)
					{
						m_tSocket = tSocket;
						m_dTaskInterval = CONNECTED_TIMER_INTERVAL;
					}
				}
				catch
				{
				}
				finally
				{
					if (!IsConnected && null != tSocket)
					{
						tSocket.Close();
					}
				}
			}
			return IsConnected;
		}

		private void _Disconnect()
		{
			if (null != m_tSocket)
			{
				// The using block disposes the socket after Close; close errors are ignored
				// because the socket is dropped anyway.
				using (m_tSocket)
				{
					try
					{
						m_tSocket.Close();
					}
					catch
					{
					}
				}
				m_tSocket = null;
			}
			m_dTaskInterval = DISCONNECTED_TIMER_INTERVAL;
		}

		private void _StartConnectionWatch()
		{
			// Stopping first ensures at most one watcher loop runs.
			_StopConnectionWatch();
			m_boWatchConnection = true;
			// On its own thread: the watcher blocks for its whole life, and a pool thread held so
			// starves the pool the connect completes on.
			m_tConnectionWatchTask = Task.Factory.StartNew(_ConnectionWatch, TaskCreationOptions.LongRunning);
		}

		private void _StopConnectionWatch()
		{
			m_boWatchConnection = false;
			try
			{
				// Blocks until the loop sees the cleared flag: about 5 ms, or longer if a connect
				// attempt is under way.
				m_tConnectionWatchTask.Wait();
			}
			catch
			{
			}
		}

		private void _ConnectionWatch()
		{
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			using EventWaitHandle tInterval = new EventWaitHandle(false, EventResetMode.AutoReset);
			Stopwatch tPollingInterval = new Stopwatch();
			tPollingInterval.Restart();
			while (m_boWatchConnection)
			{
				// The loop waits in 5 ms slices rather than one long sleep, so a cleared
				// m_boWatchConnection ends it quickly. Nothing signals the handle, so each WaitOne
				// just times out.
				if (tPollingInterval.Elapsed.TotalMilliseconds < m_dTaskInterval)
				{
					tInterval.WaitOne(5);
				}
				else
				{
					if (IsConnected)
					{
						bool tLinkLost = false;
						try
						{
							// Readable with zero bytes on peek means the peer closed; an error or
							// a socket gone meanwhile also means the link is dead.
							if(m_tSocket.Poll(0, SelectMode.SelectRead))
							{
								byte[] tPeekBuffer = new byte[1];
								if(0 == m_tSocket.Receive(tPeekBuffer, SocketFlags.Peek))
								{
									tLinkLost = true;
								}
							}
						}
						catch (SocketException)
						{
							tLinkLost = true;
						}
						catch (NullReferenceException)
						{
							tLinkLost = true;
						}
						catch (ObjectDisposedException)
						{
							tLinkLost = true;
						}

						if (tLinkLost)
						{
							lock (m_tLocker)
							{
								_Disconnect();
							}
						}
					}
					else
					{
						if (AutoConnect)
						{
							_Connect();
						}
					}
					// The stopwatch restarts after each check, so the next check comes a full
					// interval later, however long this one took.
					tPollingInterval.Restart();
				}
			}
		}

		protected override int OnRead(byte[] aBuffer, int aLength)
		{
			// This client just sends and ignores input.
			return 0;
		}

		protected override int OnWrite(byte[] aBuffer, int aLength)
		{
			bool tError = false;
			lock (m_tLocker)
			{
				if (IsConnected)
				{
					try
					{
						// Send may report fewer bytes than asked, and that count is what the base
						// device gets back.
						aLength = m_tSocket.Send(aBuffer, aLength, SocketFlags.None);
					}
					catch (SocketException)
					{
						tError = true;
					}
					catch (ObjectDisposedException)
					{
						tError = true;
					}
					if (tError)
					{
						_Disconnect();
						aLength = 0;
					}
				}
			}
			return aLength;
		}

		protected override bool OnIsValid()
		{
			return IsConnected;
		}
	}
}
