/*
 * Sends the selected spacecraft, ground site, dish and view index to remote TCP listeners. DsnSync
 * is a lazily created singleton. Each of its script-exposed setters calls PostDsnSync, which
 * formats one line and hands it to every SyncState registered through AddSync. Each SyncState owns
 * one socket and, under a lock on itself, starts an asynchronous connect, starts a send, or only
 * stores the line as pending while a connect or send is in progress. The callbacks finish the
 * connect or send, resend any unsent remainder, then pass the latest pending line back through
 * Update, so intermediate states can be replaced before they go out while the newest one is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Explorer.Unique
{
	public class DsnSync
	{
		/// <summary>
		/// Single shared instance, created on the first call to Get; the private constructor stops
		/// other code from making more.
		/// </summary>
		private static DsnSync instance = null;
		private DsnSync()
		{
		}

		public static DsnSync Get()
		{
			if (instance == null)
			{
				instance = new DsnSync();
			}

			return instance;
		}

		[EcmaScript.ExposedMember]
		public bool isEnabled;

		/// <summary>
		/// Site coordinates are latitude then longitude in degrees, with longitude written in the
		/// 0–360 eastward range rather than as a negative number.
		/// </summary>
		[EcmaScript.ExposedMember]
		public Vector2 madridLatLon = new Vector2(40.241356f, 355.75198f);

		[EcmaScript.ExposedMember]
		public Vector2 goldstoneLatLon = new Vector2(35.24435f, 243.11046f);

		[EcmaScript.ExposedMember]
		public Vector2 canberraLatLon = new Vector2(-35.22092f, 148.98126f);
		
		// DSN Sync state
		private List<SyncState> syncSockets = new List<SyncState>();
		
		/// <summary>
		/// Per-target connection state. Update runs on the caller's thread while ConnectCallback
		/// and SendCallback run when the asynchronous socket operations complete, so all three lock
		/// on the instance before touching socket, flags, buffer or pending.
		/// </summary>
		class SyncState : System.IDisposable
		{
			public string target;
			public int port;
			private Socket socket;
			private bool connecting;
			private bool sending;
			
			/// <summary>
			/// Bytes of the message now being written and how many of them have already gone out; a
			/// partial send resumes from bufferPosition.
			/// </summary>
			private byte [] buffer;
			private int bufferPosition;
			private string pending; // the latest state, sent once the socket is free
			
			public SyncState(string target, int port)
			{
				this.target = target;
				this.port = port;
				this.socket = null;
				this.connecting = false;
				this.sending = false;
			}
			
			/// <summary>
			/// Records data as the newest state, then creates a socket if there is none. If
			/// unconnected and idle it starts a connect carrying data as the first message; if
			/// connected and idle it starts a send. If a connect or send is already running, data
			/// only stays in pending and SendCallback sends it later. Each message is the text plus
			/// a newline, UTF-8 encoded.
			/// </summary>
			public void Update(string data)
			{
				lock (this)
				{
					pending = data;
					if (socket == null)
					{
						try
						{
							Explorer.Console.Get().Write("Connecting to "+target+":"+port, false);
							// Only the socket object is made here; the connection itself is
							// started asynchronously further down.
							socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						}
						catch (System.Exception e)
						{
							Explorer.Console.Get().Write("Failed to connect to "+target+":"+port+": "+e, false);
							socket = null;
							return;
						}
					}
					if (!socket.Connected && !connecting)
					{
						// The message is encoded before connecting so ConnectCallback can send it
						// as soon as the connection completes; clearing pending marks that line as
						// taken.
						buffer = Encoding.UTF8.GetBytes(data + "\n");
						bufferPosition = 0;
						pending = null;
						connecting = true;
						socket.BeginConnect(target, port, new System.AsyncCallback(ConnectCallback), this);
					}
					else if (socket.Connected && !sending)
					{
						buffer = Encoding.UTF8.GetBytes(data + "\n");
						bufferPosition = 0;
						pending = null;
						try
						{
							sending = true;
							// sending stays true until SendCallback has written the whole buffer,
							// so later Update calls only replace pending instead of overwriting
							// buffer during a send.
							socket.BeginSend(buffer, 0, (int)buffer.Length, 0, new System.AsyncCallback(SendCallback), this);
						}
						catch (System.Exception e)
						{
							Explorer.Console.Get().Write("Failed to send sync message to "+target+": "+e, false);
							// The socket is discarded, so the next Update creates and connects a
							// new one.
							socket.Close();
							socket = null;
						}
					}
				}
			}
			
			/// <summary>
			/// Completes the connect started in Update. On failure the socket reference is cleared
			/// so the next Update starts over. On success it immediately sends buffer, which holds
			/// the line encoded when the connect began.
			/// </summary>
			private static void ConnectCallback(System.IAsyncResult ar)
			{
				SyncState state = ar.AsyncState as SyncState;
				lock (state)
				{
					try
					{
						state.socket.EndConnect(ar);
						Explorer.Console.Get().Write_R("Connected to "+state.target+":"+state.port);
					}
					catch (System.Exception e)
					{
						Explorer.Console.Get().Write_R("Failed to connect to "+state.target+":"+state.port+": "+e);
						state.socket = null;
					}
					// Cleared on both outcomes; if it stayed true, Update would never start
					// another connect.
					state.connecting = false;
					if (state.socket == null)
					{
						return;
					}
					try
					{
						state.sending = true;
						state.socket.BeginSend(state.buffer, 0, (int)state.buffer.Length, 0, new System.AsyncCallback(SendCallback), state);
					}
					catch (System.Exception e)
					{
						Explorer.Console.Get().Write_R("Failed to send sync message to "+state.target+": "+e);
						state.socket.Close();
						state.socket = null;
					}
				}
			}
			
			/// <summary>
			/// Completes one BeginSend. A write can report fewer bytes than requested, so the
			/// remainder is sent from bufferPosition. Only when the whole buffer is out is sending
			/// cleared and the newest pending line passed back through Update. Any exception clears
			/// the socket and sending.
			/// </summary>
			private static void SendCallback(System.IAsyncResult ar)
			{
				SyncState state = ar.AsyncState as SyncState;
				lock (state)
				{
					try
					{
						int bytesSent = state.socket.EndSend(ar);
						// Example: a 40-byte message with 25 bytes reported and bufferPosition 0
						// gives 25 < 40, so bufferPosition becomes 25 and the last 15 bytes are
						// sent.
						if (bytesSent + state.bufferPosition < state.buffer.Length)
						{
							state.bufferPosition += bytesSent;
							state.socket.BeginSend(state.buffer, state.bufferPosition, state.buffer.Length - state.bufferPosition, 0, new System.AsyncCallback(SendCallback), state);
						}
						else
						{
							state.sending = false;
							if (state.pending != null)
							{
								// Update runs while this lock is held; C# locks are reentrant on
								// the same thread, so its own lock(this) does not block here.
								state.Update(state.pending);
							}
						}
					}
					catch (System.Exception e)
					{
						Explorer.Console.Get().Write_R("Failed to send sync message to "+state.target+": "+e);
						state.socket = null;
						state.sending = false;
					}
				}
			}
			
			protected bool disposed = false;
			
			/// <summary>
			/// Closes a connected socket and marks the instance disposed; later calls do nothing.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
			
			// This dispose pattern taken from http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
			protected virtual void Dispose(bool disposing)
			{
				if (!this.disposed)
				{
					if (this.socket != null && this.socket.Connected)
						this.socket.Close();

					if (disposing)
					{
						this.socket = null;
					}
					disposed = true;
				}
			}
		}

		/// <summary>
		/// Assigning a backing field directly changes the value without posting, while each set of
		/// the exposed property calls PostDsnSync, even when the value is unchanged.
		/// </summary>
		public string _activeSiteName = string.Empty;
        [EcmaScript.ExposedMember]
		public string activeSiteName
		{
			get
			{
				return _activeSiteName;
			}
			set
			{
				_activeSiteName = value;
				PostDsnSync();
			}
		}
		
		public string _activeDishName = string.Empty;
		[EcmaScript.ExposedMember]
		public string activeDishName
		{
			get
			{
				return _activeDishName;
			}
			set
			{
				_activeDishName = value;
				PostDsnSync();
			}
		}
		
		public int _activeViewIndex;
		[EcmaScript.ExposedMember]
		public int activeViewIndex
		{
			get
			{
				return _activeViewIndex;
			}
			set
			{
				_activeViewIndex = value;
				PostDsnSync();
			}
		}
		
		public string _activeSpacecraftId = string.Empty;
		[EcmaScript.ExposedMember]
		public string activeSpacecraftId
		{
			get
			{
				return _activeSpacecraftId;
			}
			set
			{
				_activeSpacecraftId = value;
				PostDsnSync();
			}
		}
		
		[EcmaScript.ExposedFunction]
		public void AddSync(string host, int port)
		{
			bool permit = false;
			if (port == NetworkManager.port)
			{
				if (host.ToLower() == "localhost" || host == "127.0.0.1")
				{
					// Looping back to application state window, prohibit it
					return;
				}
				// Make sure it's not the same host.
				foreach (System.Net.IPAddress addr1 in System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()))
				{
					foreach (System.Net.IPAddress addr2 in System.Net.Dns.GetHostAddresses(host))
					{
						if (addr1.Equals(addr2))
						{
							permit = true;
						}
					}
				}
			}
			if (!permit)
			{
				Explorer.Console.Get().Write_R("Adding sync target "+host+":"+port);
				syncSockets.Add(new SyncState(host, port));
			}
			else
			{
				Explorer.Console.Get().Write_R("Ignoring sync target "+host+":"+port);
			}
		}
		
		/// <summary>
		/// Parses host[:port]: "example:1234" gives host "example" and port 1234, and text without
		/// a colon uses port 44555. A non-numeric port makes int.Parse throw. Split always returns
		/// at least one element.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void AddSync(string target)
		{
			string host = target.Split(':')[0];
			int port = (target.Split(':').Length > 1 ? int.Parse(target.Split(':')[1]) : 44555);
			if (host != null)
			{
				AddSync(host, port);
			}
		}
		
		[EcmaScript.ExposedFunction]
		public void PostDsnSync()
		{
			foreach (SyncState sync in syncSockets)
			{
				// Fields are separated by single spaces: values "A", "B", "C" and 2 give "dsn A B
				// C 2". Empty strings leave adjacent spaces.
				sync.Update("dsn " + activeSpacecraftId + " " + activeSiteName + " " + activeDishName + " " + activeViewIndex);
			}
		}
    }
}
