using System.Net.Sockets;
using System;
using System.Text;
using System.Threading;
using ServerEasy.Internal;
using System.Net.WebSockets;
using Newtonsoft.Json;

namespace ServerEasy.Internal
{
    /// <summary>
    /// Represents a client for communication over WebSockets.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Client"/> class and provides specific functionality for WebSocket communication.
    /// It includes the ability to connect to a server using a WebSocket URI, send messages, and listen for incoming messages via a dedicated thread.
    /// </remarks>
    internal class ClientSocket_WebSocket : Client
    {
        private Uri _serverUri;
        private ClientWebSocket _client;

        /// <summary>
        /// _serverUri stays null here, so this instance suits an already connected socket, not
        /// ConnectToServer.
        /// </summary>
        internal ClientSocket_WebSocket(ClientWebSocket client) : base() {
            _client = client;
        }
        public ClientSocket_WebSocket(string serverAddress, uint serverPort) : base(serverAddress ?? "localhost", serverPort) 
        {
            _serverUri = new Uri($"ws://{_serverAddress}:{_serverPort}/ws");
            _client = new ClientWebSocket();
        }

        protected override void ConnectToServer(CancellationToken cancellationToken)
        {
            try
            {
                // Wait wraps failures in an AggregateException. The attempt observes the
                // listener-wide token, not the token passed to Connect.
                _client.ConnectAsync(_serverUri, cancellationToken).Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                _client = new ClientWebSocket(); // a failed ClientWebSocket is disposed and cannot connect again
                throw;
            }
        }

        public override void Send(MessageInfo messageInfo, CancellationToken cancellationToken)
        {
            string serializedMsg = JsonConvert.SerializeObject(messageInfo);
            byte[] response = Encoding.UTF8.GetBytes(serializedMsg + endOfLine);

            // Sent as one complete text frame, with endOfLine appended. The receiver frames
            // messages by that delimiter, not by WebSocket message boundaries. Blocks until the
            // send completes.
            _client.SendAsync(response, WebSocketMessageType.Text, true, cancellationToken).Wait();
        }

        /// <summary>
        /// Listens to the WebSocket connection and processes incoming messages.
        /// </summary>
        /// <param name="cancellationToken">The token that stops the listening loop.</param>
        protected override void _ListeningThread(CancellationToken cancellationToken)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            string receivedData = "";

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // GetResult rethrows the original exception rather than an AggregateException.
                    // ReceiveAsync observes the token, so CancelToken interrupts a blocked
                    // receive. A single result may hold only part of a frame, and the delimiter
                    // buffering reassembles it.
                    WebSocketReceiveResult result = _client.ReceiveAsync(buffer, cancellationToken).GetAwaiter().GetResult();

                    // Check if the connection is closed
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Console.WriteLine("TCP connection closed.");
                        // A close frame only ends the loop; the socket state is left for Close to
                        // handle.
                        break; // Exit the loop when the connection is closed
                    }
                    

                    // Convert the received bytes to a string and process the message
                    string receivedMessage = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    receivedData += receivedMessage;

                    int end = receivedData.LastIndexOf(endOfLine);
                    if (end >= 0)
                    {
                        InvokeEventFromReceivedMessage(receivedData.Substring(0, end));
                        receivedData = receivedData.Substring(end + endOfLine.Length);
                    }

                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    // Any receive error cancels the listener-wide token, which also ends this
                    // loop.
                    CancelToken();
                }
            }
        }

        /// <summary>
        /// Closes the client connection and cancels any ongoing operations.
        /// </summary>
        /// <remarks>
        /// This method ensures that the WebSocket client is properly closed by sending a close frame to the server, and it cancels any ongoing or pending operations.
        /// </remarks>
        public override void Close()
        {
            // Blocks until the close handshake finishes. CloseAsync throws, wrapped by Wait, when
            // the socket is not open, and in that case CancelToken is not reached.
            _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client closing", CancellationToken.None).Wait();
            CancelToken();
        }

        /// <summary>
        /// Determines whether the WebSocket client connection is currently open.
        /// </summary>
        /// <returns>True if the WebSocket connection is open; otherwise, false.</returns>
        public override bool IsOpened()
        {
            return _client.State == WebSocketState.Open;
        }
    }
}
