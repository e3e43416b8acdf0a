using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerEasy.Internal
{
    /// <summary>
    /// Contains information about a specific message, including its event name, arguments, unique identifier, and creation timestamp.
    /// </summary>
    public class MessageInfo
    {
        /// <summary>
        /// Gets or sets the name of the event associated with the message.
        /// </summary>
        /// <remarks>
        /// This property typically identifies the type or action of the event within the message. It is used to differentiate message actions and to determine how the message content should be processed.
        /// </remarks>
        public string eventName { get; set; } = "";
        /// <summary>
        /// Gets or sets the arguments associated with the event or message. Each argument is represented as a string.
        /// </summary>
        public string[] args { get; set; } = new string[0];
        /// <summary>
        /// Gets or sets a unique identifier for the reply message.
        /// </summary>
        /// <remarks>
        /// This property is typically used to associate a response message with its corresponding request message.
        /// It must be set to a value that ensures uniqueness within the context of the communication exchange.
        /// </remarks>
        public string replyID { get; set; } = "";
        /// <summary>
        /// Gets or sets the timestamp indicating when the message was created.
        /// </summary>
        public DateTime createdAt { get; set; }

        /// <summary>
        /// Every new message gets a fresh GUID replyID and the local creation time.
        /// </summary>
        public MessageInfo() {
            replyID = Guid.NewGuid().ToString();
            createdAt = DateTime.Now;
        }
        public MessageInfo(string eventName, params string[] args):this()
        {
            this.eventName = eventName;
            this.args = args;
        }
        /// <summary>
        /// The args array is shared by reference with the original message, not copied.
        /// </summary>
        internal MessageInfo(MessageInfo other)
        {
            this.replyID = other.replyID;
            this.createdAt = other.createdAt;
            this.eventName = other.eventName;
            this.args = other.args;  
        }

        /// <summary>
        /// The first space-separated token is the event name. The rest is split on spaces outside
        /// double quotes, and the quote characters are dropped. For example, `say "hello world" 2`
        /// gives "say" with args ["hello world", "2"]. Repeated spaces produce empty arguments, and
        /// an unclosed quote keeps the rest as a single argument.
        /// </summary>
        public static MessageInfo Parse(string message)
        {
            string eventName = message.Split(" ")[0];
            List<string> args = new List<string>();
            // A message that is only the event name, or the name plus one space, yields no
            // arguments.
            if (message.Length >= eventName.Length +1)
            {
                string msgArgs = message.Substring(eventName.Length + 1);
                if(msgArgs.Length > 0)
                {
                    bool betweenQuotes = false;
                    // Opens the first argument; each unquoted space starts a new one.
                    args.Add("");
                    for(int i = 0; i < msgArgs.Length; i++)
                    {
                        if (msgArgs[i] == '"')
                        {
                            betweenQuotes = !betweenQuotes;
                            continue;
                        }
                        else
                        if (msgArgs[i] == ' ' && !betweenQuotes)
                        {
                            args.Add("");
                            continue;
                        }
                        args[args.Count-1] += msgArgs[i];

                    }
                }
                
            }
            return new MessageInfo(eventName, args.ToArray());
        }

        /// <summary>
        /// Sends a reply to the sender with the specified arguments.
        /// </summary>
        /// <param name="args">An array of strings representing the reply arguments to be sent.</param>
        /// <remarks>
        /// This method must be overridden in derived classes to provide a specific implementation.
        /// </remarks>
        /// <exception cref="System.NotImplementedException">
        /// Thrown if the method is not implemented in a derived class.
        /// </exception>
        public virtual void Reply(params string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
