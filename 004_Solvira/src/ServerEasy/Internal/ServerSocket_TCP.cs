/*
 * Serves the message protocol over plain TCP: the constructor binds a TcpListener to the given IP,
 * or to GetLocalIPAddress when the address is empty, and StartServer starts it. AcceptConnection
 * blocks for the next client and wraps it with its remote endpoint. _ClientThread runs once per
 * client, reads bytes, buffers text up to the last endOfLine delimiter and hands complete messages
 * to InvokeEventFromReceivedMessage. CloseConnection closes the socket and removes the client from
 * the server's list.
 */
using Newtonsoft.Json;
using ServerEasy.Internal;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ServerEasy.Internal
{
    internal class ServerSocket_TCP : Server
    {
        private TcpListener _server;

        public ServerSocket_TCP(string address, uint port) : base(address, port)
        {
            // IPAddress.Parse accepts only IP literals, so a host name throws here.
            IPAddress iPAddress = string.IsNullOrEmpty(_address) ? GetLocalIPAddress() : IPAddress.Parse(_address);
            Console.WriteLine("Create server at " + iPAddress + ":" + _port);

            _server = new TcpListener(iPAddress, (int)port);
        }

        protected override void StartServer()
        {
            _server.Start();
        }

        protected override SocketClientInfo AcceptConnection()
        {
            try
            {
                // Blocks until a client connects; any exception is swallowed and null is returned,
                // which the lobby loop skips.
                TcpClient clientSocket = _server.AcceptTcpClient();

                if (clientSocket.Client.RemoteEndPoint != null)
                {
                    return new SocketClientInfo_TCP(clientSocket, (IPEndPoint)clientSocket.Client.RemoteEndPoint);
                }
            }
            catch (Exception ex)
            { 

            }

            return null;
        }

        protected override void _ClientThread(SocketClientInfo socketClientInfo, CancellationToken cancellation )
        {
            Console.WriteLine("[Server] Client thread opened for  " + socketClientInfo.iPEndPoint + "...");
            // This runs outside the try block, so client info that is not TCP ends the thread with
            // an exception.
            SocketClientInfo_TCP tCPClient = socketClientInfo as SocketClientInfo_TCP ?? throw new NullReferenceException();

            byte[] buffer = new byte[BUFFER_SIZE];
            string receivedData = "";

            while (!cancellation.IsCancellationRequested && tCPClient.IsSocketOpened())
            {
                try
                {
                    int bytesRead = tCPClient.stream.Read(buffer, 0, buffer.Length);

                    // A zero-byte read means the peer closed the stream.
                    if (bytesRead <= 0)
                    {
                        CloseConnection(tCPClient);
                        break;
                    }

                    receivedData += Encoding.UTF8.GetString(buffer, 0, bytesRead);

                    // Only text up to the last delimiter is dispatched, and any partial message
                    // after it stays buffered; for example, two whole messages and half of a third
                    // pass on the first two and keep the half.
                    int end = receivedData.LastIndexOf(endOfLine);
                    if (end >= 0)
                    {
                        InvokeEventFromReceivedMessage(receivedData.Substring(0, end), tCPClient);
                        receivedData = receivedData.Substring(end + endOfLine.Length);
                    }
                    else if (receivedData.Length > BUFFER_SIZE)
                    {
                        // With no delimiter yet and more than BUFFER_SIZE characters pending, the
                        // connection is dropped instead of buffering further.
                        Console.WriteLine("TCP message exceeds " + BUFFER_SIZE + " characters, closing connection.");
                        break;
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    break;
                }
            }

            // Reached on every exit from the loop, including cancellation and read errors.
            CloseConnection(tCPClient);
            Console.WriteLine("[Server] Client " + tCPClient.iPEndPoint + " disconnected !");
            Console.WriteLine("[Server] Client thread closed for " + socketClientInfo.iPEndPoint);
        }

        protected override void CloseConnection(SocketClientInfo socketClientInfo)
        {
            // Accepts only TCP client info; base.CloseConnection then removes the client from the
            // list if it is present.
            if (!(socketClientInfo is SocketClientInfo_TCP tCPClient))
                throw new InvalidOperationException();

            tCPClient.client.Close();

            base.CloseConnection(socketClientInfo);
            Console.WriteLine("[Server] Socket closed for " + socketClientInfo.iPEndPoint);
        }
    }
}
