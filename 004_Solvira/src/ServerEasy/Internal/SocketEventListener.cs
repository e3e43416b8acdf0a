/*
 * Dispatches incoming messages to named handlers and gives listeners a shared cancellation scheme.
 * CommonCancellable links each instance's own token source with one process-wide absolute source,
 * so cancelling either one cancels the token from GetCancellationToken. SocketEventListener keeps
 * a map from event name to handler, filled through on, once and the connection helpers. Invoke
 * then runs the catch-all "-all" handler, answers "ping" itself, and calls the handler matching
 * the event name.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using Newtonsoft.Json;
using System.Threading;

namespace ServerEasy.Internal
{
    
    public class CommonCancellable
    {
        /// <summary>
        /// Static, so one source is shared by every instance. It must be defined before an instance
        /// first asks for its token, or that instance will not be linked to it.
        /// </summary>
        protected static CancellationTokenSource _absoluteCancellationSource;

        CancellationTokenSource _cancellation = new CancellationTokenSource();
        CancellationTokenSource _commonCancellationSource;

        /// <summary>
        /// Définit le jeton d'annulation absolu pour cet objet.
        /// </summary>
        public static void DefineAbsoluteCancellationTokenSource(CancellationTokenSource source)
        {
            _absoluteCancellationSource = source;
        }

        /// <summary>
        /// Récupère le jeton d'annulation commun, combinant les sources d'annulation absolues.
        /// </summary>
        CancellationTokenSource GetCommonCancellationTokenSource()
        {
            if (_commonCancellationSource == null)
            {
                if (_absoluteCancellationSource == null)
                {
                    Console.WriteLine("Warning : Absolute cancellation source not defined");
                    _commonCancellationSource = _cancellation;
                }
                else
                {
                    _commonCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(_absoluteCancellationSource.Token, _cancellation.Token);
                }
            }
            return _commonCancellationSource;
        }

        protected CancellationToken GetCancellationToken()
        {
            return GetCommonCancellationTokenSource().Token;
        }

        /// <summary>
        /// Reflects only this instance's own source, not a cancellation of the absolute source.
        /// </summary>
        protected bool IsCancellationRequested { get => _cancellation.IsCancellationRequested; }

        public void CancelToken()
        {
            // Cancelling the own source also cancels the linked source built from it.
            _cancellation.Cancel();
        }
    }

    public class SocketEventListener<MInfo> : CommonCancellable where MInfo : MessageInfo
    {
        public const int BUFFER_SIZE = 1048576;
        public static string endOfLine = "<EOL>";

        /// <summary>
        /// Keys are event names. Dictionary.Add throws on a duplicate, so each name holds one
        /// handler until it is removed.
        /// </summary>
        public Dictionary<string, Action<MInfo>> _events = new Dictionary<string, Action<MInfo>>();

        public SocketEventListener()
        {
            // Runs one serialize/deserialize round trip of a throwaway MessageInfo and discards
            // the result.
            JsonConvert.DeserializeObject<MessageInfo>(JsonConvert.SerializeObject(new MessageInfo("Preload", new string[]{ "Json Optimisation" })));
        }

        public void on(Action<MInfo> action)
        {
            on("-all", action);
        }

        public void on(string eventName, Action action)
        {
            _events.Add(eventName, (messageInfo) => action());
        }

        public void on(string eventName, Action<MInfo> action)
        {
            _events.Add(eventName, action);
        }

        /// <summary>
        /// The wrapper removes itself before calling action, so the action can register the same
        /// name again without a duplicate-key error.
        /// </summary>
        public void once(string eventName, Action<MInfo> action)
        {
            _events.Add(eventName, (mInfo) =>
            {
                remove(eventName);
                action(mInfo);
            });
        }

        public void remove(string eventName)
        {
            _events.Remove(eventName);
        }

        public void onConnected(Action<MInfo> action)
        {
            on("connected", (messageInfo) => action(messageInfo));
        }

        public void onDisconnected(Action<MInfo> action)
        {
            on("disconnected", (messageInfo) => action(messageInfo));
        }

        /// <summary>
        /// A non-null message first goes to "-all" if present. "ping" is then answered with pong,
        /// so a handler registered as "ping" never runs; other names go to their exact-name handler
        /// or are logged as unknown. Exceptions from handlers are logged and not rethrown.
        /// </summary>
        public void Invoke(MInfo messageInfo)
        {
            try
            {
                if (messageInfo != null)
                {
                    if (_events.ContainsKey("-all"))
                    {
                        _events["-all"](messageInfo);
                    }

                    if (messageInfo.eventName == "ping")
                    {
                        Pong(messageInfo);
                    }
                    else if (_events.ContainsKey(messageInfo.eventName))
                    {
                        _events[messageInfo.eventName](messageInfo);
                    }
                    else
                    {
                        Console.WriteLine("Received unknown message: " + JsonConvert.SerializeObject(new { messageInfo.eventName, messageInfo.args }));
                    }
                }
                else
                {
                    Console.WriteLine("Received unknown message: NULL");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void Pong(MInfo messageInfo)
        {
            messageInfo.Reply("pong");
        }

        /// <summary>
        /// Returns the first IPv4 address resolved for this host's name and throws if there is
        /// none.
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
