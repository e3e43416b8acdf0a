/*
 * Unity singleton that turns the communication module's connection events into device commands and
 * data streams for three platforms, whose usage is read from the current project's package data on
 * every access. Start subscribes to OnCommunicationEtablished and OnCommunicationLost before
 * calling ExternalDeviceCommunication.Start. On connection, each used device is sent a Start
 * command and gets a JSON data stream whose callback replaces that device's extended-data object.
 * On loss, all devices are marked not connected and not started, and the streams are closed. Each
 * frame, Update re-sends Start to devices that report connected but not started and raises
 * OnStarted once every Required device has started. It can also drive MotionVR from input axes.
 */
using Newtonsoft.Json;
using ServerEasy.Internal;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Solvira.Device.External.DataStructures;
using Solvira.Device.External.Platform;
using Solvira.Tools;

namespace Solvira.Device.External
{
    /// <summary>
    /// Manager object containing all the external devices instances needed for the application.
    /// </summary>
    public class ExternalDeviceManager : Singleton<ExternalDeviceManager>
    {
        /// <summary>
        /// Read from the current project each time, not cached, so a project change applies on the
        /// next read.
        /// </summary>
        public static Usage StaticVR => Projects.GetProject().packageData.forceMesurementPlatform_usage;
        public StaticVRExtendedData staticVRData => _staticVRData;
        public static Usage MotionVR => Projects.GetProject().packageData.dynamicPlatform_usage;
        public MotionVRExtendedData motionVRData => _motionVRData;

        public static Usage MotionVRPlus => Projects.GetProject().packageData.dynamicPlatform_surgeUsage;
        public MotionVRPlusExtendedData motionVRPlusData => _motionVRPlusData;

        #region Private members
        /// <summary>
        /// The three data fields are replaced whole by each stream callback; a JSON null gives a
        /// fresh default object.
        /// </summary>
        private StaticVRExtendedData _staticVRData = new StaticVRExtendedData();
        private MotionVRExtendedData _motionVRData = new MotionVRExtendedData();
        private MotionVRPlusExtendedData _motionVRPlusData = new MotionVRPlusExtendedData();
        private bool _motionVR_debug_manualControl = false;
        /// <summary>
        /// IDs of every opened stream; StopCommunicationStreams stops each one and clears the list.
        /// </summary>
        private List<string> _communicationStreamIDs = new List<string>();
        /// <summary>
        /// A non-null value means the stream is already open, so the start methods do not open a
        /// second one; the stop method resets all three to null.
        /// </summary>
        private string _communicationStream_forceplate = null;
        private string _communicationStream_dynamicPlatform = null;
        private string _communicationStream_surgePlatform = null;

        #endregion

        #region Public members

        public class UnityEventBoolTuple : UnityEvent<bool, bool> { }
        /// <summary>
        /// Arguments are (allRequiredStarted, atLeastOneStarted). It is invoked only when the first
        /// one is true.
        /// </summary>
        public static UnityEventBoolTuple OnStarted = new UnityEventBoolTuple();
        private static bool _startedCallbackSent = false;
        #endregion

        #region Unity Management
        void Start()
        {
            // Runs on the state-machine thread, because OnCommunicationLost is raised from the
            // connected state's Process. Clearing started first means StopCommunicationStreams
            // sends no Stop commands here, only closes streams.
            ExternalDeviceCommunication.OnCommunicationLost.AddListener(() =>
            {
                staticVRData.connected = false;
                staticVRData.started = false;
                motionVRData.connected = false;
                motionVRData.started = false;
                motionVRPlusData.connected = false;
                motionVRPlusData.started = false;

                StopCommunicationStreams();
            });
            ExternalDeviceCommunication.OnCommunicationEtablished.AddListener(() =>
            {
                StartCommunicationStreams();
            });
            ExternalDeviceCommunication.Start();
        }

        void Update()
        {
            // Raised at most once, because _startedCallbackSent is static and this class never
            // clears it: on the first frame where every required device has started.
            if (!_startedCallbackSent && ExternalDeviceCommunication._communicationEtablished)
            {
                // Devices that are not Required pass automatically. Example: StaticVR Required and
                // started, MotionVR Required but not started, gives false, so nothing fires and
                // the check repeats next frame.
                bool allRequiredStarted = (StaticVR != Usage.Required || staticVRData.started)
                                            && (MotionVR != Usage.Required || motionVRData.started)
                                            && (MotionVRPlus != Usage.Required || motionVRPlusData.started);

                // Counts only devices that are not NotUsed; && binds tighter than ||, so each pair
                // is tested on its own.
                bool atLeastOneStarted = StaticVR != Usage.NotUsed && staticVRData.started
                                                        || MotionVR != Usage.NotUsed && motionVRData.started
                                                        || MotionVRPlus != Usage.NotUsed && motionVRPlusData.started;

                _startedCallbackSent = allRequiredStarted;
                if (_startedCallbackSent)
                    OnStarted.Invoke(allRequiredStarted, atLeastOneStarted);
            }

            // A connected but unstarted device gets Start re-sent every frame until its streamed
            // data reports started. The stream guard keeps only one stream open.
            if (ExternalDeviceCommunication._communicationEtablished &&
                StaticVR != Usage.NotUsed &&
                Solvira.Device.External.StaticVR.IsConnected() &&
                !Solvira.Device.External.StaticVR.IsStarted())
            {
                StartCommunicationStream_StaticVR();
            }
            // MotionVR is also skipped while initialized or initializing, so Start is not re-sent
            // during its start-up.
            if (ExternalDeviceCommunication._communicationEtablished &&
                MotionVR != Usage.NotUsed &&
                Solvira.Device.External.MotionVR.IsConnected() &&
                !Solvira.Device.External.MotionVR.IsInitialized() &&
                !Solvira.Device.External.MotionVR.IsInitializing() &&
                !Solvira.Device.External.MotionVR.IsStarted())
            {
                StartCommunicationStream_MotionVR();
            }
            // MotionVRPlus is skipped while its data reports initializing.
            if (ExternalDeviceCommunication._communicationEtablished &&
                MotionVRPlus != Usage.NotUsed &&
                Solvira.Device.External.MotionVRPlus.IsConnected() &&
                !Solvira.Device.External.MotionVRPlus.IsStarted() &&
                !Solvira.Device.External.MotionVRPlus.GetData().initializing)
            {
                StartCommunicationStream_MotionVRPlus();
            }

            // Debug control: the vertical axis sets pitch, the horizontal axis sets roll, and
            // heave comes from the keys below, sent every frame while MotionVR is started.
            if (_motionVR_debug_manualControl && Solvira.Device.External.MotionVR.IsStarted())
            {
                LogicalModifiers lm = new LogicalModifiers(0, 0, 0)
                {
                    Pitch = Input.GetAxisRaw("Vertical"),
                    Roll = Input.GetAxisRaw("Horizontal")
                };

                bool up = Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.JoystickButton5);
                bool down = Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.JoystickButton4);
                // Up gives +1 and down gives -1; holding both gives 1 + (-1) = 0.
                lm.Heave = Mathf.Clamp((up ? 1 : 0) + (down ? -1 : 0), -1, 1);

                Solvira.Device.External.MotionVR.Move(lm);
            }
        }

        /// <summary>
        /// Streams are stopped before Stop cancels the thread, while the link is still up and Send
        /// can still reach the server.
        /// </summary>
        void OnApplicationQuit()
        {
            StopCommunicationStreams();
            ExternalDeviceCommunication.Stop();
        }
        #endregion

        public static bool IsCommunicationEtablished() => ExternalDeviceCommunication._communicationEtablished;

        #region Communication streams Management
        public void StartCommunicationStreams()
        {
            StartCommunicationStream_StaticVR();
            StartCommunicationStream_MotionVR();
            StartCommunicationStream_MotionVRPlus();
        }

        /// <summary>
        /// Start is sent on every call, even when the stream is already open. The stream callback
        /// takes the JSON from args[0].
        /// </summary>
        private void StartCommunicationStream_StaticVR()
        {
            if (StaticVR != Usage.NotUsed)
            {
                ExternalDeviceCommunication.Send("StaticVR.Start");

                if (_communicationStream_forceplate != null)
                    return;

                _communicationStream_forceplate = ExternalDeviceCommunication.StartDataStream("StaticVR.GetExtendedData", (MessageInfo messageInfo) =>
                {
                    string json = messageInfo.args[0];
                    _staticVRData = JsonConvert.DeserializeObject<StaticVRExtendedData>(json) ?? new StaticVRExtendedData();
                });

                _communicationStreamIDs.Add(_communicationStream_forceplate);
            }
        }

        private void StartCommunicationStream_MotionVR()
        {
            if (MotionVR != Usage.NotUsed)
            {
                ExternalDeviceCommunication.Send("MotionVR.Start");

                if (_communicationStream_dynamicPlatform != null)
                    return;

                _communicationStream_dynamicPlatform = ExternalDeviceCommunication.StartDataStream("MotionVR.GetExtendedData", (MessageInfo messageInfo) =>
                {
                    string json = messageInfo.args[0];
                    _motionVRData = JsonConvert.DeserializeObject<MotionVRExtendedData>(json) ?? new MotionVRExtendedData();
                });

                _communicationStreamIDs.Add(_communicationStream_dynamicPlatform);
            }
        }

        private void StartCommunicationStream_MotionVRPlus()
        {
            if (MotionVRPlus != Usage.NotUsed)
            {
                ExternalDeviceCommunication.Send("MotionVRPlus.Start");

                if (_communicationStream_surgePlatform != null)
                    return;

                _communicationStream_surgePlatform = ExternalDeviceCommunication.StartDataStream("MotionVRPlus.GetExtendedData", (MessageInfo messageInfo) =>
                {
                    string json = messageInfo.args[0];
                    _motionVRPlusData = JsonConvert.DeserializeObject<MotionVRPlusExtendedData>(json) ?? new MotionVRPlusExtendedData();
                });

                _communicationStreamIDs.Add(_communicationStream_surgePlatform);
            }
        }

        /// <summary>
        /// Stop is sent only to devices whose latest data says started. The stream fields are reset
        /// before the IDs are stopped, so the next start opens new streams.
        /// </summary>
        private void StopCommunicationStreams()
        {
            if (staticVRData.started)
                ExternalDeviceCommunication.Send("StaticVR.Stop");
            if (motionVRData.started)
                ExternalDeviceCommunication.Send("MotionVR.Stop");
            if (motionVRPlusData.started)
                ExternalDeviceCommunication.Send("MotionVRPlus.Stop");

            _communicationStream_forceplate = null;
            _communicationStream_dynamicPlatform = null;
            _communicationStream_surgePlatform = null;

            foreach (string streamID in _communicationStreamIDs)
                ExternalDeviceCommunication.StopDataStream(streamID);

            _communicationStreamIDs.Clear();
        }
        #endregion

        #region Api callbacks
        internal static void SendToServer(string eventName, params string[] args) => ExternalDeviceCommunication.Send(eventName, args);
        /// <summary>
        /// Does nothing when no live Instance exists; the same holds for DisableManualControl.
        /// </summary>
        internal static void EnableManualControl()
        {
            if (Instance)
                Instance._motionVR_debug_manualControl = true;
        }
        internal static void DisableManualControl()
        {
            if (Instance)
                Instance._motionVR_debug_manualControl = false;
        }
        /// <summary>
        /// Returns false when there is no Instance.
        /// </summary>
        internal static bool IsManualControlEnabled() => Instance?._motionVR_debug_manualControl ?? false;

        #endregion
    }
}
