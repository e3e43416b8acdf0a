/*
 * Connects to a local Socket.IO server, identified by the project's module ID, and relays its
 * messages to static UnityEvents. Initialize builds the socket, registers one handler per event
 * name and then connects. Incoming parameters are decrypted, parsed and written through GPv3.
 * Outgoing calls read values from GPv3, serialize them as a JSON array, encrypt that text and emit
 * it only while the socket is connected. The static socket and the group_result dictionary are
 * shared by every sender.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using UnityEngine;

using SocketIOClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using System.Threading;

namespace Solvira.PatientManager
{
    public class Communication
    { 
        static public UnityEvent OnInitialization = new UnityEvent();
        static public UnityEvent OnParametersUpdate = new UnityEvent();
        
        [Serializable]
        public class UnityEventString : UnityEvent<string> { }
        /// <summary>
        /// Raised once per parameter changed by a "parameter@update" message, with that parameter's
        /// key; OnParametersUpdate follows after the whole batch.
        /// </summary>
        static public UnityEventString OnParameterUpdate = new UnityEventString();
        static public UnityEvent OnPlay = new UnityEvent();
        static public UnityEvent OnPause = new UnityEvent();
        static public UnityEvent OnStop = new UnityEvent();
        static public UnityEvent OnQuit = new UnityEvent();
        static public UnityEvent OnRecenter = new UnityEvent();

        public delegate object[] Function();

        static public string EntryPort = "3004";
        /// <summary>
        /// Built once, when the class is initialized, so assigning EntryPort later leaves this URL
        /// unchanged.
        /// </summary>
        static public string EntryPoint = "http://localhost:" + EntryPort + "/";

        protected static SocketIOClient.SocketIO socketClient;
        static private bool _communicationEtablished = false;
        /// <summary>
        /// Set to true only after the first "parameter@initialize" message has been handled;
        /// nothing in this class sets it back to false.
        /// </summary>
        static public bool CommunicationEtablished => _communicationEtablished;

        internal static async void Initialize()
        {
            SolviraPackageDebug.LogWarning("Initialize Patient manager communication");
            GPv3.Initialize(false);

            try
            {
                // Any missing link in the project/buildData chain yields null, so a missing
                // project and an empty module ID both take the error branch.
                var moduleID = Tools.Projects.GetProject()?.buildData?.moduleID;
                if(string.IsNullOrEmpty(moduleID))
                {
                    SolviraPackageDebug.LogError("Initialization failed", Tools.Projects.GetProject() == null ? "Null project" : "ModuleID not set");
                    // Thrown only to reach the catch below, which logs and returns, leaving
                    // socketClient unassigned so every sender returns early.
                    throw new NullReferenceException();
                }

                socketClient = new SocketIO(EntryPoint, new SocketIOOptions
                {
                    Query = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("moduleID", moduleID)
                    }
                });
            }
            catch (Exception e)
            {
                SolviraPackageDebug.LogError("Can't connect with the Patient manager");
                return;
            }

            socketClient.OnConnected += (sender, e) =>
            {
                SolviraPackageDebug.Log("Communication etablished", "Callback", "GPv3");
            };

            socketClient.OnAny((eventName, response) =>
            {
                SolviraPackageDebug.Log("OnAny (" + eventName + ")", response.ToString(), "Callback", "GPv3");
            });

            // Handlers are all registered before ConnectAsync, so messages that arrive as soon as
            // the connection opens already have a handler.
            socketClient.On("parameter@initialize", response =>
            {
                var content = ObtainRawResult(response);
                try
                {
                    // content[0] must be an object mapping parameter keys to values; each entry is
                    // applied on its own, so one bad value is logged and the rest still apply.
                    foreach (var param in content[0].EnumerateObject())
                    {
                        try
                        {
                            SetParameterType(param.Name, param.Value);
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // Runs even if the payload could not be read, because the outer catch only logs.
                OnInitialization.Invoke();
                _communicationEtablished = true;
            });

            socketClient.On("parameter@update", response =>
            {
                var content = ObtainRawResult(response);
                // Unlike the initialize handler, there is no outer try here, so an unreadable
                // payload ends the handler before OnParametersUpdate is raised.
                foreach (var param in content[0].EnumerateObject())
                {
                    try
                    {
                        SetParameterType(param.Name, param.Value);
                        OnParameterUpdate.Invoke(param.Name);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.ToString());
                    }
                }
                OnParametersUpdate.Invoke();
            });

            socketClient.On("action@play", response =>
            {
                OnPlay.Invoke();
            });

            socketClient.On("action@pause", response =>
            {
                OnPause.Invoke();
            });

            socketClient.On("action@stop", response =>
            {
                OnStop.Invoke();
            });

            socketClient.On("action@quit", response =>
            {
                OnQuit.Invoke();
            });

            socketClient.On("action@recenter", response =>
            {
                OnRecenter.Invoke();
            });

            await socketClient.ConnectAsync();
        }

        /// <summary>
        /// Takes the event's first argument as a string, passes it through Encryption.Decrypt,
        /// parses the result as JSON and returns its "content" property; a missing property makes
        /// GetProperty throw.
        /// </summary>
        static System.Text.Json.JsonElement ObtainRawResult(SocketIOResponse response)
        {
            var responseString = response.GetValue(0).GetString();
            var document = Encryption.Decrypt(responseString);
            var jsonElt = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(document);
            return jsonElt.GetProperty("content");
        }

        /// <summary>
        /// Calls the delegate at once and sends its array as the payload.
        /// </summary>
        public static async Task Send(string eventName, Function action) => await Send(eventName, action());

        public static async Task Send(string eventName, params object[] data)
        {
            // Serialized before the first await, so a caller's shared collection has already been
            // turned into text when control returns to it. A single dictionary argument is wrapped
            // by params, e.g. {"speed": 2} is sent as [{"speed":2}], matching the content[0] shape
            // read on receipt; with no data the message is [].
            var message = JsonConvert.SerializeObject(data);
            if (socketClient == null)
            {
                return;
            }

            if (!socketClient.Connected)
            {
                return;
            }

            await socketClient.EmitAsync(eventName, new object[] { Encryption.Encrypt(message) });
        }

        public static async void UpdateAllParameters()
        {
            await Send("parameter@update", GPv3.GetParameterTuples());
        }

        /// <summary>
        /// Blocks the calling thread, checking every 10 ms, until the send finishes. A send skipped
        /// because there is no connection still counts as finished and logs success.
        /// </summary>
        public static void UpdateAllParametersSync()
        {
            bool ended = false;
            bool error = false;
            Debug.Log("Try to send parameters");
            Task.Run(async () =>
            {
                try
                {
                    await Send("parameter@update", GPv3.GetParameterTuples());
                }
                catch(Exception e)
                {
                    error = true;
                    Debug.LogError($"Error sending parameters: {e}");
                }
                // Also reached after an error, so the wait ends on either flag.
                ended = true;
            });
            while (!ended && !error) Thread.Sleep(10);
            if (!error)
            {
                Debug.Log("Parameters sended");
            }
        }

        /// <summary>
        /// Shared by UpdateParameters, UpdateResults and AppendResults; each clears it and refills
        /// it before sending.
        /// </summary>
        protected static Dictionary<string, object> group_result = new Dictionary<string, object>();

        public static async void UpdateParameters(params string[] parametersKeys)
        {
            if (socketClient == null)
            {
                return;
            }

            if (!socketClient.Connected)
            {
                return;
            }

            group_result.Clear();
            for (int i = 0; i < parametersKeys.Length; ++i)
            {
                // A repeated key overwrites its earlier entry, so each key is sent once.
                group_result[parametersKeys[i]] = GPv3.GetParameterTuple(parametersKeys[i]).Value;
            }

            await Send("parameter@update", group_result);
        }

        public static async void UpdateAllResults()
        {
            await Send("result@update", GPv3.GetResultTuples());
        }

        /// <summary>
        /// Same blocking pattern as UpdateAllParametersSync, applied to the result tuples.
        /// </summary>
        public static void UpdateAllResultsSync()
        {
            bool ended = false;
            bool error = false;
            Debug.Log("Try to send results");
            Task.Run(async () =>
            {
                try
                {
                    await Send("result@update", GPv3.GetResultTuples());
                }
                catch (Exception e)
                {
                    error = true;
                    Debug.LogError($"Error sending results: {e}");
                }
                ended = true;
            });
            while (!ended && !error) Thread.Sleep(10);
            if (!error)
            {
                Debug.Log("Results sended");
            }
        }

        public static async void UpdateResults(params string[] resultsKeys)
        {
            if (socketClient == null)
            {
                return;
            }

            if (!socketClient.Connected)
            {
                return;
            }

            group_result.Clear();
            for (int i = 0; i < resultsKeys.Length; ++i)
            {
                group_result[resultsKeys[i]] = GPv3.GetResultTuple(resultsKeys[i]).Value;
            }

            await Send("result@update", group_result);
        }

        public static async void AppendResults(params string[] resultsKeys)
        {
            if (socketClient == null)
            {
                return;
            }

            if (!socketClient.Connected)
            {
                return;
            }

            group_result.Clear();
            for (int i = 0; i < resultsKeys.Length; ++i)
            {
                group_result[resultsKeys[i]] = GPv3.GetResultTuple(resultsKeys[i]).Value;
            }

            // Builds the same key/value payload as UpdateResults and differs only in the event
            // name.
            await Send("result@append", group_result);
        }

        public static async void ClearResults(params string[] resultsKeys)
        {
            if (socketClient == null)
            {
                return;
            }

            if (!socketClient.Connected)
            {
                return;
            }

            // Clone returns an object, so params wraps the key array as one element: clearing "a"
            // and "b" sends [["a","b"]].
            await Send("result@clear", resultsKeys.Clone());
        }

        public static async void GenerateNewSession()
        {
            await Send("action@session.generate");
        }

        public static async void SetGenerateSessionAtEnd(bool value)
        {
            // Sent as a one-element array, e.g. true becomes [true].
            await Send("action@session.generateSessionAtEnd", value);
        }

        public static async void SetDeviceSettings(Settings.DeviceSettings deviceSettings)
        {
            await Send("deviceSettings@update", deviceSettings.ToDeviceDetectorOutput());
        }

        /// <summary>
        /// Chooses the conversion from the type of the parameter's constraint, not from the JSON
        /// value. Keys with no constraint, or with a constraint type not listed here, are ignored.
        /// A JSON value of the wrong kind makes the Get call throw, which the calling handler logs.
        /// </summary>
        protected static void SetParameterType(string key, System.Text.Json.JsonElement element)
        {
            Type type = GPv3.GetParameterConstraint(key)?.GetType(); //we set parameter in function of its constraint type and not its type

            if (type == null)
            {
                return;
            }

            if (type == typeof(int))
            {
                GPv3.SetParameter<int>(key, element.GetInt32());
            }
            else if (type == typeof(float))
            {
                // GetSingle also accepts JSON integers, so a value such as 3 is stored as 3.0f.
                GPv3.SetParameter<float>(key, element.GetSingle());
            }
            else if (type == typeof(string))
            {
                GPv3.SetParameter<string>(key, element.GetString());
            }
            else if (type == typeof(bool))
            {
                GPv3.SetParameter<bool>(key, element.GetBoolean());
            }
            else if (type == typeof(object))
            {
                // Held as a Newtonsoft JToken, as params.json's defaults are, so Send writes the
                // same JSON back.
                GPv3.SetParameter<object>(key, JToken.Parse(element.GetRawText()));
            }
        }
    }
}
