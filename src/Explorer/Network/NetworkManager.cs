/*
 * Runs a TCP command listener behind a single shared instance. Update, called repeatedly from
 * outside, keeps one asynchronous accept pending, and each accepted connection reads UTF-8 text
 * whose complete lines are queued as commands. Update then drains that queue on its caller's
 * thread, dispatching by first word to application setters, sync settings or the console, and
 * afterwards closes connections whose peers have finished sending. Socket callbacks run on other
 * threads, so the command list is also the lock that guards the receiver, rcon and finished lists.
 * Peers that sent recv, rcon or quit are tracked so that replies, rcon output and quit notices
 * reach the right connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using Explorer.Unique;



namespace Explorer
{
  public class NetworkManager
  {
    /// <summary>
    /// Used as the port unless SetIP supplies another before Get first builds the instance.
    /// </summary>
    public const int DEFAULT_PORT = 44555;

    // ------------------ Singleton ------------------

    private static NetworkManager instance = null;
    /// <summary>
    /// These statics are read only by the constructor, so SetIP must run before the first Get call
    /// to change where the socket binds; listenhost appears only in log messages.
    /// </summary>
    private static string listenhost = "localhost";
    private static IPAddress listen = IPAddress.Loopback;
    public static int port = DEFAULT_PORT;

    /// <summary>
    /// Creates the instance on the first call; later calls return the same object.
    /// </summary>
    public static NetworkManager Get()
    {
      if (instance == null)
      {
        instance = new NetworkManager();
      }
      return instance;
    }

    /// <summary>
    /// Builds an IPv4 TCP socket and empty lists. In the Unity editor the socket is not bound, so
    /// hasSocket stays false and Update does nothing.
    /// </summary>
    private NetworkManager()
    {
      socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      host = new IPEndPoint(listen, port);

      networkCommands = new List<string>();
      allSockets = new List<SocketState>();
      receivers = new List<SocketState>();
      rcons = new List<SocketState>();
      quitters = new List<SocketState>();

      try
      {
        if (UnityEngine.Application.isEditor)
        {
        }
        else
        {
          socket.Bind(host);
          // Allows up to 10 pending connections in the backlog.
          socket.Listen(10);
          hasSocket = true;
        }
      }
      catch (Exception e)
      {
        // A bind or listen failure is logged and leaves hasSocket false, which disables both
        // accepting and command handling in Update.
        Console.Log("Failed to listen on tcp://" + listenhost + ":" + port + ": " + e.ToString());
      }
    }

    private bool hasSocket = false;
    private Socket socket;
    private EndPoint host;
    /// <summary>
    /// Count of outstanding accepts. Update raises it and AcceptCallback lowers it, which keeps at
    /// most one accept pending; quit sets it to int.MaxValue so that no new accept starts.
    /// </summary>
    private int listeners = 0;

    /// <summary>
    /// Size in bytes of each connection's receive buffer and of each read.
    /// </summary>
    private static int MaxBuffer = 2048;
    // -------- Command Processing ---------

    private List<string> networkCommands;

    /// <summary>
    /// Per-connection state: the socket, its receive buffer, and a builder that carries an
    /// unfinished line from one read to the next.
    /// </summary>
    private class SocketState
    {
      public byte[] buffer = new byte[MaxBuffer];
      public Socket socket;
      StringBuilder builder;

      public SocketState()
      {
      }


      // Returns false if close
      public bool Update(int bytes)
      {
        bool nextRead = true;
        if (builder == null)
        {
          builder = new StringBuilder();
        }
        builder.Append(Encoding.UTF8.GetString(buffer, 0, bytes));

        string text = builder.ToString();

        // Example: leftover "Set" plus the chunk "Cache x\nrecv\nexec a" gives the parts "SetCache
        // x", "recv" and "exec a". The text does not end in a line break, so "exec a" becomes the
        // new leftover and only the first two parts are handled now. Blank lines are dropped.
        string[] parts = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 0 && !text.EndsWith("\r") && !text.EndsWith("\n"))
        {
          builder = new StringBuilder(parts[parts.Length - 1]);
          ArrayUtil<string>.RemoveLast(ref parts);
        }
        else
        {
          builder = new StringBuilder();
        }

        // The shared lock keeps these list changes from overlapping with Update and with other
        // connections' callbacks.
        lock (NetworkManager.Get().networkCommands)
        {
        // Keyword lines register this connection in the matching list once, ignoring repeats.
        // close shuts the connection and stops further reads, but the other lines from the same
        // chunk are still queued.
        foreach (string part in parts)
        {
          if (part == "recv")
          {
            if (!NetworkManager.Get().receivers.Contains(this))
            {
              NetworkManager.Get().receivers.Add(this);
            }
          }else if (part == "rcon")
          {
            if (!NetworkManager.Get().rcons.Contains(this))
            {
              NetworkManager.Get().rcons.Add(this);
            }
          }
          else if (part == "quit")
          {
            if (!NetworkManager.Get().quitters.Contains(this))
            {
              NetworkManager.Get().quitters.Add(this);
            }
          }
          else if (part == "close")
          {
            Close();
            nextRead = false;
          }
        }

          // Every line is queued, keywords included; Update skips recv, rcon and close and acts on
          // quit.
          NetworkManager.Get().networkCommands.AddRange(parts);
        }

        return nextRead;
      }

      /// <summary>
      /// Starts an asynchronous send; a failure to start is logged rather than thrown.
      /// </summary>
      public void Send(string data)
      {
        try
        {
          byte[] byteData = Encoding.UTF8.GetBytes(data);
          socket.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), socket);
        }
        catch (Exception e)
        {
          Console.Log("Failed to begin send: " + e.ToString());
        }
      }

      /// <summary>
      /// Shuts the socket down if it is still connected, then removes this connection from
      /// receivers, rcons and allSockets under the shared lock. Membership in quitters is kept.
      /// </summary>
      public void Close()
      {
        if (socket.Connected)
        {
          socket.Shutdown(SocketShutdown.Both);
          socket.Close();
        }
        lock (NetworkManager.Get().networkCommands)
        {
        if (NetworkManager.Get().receivers.Contains(this))
        {
          NetworkManager.Get().receivers.Remove(this);
        }
        if (NetworkManager.Get().rcons.Contains(this))
        {
          NetworkManager.Get().rcons.Remove(this);
        }
        if (NetworkManager.Get().allSockets.Contains(this))
        {
          NetworkManager.Get().allSockets.Remove(this);
        }
        }
        Console.Log("Socket closed!");
      }

      ~SocketState()
      {
        Console.Log("Socket destroyed!");
      }

      /// <summary>
      /// Runs on a pool thread when a connection arrives. It lowers listeners so the next Update
      /// starts another accept, completes the accept on the listening socket passed as AsyncState,
      /// and starts the first read.
      /// </summary>
      public static void AcceptCallback(IAsyncResult result)
      {
        Console.Log("Socket opened!");
        try
        {
          SocketState state = new SocketState();
          NetworkManager.Get().listeners--;
          state.socket = ((Socket)result.AsyncState).EndAccept(result);
          state.socket.BeginReceive(state.buffer, 0, MaxBuffer, 0, new AsyncCallback(ReadCallback), state);
        }
        catch (Exception e)
        {
          Console.Log("Failed to connect: " + e.ToString());
        }
      }

      /// <summary>
      /// Each completed read is fed to Update, and unless that saw close, the next read starts into
      /// the same buffer. A zero-byte read means the peer has shut its sending side.
      /// </summary>
      public static void ReadCallback(IAsyncResult result)
      {
        try
        {
          SocketState state = (SocketState)result.AsyncState;
          int bytes = state.socket.EndReceive(result);
          if (bytes > 0)
          {
            if (state.Update(bytes))
            {
              state.socket.BeginReceive(state.buffer, 0, MaxBuffer, 0, new AsyncCallback(ReadCallback), state);
            }
          }
          else
          {
            // the peer has sent all it will: close once the commands it sent have run
            lock (NetworkManager.Get().networkCommands)
            {
              NetworkManager.Get().finished.Add(state);
            }
          }
        }
        catch (Exception e)
        {
          Console.Log("Failed to receive: " + e.ToString());
        }
      }

      /// <summary>
      /// Completes a send started by Send; failures are logged.
      /// </summary>
      public static void SendCallback(IAsyncResult result)
      {
        try
        {
          ((Socket)result.AsyncState).EndSend(result);
        }
        catch (Exception e)
        {
          Console.Log("Failed to send: " + e.ToString());
        }
      }
    }

    /// <summary>
    /// Parses "address" or "address:port". Example: "any:5000" sets port 5000, fails IP parsing,
    /// matches "any" and selects IPAddress.Any, then returns true. The port changes even when the
    /// address part is rejected, and only the stored values change once the socket is already
    /// bound.
    /// </summary>
    public static bool SetIP(string IP)
    {
      if (IP == null)
      {
        return false;
      }
      string[] arr = IP.Split(':');
      int newPort;
      if (arr.Length > 1 && Int32.TryParse(arr[1], out newPort))
      {
        port = newPort;
      }
      IPAddress parsed;
      bool ret = IPAddress.TryParse(arr[0], out parsed);
      if (ret)
      {
        listen = parsed;
      }
      if (!ret)
      {
        if (arr[0].ToLower() == "any")
        {
          listen = IPAddress.Any;
          ret = true;
        }
        if (arr[0].ToLower() == "loopback")
        {
          listen = IPAddress.Loopback;
          ret = true;
        }
      }
      if (ret)
      {
        listenhost = arr[0];
      }
      
      return ret;
    }



    private bool quitting = false;
    private List<SocketState> allSockets;
    private List<SocketState> receivers;
    private List<SocketState> rcons;
    private List<SocketState> quitters;
    /// <summary>
    /// Connections whose peers stopped sending; they are closed at the end of the next Update,
    /// after their queued commands have run.
    /// </summary>
    private List<SocketState> finished = new List<SocketState>();
    /// <summary>
    /// Prunes disconnected receivers before reporting whether any remain.
    /// </summary>
    public bool hasRecievers
    {
      get
      {
        CheckReceivers();
        return receivers.Count > 0;
      }
    }

    /// <summary>
    /// Iterates over a copy taken under the lock, because Close removes entries from receivers
    /// while the loop runs.
    /// </summary>
    private void CheckReceivers()
    {
      List<SocketState> test;
      lock (networkCommands)
      {
        test = new List<SocketState>(this.receivers);
      }
      foreach (var element in test)
      {
        if (!element.socket.Connected)
        {
          global::System.Console.WriteLine("Unexpected socket close!");
          element.Close();
        }
      }
    }

    /// <summary>
    /// Does nothing unless the listening socket was bound.
    /// </summary>
    public void Update()
    {
      if (hasSocket)
      {
        // start accepting async
        if (listeners < 1)
        {
          // Keeps exactly one accept pending while listeners is below 1.
          try
          {
            socket.BeginAccept(new AsyncCallback(SocketState.AcceptCallback), socket);
            listeners++;
          }
          catch (Exception e)
          {
            Console.Log("Failed to accept on tcp://" + listenhost + ":" + port + ": " + e.Message);
          }
        }

        // handle messages
        lock (networkCommands)
        {
          foreach (string command in networkCommands)
          {
            // Example: "SetCache on disk" gives arg0 "SetCache" and arg1 "on disk", skipping the
            // name and one space. A bare "quit" gives arg1 "".
            string[] arr = command.Split(' ');
            string arg0 = command.Split(' ')[0];
            string arg1 = command.Substring(arg0.Length + (arr.Length > 1 ? 1 : 0));

            switch (arg0)
            {
              case "SetApplicationState":
                ApplicationAgent.socketApplication.SetApplicationState(arg1);
                break;

              case "SetServerUrl":
                ApplicationAgent.socketApplication.SetServerUrl(arg1);
                break;

              case "SetAnimationUrl":
                ApplicationAgent.socketApplication.SetAnimationUrl(arg1);
                break;

              case "SetSceneDefinition":
                ApplicationAgent.socketApplication.SetSceneDefinition(arg1);
                break;

              case "SetInterface":
                ApplicationAgent.socketApplication.SetInterface(arg1);
                break;

              case "SetCache":
                ApplicationAgent.socketApplication.SetCache(arg1);
                break;

              case "SetBlobStore":
                ApplicationAgent.socketApplication.SetBlob(arg1);
                break;

              case "SetLocation":
                ApplicationAgent.socketApplication.SetLocation(arg1);
                break;

              case "SetDocument":
                ApplicationAgent.socketApplication.SetDocument(arg1);
                break;

              case "SetOpenOnlyWhenReady":
                ApplicationAgent.socketApplication.SetOpenOnlyWhenReady(arg1);
                break;

              case "SetStartWithTour":
                ApplicationAgent.socketApplication.SetStartWithTour(arg1);
                break;

              case "AddDocumentGlobalVariable":
                ApplicationAgent.socketApplication.AddDocumentGlobalVariable(arg1);
                break;

              case "SetMaxDownloads":
                ApplicationAgent.socketApplication.SetMaxDownloads(arg1);
                break;

              case "SetCustomMouseMovement":
                ApplicationAgent.socketApplication.SetCustomMouseMovement();
                break;

              case "SetLookSpeed":
                ApplicationAgent.socketApplication.SetLookSpeed(arg1);
                break;

              case "SetScrollSpeed":
                ApplicationAgent.socketApplication.SetScrollSpeed(arg1);
                break;

              case "SetMinimumStarBrightness":
                ApplicationAgent.socketApplication.SetMinimumStarBrightness(arg1);
                break;

              case "SetInitialDesktopResolution":
                ApplicationAgent.socketApplication.SetInitialDesktopResolution(arg1);
                break;

              case "SetFullScreen":
                ApplicationAgent.socketApplication.SetFullScreen(arg1);
                break;

              case "SetWindowed":
                ApplicationAgent.socketApplication.SetWindowed(arg1);
                break;

              case "SetLockedFullScreen":
                ApplicationAgent.socketApplication.SetLockedFullScreen(arg1);
                break;

              case "SetCurrentBrowserAgent":
                ApplicationAgent.socketApplication.SetCurrentBrowserAgent(arg1);
                break;

              case "SetLaunchURL":
                ApplicationAgent.socketApplication.SetLaunchURL(arg1);
                break;

              case "SetData":
                break;

              case "AddSync":
                DsnSync.Get().AddSync(arg1);
                break;
              
              case "SetIP":
                SetIP(arg1);
                break;

              case "InitializationDone":
                ApplicationAgent.socketApplication.InitializationDone(arg1);
                break;

              case "exec":
                Console.Get().Remote(arg1);
                break;

              // special commands
              case "rcon":
              case "recv":
              case "close":
                break;

              // Closes the listening socket, blocks new accepts, sends a quit notice to each
              // receiver that did not send quit itself, and spins for about 5 ms before asking the
              // application to quit.
              case "quit":
                Console.Get().Write("Quitting!");
                listeners = int.MaxValue;
                socket.Close();
                foreach (SocketState receiver in receivers)
                {
                  if (!quitters.Contains(receiver))
                  {
                    receiver.Send("quit/ / \n");
                  }
                }
                float now = UnityEngine.Time.realtimeSinceStartup;
                while (UnityEngine.Time.realtimeSinceStartup < now + 0.005)
                {
                  // sleep for a bit, to ensure quit gets sent and clients have stopped remote process
                }
                UnityEngine.Application.Quit();
                break;

              // "dsn id site dish view" sets the fields in order and stops at the first missing
              // word. A view that is not an integer leaves the view index unchanged.
              case "dsn":
                if (arr.Length > 1) { DsnSync.Get()._activeSpacecraftId = arr[1]; } else { break; }
                if (arr.Length > 2) { DsnSync.Get()._activeSiteName = arr[2]; } else { break; }
                if (arr.Length > 3) { DsnSync.Get()._activeDishName = arr[3]; } else { break; }
                if (arr.Length > 4) { int viewIndex; if (Int32.TryParse(arr[4], out viewIndex)) { DsnSync.Get()._activeViewIndex = viewIndex; } } else { break; }
                break;

              // Unknown lines go to the console whole, including their first word.
              default:
                Console.Get().Remote(command);
                break;
            }
          }
          // Clearing after dispatch makes each queued command run once. Finished connections are
          // closed only after their last commands have run.
          networkCommands.Clear();
          foreach (SocketState state in finished)
          {
            state.Close();
          }
          finished.Clear();
        }
      }
    }

    /// <summary>
    /// Queues a command for the next Update, exactly as if it had arrived from a socket.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public void StuffCommand(string command)
    {
      lock (networkCommands)
      {
        networkCommands.Add(command);
      }
    }

    /// <summary>
    /// Sends the call as an "extcall/name/argument" line to every receiver. Returns true only if at
    /// least one receiver exists.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public bool ExternalCall(string name, string argument)
    {
      bool called = false;
      lock (networkCommands)
      {
        foreach (SocketState socketState in receivers)
        {
          socketState.Send("extcall/" + name + "/" + argument + "\n");
          called = true;
        }
      }
      return called;
    }

    /// <summary>
    /// Closes every tracked connection except those that asked to quit.
    /// </summary>
    public void OnQuit()
    {
      foreach(SocketState state in allSockets)
      {
        if (!quitters.Contains(state))
        {
          state.Close();
        }
      }
    }

    /// <summary>
    /// Sends the message, plus a line break, to each connection that registered with rcon.
    /// </summary>
    [EcmaScript.ExposedFunction]
    public void Rcon(string message)
    {
      lock (networkCommands)
      {
        foreach (SocketState rcon in rcons)
        {
          rcon.Send(message + '\n');
        }
      }
    }
  }
}
