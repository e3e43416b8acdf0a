/*
 * Turns static methods of marked classes into remote commands and describes them as help text.
 * AutoRegisterAPI finds every marked class and registers a listener handler for each of its public
 * static methods. When a message arrives, the handler logs it and calls InvokeAPIMethod. That
 * method converts the message's string arguments to the method's parameter types and runs the call
 * on the thread pool. An APICommunication is always passed first, so the called method can answer
 * through Reply. Help uses the same reflection lookups to list command families, the commands in
 * one family, or the usage line of one command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServerEasy.Internal;
using System.Threading.Tasks;
using System.Globalization;

namespace ServerEasy.API
{
    /// <summary>
    /// Marks a class whose public static methods become commands. GetAPIClasses only finds it on a
    /// class that is both abstract and sealed, which is how C# compiles a static class, and only
    /// within the executing assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class APIClass : Attribute
    {
    }

    /// <summary>
    /// Always the first argument of an API method, so the method can answer its caller. Reply sends
    /// the answer, and replyID and createdAt are copied from the incoming message when built from a
    /// MessageInfo.
    /// </summary>
    public class APICommunication
    {
        public delegate void ReplyMethod(params string[] args);

        public ReplyMethod Reply;
        public string replyID;
        public DateTime createdAt;

        public APICommunication(ReplyMethod replyMethod, string replyID)
        {
            Reply = replyMethod;
            this.replyID = replyID;
            createdAt = DateTime.Now;
        }

        public APICommunication(MessageInfo messageInfo)
        {
            Reply = messageInfo.Reply;
            replyID = messageInfo.replyID;
            createdAt = messageInfo.createdAt;
        }

        /// <summary>
        /// Builds a new instance on every read. Its Reply prints the arguments joined by spaces to
        /// the console, and its replyID is a fresh random GUID, so it serves for calling API
        /// methods locally.
        /// </summary>
        public static APICommunication Default
        {
            get
            {
                ReplyMethod reply = (args) => Console.WriteLine(string.Join(" ", args));

                return new APICommunication(reply, Guid.NewGuid().ToString());
            }
        }
    }

    public static class APIMethods
    {
        /// <summary>
        /// Registers every public static method of every marked class under "ClassName.MethodName";
        /// for example, method Echo in class Global becomes event "Global.Echo". The first
        /// parameter is reserved for the APICommunication, so methods without parameters are
        /// skipped. listener.on uses Dictionary.Add, so a second registration under the same name
        /// throws.
        /// </summary>
        public static void AutoRegisterAPI<MInfo,APIClassType>(SocketEventListener<MInfo> listener) where MInfo : MessageInfo where APIClassType : Attribute
        {
            foreach (Type APIClass in GetAPIClasses<APIClassType>())
            {
                MethodInfo[] methods = APIClass.GetMethods(BindingFlags.Public | BindingFlags.Static);

                foreach (MethodInfo methodInfo in methods)
                {
                    List<ParameterInfo> parameters = methodInfo.GetParameters().ToList();
                    if (parameters.Count == 0) continue;
                    parameters = parameters.GetRange(1, parameters.Count - 1);
                    string name = $"{APIClass.Name}.{methodInfo.Name}";
                    listener.on(name, (messageInfo) =>
                    {
                        // The sender is shown as the client's endpoint when the message came from
                        // a client, otherwise as the literal "server".
                        string sender = (messageInfo as ClientMessageInfo)?.sender?.iPEndPoint?.ToString() ?? "server";
                        Console.WriteLine($"[API] {messageInfo.eventName} ({string.Join(" ,", messageInfo.args)}) from {sender}");
                        InvokeAPIMethod(methodInfo, messageInfo);
                    });
                }
            }
        }

        public static void AutoRegisterServerAPI<APIClassType>(SocketEventListener<ClientMessageInfo> listener) where APIClassType : Attribute
        {
            AutoRegisterAPI<ClientMessageInfo, APIClassType>(listener);
        }

        public static void AutoRegisterClientAPI<APIClassType>(SocketEventListener<ServerMessageInfo> listener) where APIClassType : Attribute
        {
            AutoRegisterAPI<ServerMessageInfo, APIClassType>(listener);
        }

        public static void Invoke<MInfo>(MInfo messageInfo, SocketEventListener<MInfo> listener) where MInfo : MessageInfo
        {
            listener.Invoke(messageInfo);
        }

        private static Type[] GetAPIClasses<TAttribute>() where TAttribute : Attribute
        {
            return Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsClass && t.IsAbstract && t.IsSealed && t.GetCustomAttribute<TAttribute>() != null)
                .ToArray();
        }

        /// <summary>
        /// The case-insensitive branch searches only marked API classes by short name. The
        /// case-sensitive branch uses Type.GetType, which expects a namespace-qualified name. A
        /// null name gives null.
        /// </summary>
        private static Type GetType(string className, bool caseSensitive = true)
        {
            if (className == null) return null;
            if (!caseSensitive)
            {
                Type[] types = GetAPIClasses<APIClass>();

                foreach (Type _type in types)
                {
                    if (_type.Name.ToLower() == className.ToLower()) return _type;
                }

                return null;
            }

            return Type.GetType(className);
        }

        /// <summary>
        /// Returns the first public static method whose name matches, ignoring case only when
        /// asked. A null type or name gives null.
        /// </summary>
        private static MethodInfo GetMethod(Type type, string methodName, bool caseSensitive = true)
        {
            if (type == null || methodName == null) return null;
            if (!caseSensitive)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);

                foreach (MethodInfo method in methods)
                {
                    if (method.Name.ToLower() == methodName.ToLower()) return method;
                }

                return null;
            }

            return type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>
        /// Slot 0 of the argument list is always a new APICommunication, and parameter i takes
        /// message argument i-1 converted from its string. Example: for Echo(APICommunication c,
        /// int x, string s = "a") with args ["5"], x becomes 5. No argument is left for s, so it
        /// takes its default "a".
        /// </summary>
        private static async void InvokeAPIMethod(MethodInfo methodInfo, MessageInfo messageInfo)
        {
            var parametersInfo = methodInfo.GetParameters();
            List<object> parameters = new List<object>() { new APICommunication(messageInfo) };

            for (int i = 1; i < parametersInfo.Length; i++)
            {
                var parameterInfo = parametersInfo[i];
                string parameterValue = messageInfo.args.Length > i - 1 ? messageInfo.args[i - 1] : null;
                // A missing argument is allowed only when the parameter has a default value;
                // otherwise the call is abandoned before anything is invoked.
                if (parameterValue == null && !parameterInfo.HasDefaultValue)
                {
                    Console.Error.WriteLine("Command error: Parameter count missmatch");
                    return;
                }

                try
                {
                    // ConvertStringToParameterType returns null only for null input, so the ??
                    // falls back to the default exactly when the argument was absent.
                    parameters.Add(ConvertStringToParameterType(parameterValue,parameterInfo.ParameterType) ?? parameterInfo.DefaultValue);
                }
                catch (System.Exception e)
                {
                    // A conversion failure is logged, and the parameter's default is used if it
                    // has one.
                    Console.Error.WriteLine(e.Message);
                    if (parameterInfo.HasDefaultValue)
                    {
                        parameters.Add(parameterInfo.DefaultValue);
                    }
                    continue;
                }
            }

            // The method runs on a thread-pool thread, and any exception it throws is logged to
            // standard error instead of reaching the listener.
            await Task.Run(() =>
            {
                try
                {
                    methodInfo.Invoke(null, parameters.ToArray());

                }
                catch (System.Exception e)
                {
                    Console.Error.WriteLine("Command error: " + e.Message);
                }
            });
        }

        /// <summary>
        /// A Nullable&lt;T&gt; target is converted to T, using invariant culture so "1.5" parses
        /// the same on every machine. An unparsable string makes Convert.ChangeType throw, and
        /// InvokeAPIMethod catches that.
        /// </summary>
        private static object ConvertStringToParameterType(string input, Type targetType)
        {
            if (input == null) return null;

            Type targetTypeNonNull = Nullable.GetUnderlyingType(targetType) ?? targetType;

            return Convert.ChangeType(input, targetTypeNonNull, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Has three levels. If no class matches the name (case-insensitively), it lists every API
        /// family except Global. If the class matches but no method does (method match is
        /// case-sensitive), it recurses once per public static method. Otherwise it returns one
        /// usage line.
        /// </summary>
        public static List<string> Help(string className = null, string methodName = null)
        {
            List<string> helpText = new List<string>();
            Type type = GetType(className, false);

            if (type == null)
            {
                helpText.Add("Available commands family :");
                Type[] types = GetAPIClasses<APIClass>();
                foreach (Type _type in types)
                {
                    if (_type.Name != "Global")
                    {
                        helpText.Add($"> {_type.Name}");
                    }
                }
                return helpText;
            }

            var method = GetMethod(type, methodName);

            if (method == null)
            {
                helpText.Add($"Available commands for {className} :");
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);
                foreach (MethodInfo _method in methods)
                {
                    helpText = helpText.Concat<string>(Help(className, _method.Name)).ToList();
                }
                return helpText;
            }

            else
            {
                var parameters = method.GetParameters().ToList();
                // The first parameter is the APICommunication and is left out of the usage line.
                if (parameters.Count > 0) parameters = parameters.GetRange(1, parameters.Count - 1);
                string command = className + " " + methodName;

                // Required parameters show as <Type name> and optional ones as [Type name =
                // default], joined by " ,"; for example "> Global Echo <Int32 x> ,[String s = a]".
                string parms = parameters.Count > 0 ? " " + string.Join(" ,", parameters.Select((pInfo) =>
                {
                    string pType = pInfo.ParameterType?.ToString() ?? "";
                    // A nullable type prints like System.Nullable`1[System.Int32]. The part inside
                    // the brackets is kept, then the namespace is dropped by the split below,
                    // giving Int32.
                    if (pType.Contains("Nullable"))
                    {
                        pType = pType.Substring(pType.IndexOf('[') + 1);
                        pType = pType.Substring(0, pType.IndexOf(']'));
                    }
                    pType = pType.Split('.').Last();
                    if (pInfo.HasDefaultValue)
                    {
                        return "[" + pType + " " + pInfo.Name + " = " + (pInfo.DefaultValue?.ToString() ?? "null") + "]";
                    }
                    return "<" + pType + " " + pInfo.Name + ">";
                })) : "";

                helpText.Add($"> {command}{parms}");
                return helpText;
            }
        }
    }
}
