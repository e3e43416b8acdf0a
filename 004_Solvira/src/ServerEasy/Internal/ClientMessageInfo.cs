using System;
using System.Linq;
using System.Threading;

namespace ServerEasy.Internal
{
    /// <summary>
    /// Represents a client-side message containing details about the event and optional arguments.
    /// </summary>
    /// <remarks>
    /// Inherits from <see cref="MessageInfo"/> and provides additional functionality for client/server communication.
    /// This class extends the base message structure by supporting sender identification and replying functionality.
    /// </remarks>
    public class ClientMessageInfo : MessageInfo
    {
        /// <summary>
        /// Null for messages built from local input, such as those created by
        /// Server.InvokeEventFromInput.
        /// </summary>
        public SocketClientInfo sender;

        public ClientMessageInfo() : base() { }
        public ClientMessageInfo(string eventName, params string[] args) : base(eventName, args) { }

        public ClientMessageInfo(SocketClientInfo sender, string eventName, params string[] args) : base(eventName, args) 
        {
            this.sender = sender;
        }
        public ClientMessageInfo(SocketClientInfo sender, MessageInfo messageInfo) : base(messageInfo)
        {
            this.sender = sender;
        }

        /// <summary>
        /// Sends a reply message to the sender with the specified arguments.
        /// </summary>
        /// <param name="args">An array of arguments to include in the reply message.</param>
        /// <remarks>
        /// If the sender is available, the reply is sent using the sender's <see cref="SocketClientInfo.Send"/> method.
        /// If the sender is not available, the message is logged to the console instead.
        /// </remarks>
        public override void Reply(params string[] args)
        {
            if (sender != null)
            {
                // The reply's eventName is this message's replyID, so the requester dispatches it
                // to the handler it registered under that ID.
                sender.Send(new MessageInfo(replyID, args), CancellationToken.None);
            }
            else
            {
                // With no sender, the arguments are written to the console joined by single
                // spaces.
                Console.WriteLine(string.Join(" ", args));
            }
        }
    }
}
