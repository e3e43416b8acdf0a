/*
 * Serves clients over WebSocket on top of HttpListener. StartServer begins listening, and
 * AcceptConnection blocks for the next HTTP request and upgrades it. _ClientThread then reads that
 * client's frames, accumulating UTF-8 text until an end-of-line marker appears and passing the
 * completed part to InvokeEventFromReceivedMessage. Every async WebSocket call is waited on
 * synchronously, so the thread running _ClientThread stays busy for the life of the connection.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace ServerEasy.Internal
{
    internal class ServerSocket_WebSocket : Server
    {
        HttpListener _server = new HttpListener();

        public ServerSocket_WebSocket(string address, uint port) : base(address ?? "localhost", port)
        {
            _server.Prefixes.Add($"http://{_address}:{_port}/");
            Console.WriteLine("Server prefixes: " + string.Join(" ",_server.Prefixes));
        }

        protected override void StartServer()
        {
            _server.Start();
        }

        protected override SocketClientInfo AcceptConnection()
        {
            // Blocks until any HTTP request arrives. A plain HTTP request gets status 400 and
            // null; a failed upgrade is logged and also yields null.
            HttpListenerContext context = _server.GetContext();

            if (context.Request.IsWebSocketRequest)
            {
                try
                {
                    WebSocketContext wsContext = context.AcceptWebSocketAsync(null).GetAwaiter().GetResult();
                    return new SocketClientInfo_WebSocket(wsContext.WebSocket, context.Request.RemoteEndPoint);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            else
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
            }

            return null;
        }

        protected override void _ClientThread(SocketClientInfo socketClientInfo, CancellationToken cancellation)
        {
            SocketClientInfo_WebSocket client = socketClientInfo as SocketClientInfo_WebSocket;
            if (client == null)
            {
                throw new System.InvalidOperationException();
            }

            byte[] buffer = new byte[BUFFER_SIZE];
            string message = "";

            // Reading stops when the token is cancelled or the socket leaves the Open state.
            while (!cancellation.IsCancellationRequested && client.IsSocketOpened())
            {
                try
                {
                    WebSocketReceiveResult result = client.clientSocket.ReceiveAsync(buffer, cancellation).GetAwaiter().GetResult();

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Console.WriteLine("WebSocket connection closed.");
                        break;
                    }

                    message += Encoding.UTF8.GetString(buffer, 0, result.Count);

                    // Uses the last marker, so everything before it is passed on as one string and
                    // only the tail after it is kept. For example, accumulated text
                    // "a<EOL>b<EOL>c" passes "a<EOL>b" and keeps "c".
                    int end = message.LastIndexOf(endOfLine);
                    if (end >= 0)
                    {
                        InvokeEventFromReceivedMessage(message.Substring(0, end), client);
                        message = message.Substring(end + endOfLine.Length);
                    }
                    else if (message.Length > BUFFER_SIZE)
                    {
                        Console.WriteLine("WebSocket message exceeds " + BUFFER_SIZE + " characters, closing connection.");
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("WebSocket connection aborted: " + e.Message);
                }
            }

            CloseConnection(client);

            Console.WriteLine("Client " + client.iPEndPoint + " disconnected !");
        }
        
        protected override void CloseConnection(SocketClientInfo socketClientInfo)
        {
            SocketClientInfo_WebSocket socketClientInfo_WebSocket = socketClientInfo as SocketClientInfo_WebSocket;
            if (!(socketClientInfo is SocketClientInfo_WebSocket))
            {
                throw new System.InvalidOperationException();
            }

            // The closing handshake is skipped for an aborted socket. Otherwise this waits for
            // CloseAsync to finish before the base class cleanup runs.
            if (socketClientInfo_WebSocket.clientSocket.State != WebSocketState.Aborted)
                socketClientInfo_WebSocket.clientSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client closing", CancellationToken.None).Wait();
            base.CloseConnection(socketClientInfo);
        }
    }
}
