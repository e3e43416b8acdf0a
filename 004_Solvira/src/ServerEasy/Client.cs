using System;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Threading;
using System.Linq;
using ServerEasy.Internal;
using System.Threading.Tasks;

namespace ServerEasy
{
    /// <summary>
    /// Represents a client that connects to a server using a socket-based communication mechanism.
    /// </summary>
    /// <remarks>
    /// The <see cref="Client"/> class provides the basic functionality for managing socket connections and 
    /// sending or receiving messages. Derived classes specify the type of socket transport to use, such as 
    /// TCP or WebSockets. This class is designed to simplify the process of interacting with a server by 
    /// providing properties and methods for managing the client lifecycle, sending messages, and invoking 
    /// requests.
    /// </remarks>
    public class Client : SocketEventListener<ServerMessageInfo>
    {
        protected uint _serverPort;
        protected string _serverAddress = "";

        protected Thread _connectionThread;
        protected Thread _listeningThread;

        #region Inheritated methods

        protected Client() : base() { }

        protected Client(string serverAddress, uint serverPort) : this()
        {
            _serverAddress = serverAddress ?? "";
            _serverPort = serverPort;
        }

        #endregion

        /// <summary>
        /// Opens a client connection to a specified server using the specified socket type.
        /// </summary>
        /// <param name="type">The type of socket to use for the connection. Must be <see cref="SocketType.TCP"/> or <see cref="SocketType.WebSocket"/>.</param>
        /// <param name="serverAddress">The IP address or hostname of the server to connect to.</param>
        /// <param name="serverPort">The port number on which the server is listening.</param>
        /// <returns>An instance of <see cref="Client"/> representing the connection to the specified server.</returns>
        /// <exception cref="NotImplementedException">
        /// Thrown if the specified <paramref name="type"/> is not implemented by the client.
        /// </exception>
        public static Client Open(SocketType type, string serverAddress, uint serverPort) 
        {
            // Only builds the transport object; no connection is made until Connect or
            // ConnectAsync is called.
            switch (type)
            { 
                case SocketType.TCP: 
                    return new ClientSocket_TCP(serverAddress, serverPort);
                case SocketType.WebSocket: 
                    return new ClientSocket_WebSocket(serverAddress, serverPort);
                default: 
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Attempts to establish a connection to the server, with support for cancellation.
        /// </summary>
        /// <param name="cancellation">A <see cref="CancellationToken"/> used to cancel the connection attempt.</param>
        /// <remarks>
        /// This method will wait indefinitely until the connection is established or the cancellation token is triggered.
        /// </remarks>
        /// <exception cref="OperationCanceledException">Thrown if the <paramref name="cancellation"/> token is canceled before the connection is established.</exception>
        public void Connect(CancellationToken cancellation)
        {
            // Blocks the calling thread. Cancelling the token makes Wait throw
            // OperationCanceledException, and other failures arrive wrapped in an
            // AggregateException.
            ConnectAsync(cancellation).Wait(cancellation);
        }

        /// <summary>
        /// Asynchronously attempts to establish a connection to the server, with support for cancellation.
        /// </summary>
        /// <param name="cancellation">A <see cref="CancellationToken"/> that can be used to cancel the connection attempt.</param>
        /// <returns>A task that represents the asynchronous connection operation.</returns>
        /// <remarks>
        /// This method loops until the connection is successfully established or canceled.
        /// </remarks>
        public async Task ConnectAsync(CancellationToken cancellation)
        {
            // The retry loop blocks, so it runs on a thread-pool thread. If the token is already
            // cancelled, the task never starts and ends as cancelled.
            await Task.Run(() => _Connection(cancellation), cancellation);
        }

        /// <summary>
        /// Retries until IsOpened reports true or the caller's token is cancelled. The caller's
        /// token is only checked between attempts. Each attempt observes the listener's own token,
        /// so cancelling the caller's token cannot cut short an attempt in progress.
        /// </summary>
        private void _Connection(CancellationToken cancellation)
        {
            // loop until success or cancellation

            while(!IsOpened() && !cancellation.IsCancellationRequested)
            {
                try
                {
                    ConnectToServer(GetCancellationToken());

                    // Cancellation can arrive while an attempt is running. A connection that
                    // succeeds after that raises no "connected" event and starts no listening
                    // thread, and the loop still ends because IsOpened is true.
                    if (!cancellation.IsCancellationRequested && IsOpened())
                    {
                        // Raised from the connecting thread, before the listening thread is
                        // started.
                        InvokeEvent(new MessageInfo("connected"));

                        // Uses the listener-wide token, so CancelToken, called by Close or after a
                        // read error, is what ends this thread.
                        _listeningThread = new Thread(() => _ListeningThread(GetCancellationToken()));
                        _listeningThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including a malformed address, is logged and retried after
                    // 100 ms. An address that can never work therefore keeps retrying until
                    // cancellation.
                    Console.WriteLine(ex.Message);

                    Thread.Sleep(100);
                }
            }

            _connectionThread = null;
        }


        /// <summary>
        /// Closes the client connection and releases any associated resources.
        /// </summary>
        /// <remarks>
        /// This method must be overridden by derived classes to provide the specific implementation for closing the connection.
        /// Attempting to call this method on the base class will result in a <see cref="NotImplementedException"/>.
        /// </remarks>
        /// <exception cref="NotImplementedException">Thrown when the method is not implemented in the derived class.</exception>
        public virtual void Close()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the client connection is currently open.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the client connection is open; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// The base class has no implementation and always throws a <see cref="NotImplementedException"/>.
        /// Derived classes override this method to provide the necessary logic.
        /// </remarks>
        public virtual bool IsOpened()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends a message to the server or recipient.
        /// </summary>
        /// <param name="messageInfo">The <see cref="MessageInfo"/> object containing the details of the message to be sent.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to observe while waiting for the operation to complete.</param>
        /// <exception cref="NotImplementedException">The method is not implemented in the base class and must be overridden in a derived class.</exception>
        public virtual void Send(MessageInfo messageInfo, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Invokes a remote event with specified arguments, and optionally retrieves data associated with the event
        /// </summary>
        /// <param name="eventName">The name of the remote event.</param>
        /// <param name="callback">Invoked once with the reply message.</param>
        /// <param name="cancellationToken">The token observed while sending the request.</param>
        /// <param name="args">The arguments of the request.</param>
        public virtual void Get(string eventName, Action<MessageInfo> callback, CancellationToken cancellationToken, params string[] args)
        {
            // The constructor already assigns a GUID; a fresh one is set here. The server's Reply
            // sends back a message whose eventName is this replyID, so the reply is dispatched as
            // an event named after it.
            MessageInfo messageInfo = new MessageInfo(eventName, args)
            {
                replyID = Guid.NewGuid().ToString()
            };

            // Registered before sending, so a reply that arrives immediately still finds its
            // handler. If Send throws, the handler stays registered.
            once(messageInfo.replyID, (mInfo) => callback(mInfo));

            Send(messageInfo, cancellationToken);
        }

        /// <summary>
        /// Like Get, but uses on, so the handler fires for every message carrying this ID until it
        /// is removed. replyID is returned so the caller can remove it later.
        /// </summary>
        public virtual void GetMultiple(
            string eventName, CancellationToken cancellationToken,
            Action<MessageInfo> callback, out string replyID, params string[] args)
        {
            MessageInfo messageInfo = new MessageInfo(eventName, args)
            {
                replyID = Guid.NewGuid().ToString()
            };
            replyID = messageInfo.replyID;

            on(replyID, (mInfo) => callback(mInfo));

            Send(messageInfo, cancellationToken);
        }

        /// <summary>
        /// Sends a ping request to the server and executes a callback with the time duration since the last sent ping.
        /// </summary>
        /// <param name="durationCallback">An action that will be invoked with the duration of the ping request once it is received.</param>
        public void Ping(Action<TimeSpan> durationCallback)
        {
            // DateTime.Now is wall-clock time, so the result includes the server's handling time
            // and is affected by clock changes. For example, a reply received 45 ms after sending
            // yields a TimeSpan of 45 ms.
            DateTime sent = DateTime.Now;
            Get("ping", messageInfo => durationCallback(DateTime.Now - sent), GetCancellationToken());
        }

        /// <summary>
        /// Initializes a streaming session for a specified event and frequency, with a callback to handle the streaming data.
        /// </summary>
        /// <param name="eventName">The name of the event to stream data for.</param>
        /// <param name="callback">An <see cref="Action{T}"/> delegate to be invoked whenever new streaming data is received, containing a <see cref="MessageInfo"/> object.</param>
        /// <param name="frequency">The frequency at which the streaming data is requested (e.g., in Hz).</param>
        /// <returns>A unique stream ID that identifies this streaming session.</returns>
        /// <remarks>
        /// A stream ID is generated for each session to differentiate between multiple streams. Subscribe to this ID to track incoming stream data for this session.
        /// Use <see cref="StopStream(string)"/> to cancel the streaming session once data is no longer needed.
        /// </remarks>
        public string StartStream(string eventName, Action<MessageInfo> callback, int frequency)
        {
            
            // frequency in Hz
            MessageInfo messageInfo = new MessageInfo("Stream.Start", eventName, frequency.ToString());

            // Retrieve stream ID to differentiate streams
            string stream_id = messageInfo.replyID;

            // The stream ID is the GUID this request received in its constructor. The handler is
            // registered before sending so that the first stream message is not missed.
            on(stream_id, mInfo => callback(mInfo));

            // CancellationToken.None: the start request cannot be cancelled once issued.
            Send(messageInfo, CancellationToken.None);

            return stream_id;
        }

        /// <summary>
        /// Stops the stream associated with the specified ID.
        /// </summary>
        /// <param name="streamID">The unique identifier of the stream to be stopped.</param>
        /// <remarks>
        /// This method sends a "Stream.Stop" message to terminate the stream with the given ID and removes any event subscription for it.
        /// </remarks>
        public void StopStream(string streamID)
        {
            // The stop request goes out before the handler is removed, so messages already in
            // flight are still dispatched. If Send throws, the handler remains.
            Send(new MessageInfo("Stream.Stop", streamID), CancellationToken.None);

            remove(streamID);
        }

        #region Client Specific Inheritated Methods
        /// <summary>
        /// Runs on its own thread and must keep receiving until the given token is cancelled.
        /// </summary>
        protected virtual void _ListeningThread(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attempts to establish a connection to the server within the specified cancellation token's duration.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to cancel the connection attempt.</param>
        /// <exception cref="NotImplementedException">This method must be overridden in a derived class.</exception>
        protected virtual void ConnectToServer(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Invoke events methods

        /// <summary>
        /// Invokes an event based on the specified <see cref="MessageInfo"/> object.
        /// </summary>
        /// <param name="messageInfo">The <see cref="MessageInfo"/> object containing details about the event to be invoked.</param>
        /// <remarks>
        /// This method creates a <see cref="ServerMessageInfo"/> instance using the provided <see cref="MessageInfo"/> and triggers the invocation mechanism. 
        /// Use this method to handle server events or notifications in a structured manner.
        /// </remarks>
        protected void InvokeEvent(MessageInfo messageInfo)
        {
            // No receiver is attached, so calling Reply on a server event only prints the
            // arguments to the console.
            ServerMessageInfo messageInfoToInvoke = new ServerMessageInfo(null, messageInfo);
            Invoke(messageInfoToInvoke);
        }

        /// <summary>
        /// Processes a received message string, deserializing it into a <see cref="MessageInfo"/> object and invoking its associated event.
        /// </summary>
        /// <param name="received">The raw message string received from the server. It may contain one or more JSON-serialized <see cref="MessageInfo"/> objects.</param>
        /// <remarks>
        /// For each valid message in the input string, the method parses the data, attempts deserialization into a <see cref="MessageInfo"/> object, 
        /// and invokes the corresponding event. Invalid messages or deserialization errors are logged to the console.
        /// Messages are expected to be delimited by the <see cref="SocketEventListener{ServerMessageInfo}.endOfLine"/> character.
        /// </remarks>
        /// <exception cref="NullReferenceException">
        /// Thrown internally when a null object is encountered during deserialization. Exceptions are caught and logged to prevent disruption of further processing.
        /// </exception>
        protected void InvokeEventFromReceivedMessage(string received)
        {
            // Strips one trailing delimiter. Empty pieces are skipped below anyway.
            if (received.EndsWith(endOfLine))
            {
                received = received.Substring(0, received.Length - endOfLine.Length);
            }

            foreach (string data in received.Split(endOfLine))
            {
                try
                {
                    // Only pieces made entirely of spaces are skipped. Tabs or line breaks fall
                    // through and end up logged as undeserializable.
                    if (string.IsNullOrEmpty(data.Replace(" ", "")))
                        continue;

                    // Newtonsoft calls the parameterless constructor first, so a JSON object
                    // without replyID or createdAt keeps a new GUID and the local time.
                    MessageInfo messageInfo = JsonConvert.DeserializeObject<MessageInfo>(data);

                    // The JSON literal null deserializes to null; throwing sends it down the same
                    // logging path.
                    if (messageInfo == null)
                        throw new NullReferenceException();

                    InvokeEvent(messageInfo);

                }
                catch (Exception )
                {
                    // A bad piece is logged and skipped, and later pieces are still dispatched.
                    // Exceptions thrown by event handlers inside InvokeEvent also land here and
                    // are reported as deserialization failures.
                    Console.WriteLine("Can't Deserialize message : " + data);
                }
            }
        }

        #endregion
    }





}
