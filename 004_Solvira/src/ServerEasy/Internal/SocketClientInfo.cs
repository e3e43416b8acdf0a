/*
 * Wraps one connected client per transport, TCP or WebSocket, behind a common shape. Each holds
 * its remote endpoint and the thread serving it, reports whether it is open, and has a Send that
 * writes a MessageInfo as JSON followed by the end-of-line marker, encoded in UTF-8.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ServerEasy.Internal
{
    public abstract class SocketClientInfo
    {
        public IPEndPoint iPEndPoint;
        public Thread clientThread;

        public SocketClientInfo(IPEndPoint iPEndPoint)
        {
            this.iPEndPoint = iPEndPoint;
        }
        public abstract bool IsSocketOpened();

        public abstract void Send(MessageInfo messageInfo, CancellationToken token);
    }

    public class SocketClientInfo_TCP : SocketClientInfo
    {
        public TcpClient client;
        public NetworkStream stream;

        public SocketClientInfo_TCP(TcpClient clientSocket, IPEndPoint iPEndPoint) : base(iPEndPoint)
        {
            client = clientSocket;
            stream = clientSocket.GetStream();
        }

        public override bool IsSocketOpened()
        {
            // TcpClient.Connected reflects the state as of the last I/O operation, so a dropped
            // peer shows up only after a read or write fails.
            return client.Connected;
        }

        public override void Send(MessageInfo messageInfo, CancellationToken token)
        {
            string data = JsonConvert.SerializeObject(messageInfo);
            // Reads endOfLine from the SocketEventListener<MessageInfo> closed type. Each generic
            // instantiation has its own static copy, so every copy must hold the same marker for
            // the receiver to split messages.
            byte[] bytes = Encoding.UTF8.GetBytes(data + SocketEventListener<MessageInfo>.endOfLine);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class SocketClientInfo_WebSocket : SocketClientInfo
    {
        public WebSocket clientSocket;

        public SocketClientInfo_WebSocket(WebSocket clientSocket, IPEndPoint iPEndPoint) : base(iPEndPoint)
        {
            this.clientSocket = clientSocket;
        }

        public override bool IsSocketOpened()
        {
            return clientSocket.State == WebSocketState.Open;
        }

        public override void Send(MessageInfo messageInfo, CancellationToken token)
        {
            string data = JsonConvert.SerializeObject(messageInfo);
            byte[] bytes = Encoding.UTF8.GetBytes(data + SocketEventListener<MessageInfo>.endOfLine);
            // Sent as one complete text message. The call blocks until the send finishes or the
            // token is cancelled.
            clientSocket.SendAsync(bytes, WebSocketMessageType.Text, true, token).Wait();
        }
    }
}
