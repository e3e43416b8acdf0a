using System.Net.Sockets;
using System.Net;
using System;
using System.Text;
using System.Threading;
using ServerEasy.Internal;
using System.Net.WebSockets;
using Newtonsoft.Json;

namespace ServerEasy.Internal
{
    /// <summary>
    /// Represents a TCP-based client used for communicating with a server.
    /// </summary>
    /// <remarks>
    /// The <see cref="ClientSocket_TCP"/> class extends the <see cref="Client"/> base class and provides functionality
    /// specific to a TCP protocol implementation, including connection management, message transmission, and data reception.
    /// It uses a standard TCP client internally for socket communication.
    /// </remarks>
    internal class ClientSocket_TCP : Client
    {
        private TcpClient _client;
        private NetworkStream _stream;

        #region Client Methods
        /// <summary>
        /// Wraps an already accepted TcpClient. The stream is taken only if the client is
        /// connected; otherwise _stream stays null and Send throws.
        /// </summary>
        internal ClientSocket_TCP(TcpClient client) : base()
        {
            _client = client;

            try
            {
                if (_client.Connected)
                    _stream = _client.GetStream();
            }
            catch (Exception )
            {
                _stream = null;
            }
        }
        /// <summary>
        /// A new TcpClient is never connected yet, so _stream stays null until ConnectToServer
        /// succeeds.
        /// </summary>
        public ClientSocket_TCP(string serverAddress, uint serverPort) : base(serverAddress, serverPort)
        {
            _client = new TcpClient();

            try
            {
                if (_client.Connected)
                    _stream = _client.GetStream();
            }
            catch (Exception )
            {
                _stream = null;
            }
        }
        #endregion

        protected override void ConnectToServer(CancellationToken cancellationToken)
        {
            try
            {
                // An empty address falls back to GetLocalIPAddress. IPAddress.Parse accepts only
                // IP literals, so a hostname throws FormatException, which _Connection logs and
                // retries.
                IPAddress address = string.IsNullOrEmpty(_serverAddress) ? GetLocalIPAddress() : IPAddress.Parse(_serverAddress);
                Console.WriteLine("Trying to reach server " + address + ":" + _serverPort);
                // The uint-to-int cast is unchecked. Values above int.MaxValue become negative,
                // and Connect rejects any port outside 0–65535 with ArgumentOutOfRangeException.
                _client.Connect(address, (int)_serverPort);

                if (_client.Connected)
                    _stream = _client.GetStream();

            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace for _Connection's handler.
                throw;
            }
        }
        /// <summary>
        /// Sends a message through the TCP connection with the specified <see cref="MessageInfo"/>.
        /// </summary>
        /// <param name="messageInfo">The message information containing the command and arguments to send.</param>
        /// <remarks>
        /// This method serializes the provided <see cref="MessageInfo"/> using JSON and sends it over the TCP stream.
        /// The cancellation token is not used.
        /// </remarks>
        /// <exception cref="NullReferenceException">Thrown if the connection has no stream.</exception>
        public override void Send(MessageInfo messageInfo, CancellationToken cancellationToken)
        {
            // Each message is JSON followed by endOfLine. The receiver splits on that delimiter,
            // so it must match on both ends. The cancellation token is ignored and Write blocks.
            string serializedMsg = JsonConvert.SerializeObject(messageInfo);

            byte[] response = Encoding.UTF8.GetBytes(serializedMsg + endOfLine);

            if (_stream == null)
                throw new NullReferenceException();

            _stream.Write(response, 0, response.Length);
        }
        protected override void _ListeningThread(CancellationToken cancellationToken)
        {
            byte[] buffer = new byte[BUFFER_SIZE];

            if (_stream == null)
                throw new NullReferenceException();

            string receivedData = "";
            
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (_stream == null) 
                        throw new NullReferenceException("Invalid NetworkStream");

                    // Read blocks, so the token is only checked after data or an error arrives.
                    // Close disposes the stream, which makes this Read throw and lets the loop
                    // end.
                    int bytesRead = _stream.Read(buffer, 0, buffer.Length);

                    // Check if the connection is closed (no data received)
                    if (bytesRead <= 0)
                    {
                        Console.WriteLine("TCP connection closed.");
                        // Zero bytes means the remote side closed. The loop exits without
                        // cancelling the token or closing the client.
                        break; // Exit the loop if no data is received
                    }

                    // Convert the received bytes to a string and process the message
                    string receivedMessage = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                    receivedData += receivedMessage;

                    // Everything up to the last delimiter is handed over in one batch and the tail
                    // is kept for the next read. For example, "A<eol>B<eol>C" processes "A<eol>B"
                    // and keeps "C".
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
                    // Any read error cancels the listener-wide token, which also ends this loop.
                    // The socket itself is left open.
                    CancelToken();
                }
            }
        }

        /// <summary>
        /// Closes the client connection, release associated resources, and cancels the ongoing operations.
        /// </summary>
        public override void Close()
        {
            // The stream is disposed first so that a blocked Read in the listening thread throws
            // and exits.
            _stream?.Dispose();
            _client.Close();
            CancelToken();
        }

        /// <summary>
        /// Determines whether the client connection is currently open.
        /// </summary>
        /// <returns>True if the connection is open; otherwise, false.</returns>
        public override bool IsOpened()
        {
            // TcpClient.Connected reflects the last socket operation, not the live state of the
            // peer.
            return _client.Connected;
        }
    }
}
