using System.Threading;

namespace ServerEasy.Internal
{
    /// <summary>
    /// Represents a specialized message structure used for server-to-client communication in socket-based connections.
    /// Extends the functionality of the <see cref="MessageInfo"/> class by including the receiver's socket client information.
    /// </summary>
    public class ServerMessageInfo : MessageInfo
    {
        /// <summary>
        /// Null for events the client raises itself through Client.InvokeEvent, so Reply on those
        /// only prints the arguments.
        /// </summary>
        public SocketClientInfo receiver;

        public ServerMessageInfo() : base() { }
        public ServerMessageInfo(string eventName, params string[] args) : base(eventName, args) { }
        public ServerMessageInfo(SocketClientInfo receiver, string eventName, params string[] args) : base(eventName, args) { 
            this.receiver = receiver;
        }
        public ServerMessageInfo(SocketClientInfo receiver, MessageInfo messageInfo) : base(messageInfo) {
            this.receiver = receiver;
        }

        public override void Reply(params string[] args)
        {
            if (receiver != null)
            {
                // The reply's eventName is the original replyID, which is how the peer routes it
                // to the waiting handler.
                receiver.Send(new MessageInfo(replyID, args), CancellationToken.None);
            }
            else
            {
                System.Console.WriteLine(string.Join(" ", args));
            }
        }
    }
}
