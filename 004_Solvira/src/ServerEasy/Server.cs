using Newtonsoft.Json;
using ServerEasy.Internal;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ServerEasy
{
    /// <summary>
    /// Represents a socket-based server capable of managing client connections and processing socket messages.
    /// </summary>
    /// <remarks>
    /// The <see cref="Server"/> class serves as an extensible base for implementing specific server models, such as TCP or WebSocket-based servers. 
    /// It provides essential functionality including socket handling, connection management, event invocation, and message processing, while leaving 
    /// protocol-specific details to derived classes. 
    /// Use <see cref="SocketType"/> to specify the desired server implementation, and create an instance of a derived class using the appropriate factory method.
    /// </remarks>
    public class Server : SocketEventListener<ClientMessageInfo>
    {
        protected uint _port;
        protected string _address = "";

        /// <summary>
        /// Clients are added by the lobby thread and removed through CloseConnection from each
        /// client's own thread.
        /// </summary>
        protected List<SocketClientInfo> _socketClientInfos = new List<SocketClientInfo>();

        private Thread _lobbyThread;

        /// <summary>
        /// Every construction writes the address and port to the settings file. Disk errors
        /// therefore surface from Server.Open.
        /// </summary>
        protected Server(string address, uint port)
        {
            _address = address ?? "";
            _port = port;

            HW_Server_Settings.Set(HW_Server_Settings.Variable.ServerAddress, _address);
            HW_Server_Settings.Set(HW_Server_Settings.Variable.ServerPort, _port.ToString());
        }

        /// <summary>
        /// Creates and opens a server instance based on the specified socket type, address, and port.
        /// </summary>
        /// <param name="type">The type of socket to use for the server. Can be either TCP or WebSocket.</param>
        /// <param name="address">The IP address or hostname to bind the server to.</param>
        /// <param name="port">The port number on which the server will listen for incoming connections.</param>
        /// <returns>A <see cref="Server"/> instance configured to listen on the specified address and port.</returns>
        /// <exception cref="NotImplementedException">Thrown if the specified <paramref name="type"/> is not implemented.</exception>
        public static Server Open(SocketType type, string address, uint port)
        {
            // Only constructs the server; Start must be called to listen.
            switch (type)
            {
                case SocketType.TCP:
                    return new ServerSocket_TCP(address, port);
                case SocketType.WebSocket:
                    return new ServerSocket_WebSocket(address, port);
                default:
                    throw new NotImplementedException();
            }
        }

        #region Server Methods
        /// <summary>
        /// Starts the server and initializes its main components, including the server-side socket interface and the lobby thread.
        /// </summary>
        /// <remarks>
        /// The method sets up the server to listen for incoming connections and begins processing new client connections in a
        /// dedicated lobby thread. Ensure that this method is invoked only once per server instance to avoid redundant operations.
        /// </remarks>
        public virtual void Start()
        {
            Console.WriteLine("[Server] Starting...");

            // The listener is started before the lobby thread exists, so AcceptConnection never
            // runs on an unstarted listener.
            StartServer();

            // Shows _address as given, which is empty when the server bound to the
            // GetLocalIPAddress fallback.
            Console.WriteLine("[Server] Started on " + _address + ":" + _port);

            // Cancelling the listener-wide token stops accepting only after the current blocking
            // accept returns.
            _lobbyThread = new Thread(() => _LobbyThread(GetCancellationToken()));

            _lobbyThread.Start();

            // Start returns immediately; connections are handled on the lobby thread.
            Console.WriteLine("[Server] Thread supposed to be started");
        }

        /// <summary>
        /// Retrieves the total number of clients currently connected to the server.
        /// </summary>
        /// <returns>An integer representing the number of connected clients.</returns>
        public int GetClientCount()
        {
            // Read without locking while other threads add and remove clients, so the count can be
            // out of date.
            return _socketClientInfos.Count;
        }

        private void _LobbyThread(CancellationToken cancellation)
        {
            try
            {
                Console.WriteLine("[Server] Lobby thread openened, listening for incoming connections...");
                while (!cancellation.IsCancellationRequested)
                {
                    SocketClientInfo client = AcceptConnection();

                    if (client != null)
                    {
                        // Added before the client thread starts, so a CloseConnection from that
                        // thread always finds it.
                        _socketClientInfos.Add(client);

                        // client is declared inside the loop, so each lambda captures its own
                        // client.
                        client.clientThread = new Thread(() => _ClientThread(client, GetCancellationToken()));
                        client.clientThread.Start();

                        // Raised after the client thread has started, so that client's first
                        // messages can be dispatched before "connected".
                        InvokeEvent(new MessageInfo("connected"), client);
                    }
                }

            }
            catch (Exception listenerEx)
            {
                // An exception from AcceptConnection or a "connected" handler ends the lobby
                // thread, and no further clients are accepted.
                Console.WriteLine("[Server] Lobby thread error: " + listenerEx.Message);
            }

            Console.WriteLine("[Server] Lobby thread closed.");

            _lobbyThread = null;
        }

        #endregion

        #region Socket Methods (inherited)

        protected virtual void _ClientThread(SocketClientInfo socketClientInfo, CancellationToken cancellation)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Initializes and starts the server-side socket to begin listening for incoming client connections.
        /// </summary>
        /// <remarks>
        /// This method should be implemented in derived classes to handle protocol-specific server initialization logic,
        /// such as setting up TCP or WebSocket listeners. Ensure that appropriate error handling and resource management
        /// are performed within this method to prevent server startup issues or resource leakage.
        /// </remarks>
        /// <exception cref="NotImplementedException">
        /// Thrown if the method is not implemented in a derived class.
        /// </exception>
        protected virtual void StartServer()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts an incoming client connection, if available, and returns a <see cref="SocketClientInfo"/> instance
        /// representing the connected client.
        /// </summary>
        /// <returns>A <see cref="SocketClientInfo"/> instance containing details about the connected client, or <c>null</c> if no connection is available.</returns>
        /// <remarks>
        /// This method is intended to handle the acceptance of new client connections. Implementations should ensure 
        /// that exceptions are gracefully handled and invalid connections are handled to prevent server-side resource leaks.
        /// If the connection cannot be accepted, the method should return <c>null</c>.
        /// </remarks>
        protected virtual SocketClientInfo AcceptConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Closes the connection for the specified socket client.
        /// </summary>
        /// <param name="socketClientInfo">Information about the socket client to close.</param>
        /// <remarks>
        /// This method should be overridden in derived classes to properly handle the termination of client connections
        /// and perform any necessary cleanup tasks.
        /// </remarks>
        protected virtual void CloseConnection(SocketClientInfo socketClientInfo)
        {
            // Tolerates repeated calls for the same client.
            if(_socketClientInfos.Contains(socketClientInfo))
                _socketClientInfos.Remove(socketClientInfo);
        }

        #endregion

        #region Invoke events methods

        /// <summary>
        /// Invokes an event based on the provided <see cref="MessageInfo"/> and originating from a specific client.
        /// </summary>
        /// <param name="messageInfo">The message information containing details about the event to be invoked.</param>
        /// <param name="socketClientInfo">The information about the client from which the event originates.</param>
        /// <remarks>
        /// This method transforms the given <see cref="MessageInfo"/> into a <see cref="ClientMessageInfo"/> object and invokes the registered event handlers.
        /// Ensure that appropriate event handlers are registered before invoking this method.
        /// </remarks>
        protected void InvokeEvent(MessageInfo messageInfo, SocketClientInfo socketClientInfo)
        {
            // Attaching the originating client lets a handler's Reply go back to that client.
            ClientMessageInfo messageInfoToInvoke = new ClientMessageInfo(socketClientInfo, messageInfo);
            Invoke(messageInfoToInvoke);
        }

        /// <summary>
        /// Processes a received message and invokes the corresponding event handler.
        /// </summary>
        /// <param name="received">The raw message string received from the socket.</param>
        /// <param name="socketClientInfo">The client associated with the received message.</param>
        /// <remarks>
        /// This method attempts to deserialize the received string into a <see cref="MessageInfo"/> object and invokes the 
        /// associated event for the provided client. Invalid or empty messages are ignored. 
        /// Any deserialization errors are logged, and the method continues processing subsequent messages.
        /// </remarks>
        /// <exception cref="NullReferenceException">
        /// Thrown if the deserialized object is null, preventing the event from being invoked.
        /// This exception is handled internally and does not propagate outside the method.
        /// </exception>
        protected void InvokeEventFromReceivedMessage(string received, SocketClientInfo socketClientInfo)
        {
            // Same parsing rules as Client.InvokeEventFromReceivedMessage. Handler exceptions are
            // caught below and logged as deserialization failures.
            if (received.EndsWith(endOfLine))
            {
                received = received.Substring(0, received.Length - endOfLine.Length);
            }

            foreach (string data in received.Split(endOfLine))
            {
                try
                {
                    if (string.IsNullOrEmpty(data.Replace(" ", "")))
                        continue;

                    MessageInfo messageInfo = JsonConvert.DeserializeObject<MessageInfo>(data);

                    if (messageInfo == null) 
                        throw new NullReferenceException();

                    InvokeEvent(messageInfo, socketClientInfo);

                }
                catch (Exception)
                {
                    Console.WriteLine("Can't Deserialize message : " + data);
                }
            }
        }

        /// <summary>
        /// Processes and forwards input from the server application by parsing the message and invoking the corresponding event.
        /// </summary>
        /// <param name="msg">The input message string to be parsed and handled. The message should follow a specified format for proper event invocation.</param>
        /// <remarks>
        /// This method parses the input message into a MessageInfo object, constructs corresponding ClientMessageInfo, and invokes the associated event.
        /// Ensure the input string adheres to the expected message format to avoid exceptions or undesired event behavior.
        /// </remarks>
        public void InvokeEventFromInput(string msg)
        {
            // Takes console-style text, for example `ping` or `say "a b"`. The resulting message
            // has no sender, so Reply prints to the console.
            MessageInfo messageInfo = MessageInfo.Parse(msg);
            ClientMessageInfo messageInfoToInvoke = new ClientMessageInfo(messageInfo.eventName, messageInfo.args);
            Invoke(messageInfoToInvoke);
        }

        #endregion
    }
}
