/*
 * Drives one force plate over its own serial port. The constructor starts a background thread that
 * configures the plate, switches on its data stream and then loops, cutting fixed 17-byte frames
 * into ticks kept in a 20-second history. Readers on other threads take the newest tick or a
 * time-interpolated one, subtract the side's baseline and turn the result into weights or a centre
 * of pressure where an even split gives zero. The _dataFlow flag is shared across threads:
 * StopDataFlow clears it, which ends the reading loop, and the thread then stops the stream and
 * closes the port.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Threading;
using Solvira.PatientManager.Settings;
using System.IO.Ports;
using UnityEngine.Diagnostics;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// This class represent a platform and all his corresponding information
    /// </summary>
    [Serializable]
    public class KFORCEPlate
    {
        #region Variables
        /// <summary>
        /// Once passed in, the port belongs to this plate; both the reading thread and Close may
        /// close it and set it to null.
        /// </summary>
        private SerialPort _serialPort;
        /// <summary> 
        /// The side of the platform
        /// </summary>
        private Side _side;
        /// <summary>
        /// Is the plate data flow active
        /// </summary>
        private bool _dataFlow;
        /// <summary>
        /// Has the plate been initialized
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// When a wake up was last sent.
        /// </summary>
        private DateTime _lastWakeUpSent;
        /// <summary>
        /// Thread variables for the dataflow.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// _previousTick and _previousDateTime carry decoding context from one frame to the next,
        /// and TickInformation's constructor updates them by reference.
        /// </summary>
        private int _previousTick;
        private SimpleSmoothing smoothingClass = new SimpleSmoothing();
        private DateTime? _previousDateTime = null;
        /// <summary>
        /// buffer is a 1024-byte scratch area for each serial read, and _receivedBytes accumulates
        /// bytes across reads until whole frames can be cut from its front.
        /// </summary>
        private Byte[] buffer = new Byte[1024];
        private List<byte> _receivedBytes = new List<byte>();
        #endregion

        #region Constructor
        public KFORCEPlate(SerialPort serialPort, Side side)
        {
            _isInitialized = false;
            _serialPort = serialPort;
            _side = side;
            _dataFlow = false;
            _lastWakeUpSent = DateTime.Now;
            // Seeding the history with the baseline gives readers a tick to work with before the
            // first frame arrives.
            smoothingClass.AddTickInformation(GetBaseline());
            // The thread starts immediately, so all configuration traffic begins right after
            // construction and runs off the caller's thread.
            _thread = new Thread(Thread);
            _thread.Start();
        }
        #endregion

        #region Thread
        private void Thread()
        {
            try
            {
                SolviraPackageDebug.Log("Thread opened", $"Port : {((_serialPort != null) ? (_serialPort.IsOpen ? _serialPort.PortName : "closed") : "null")}", StaticVR_Manager.Verbose, new string[] { $"StaticVR - {_side}" });

                // The first time, reset to default mode
                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);

                // Each command is separated by a 100 ms pause. After the stream is stopped,
                // frequencies, high-frequency mode and the protocol are set, and only then is the
                // stream started.
                System.Threading.Thread.Sleep(100);
                // The target frequency comes from the current device, which must be a
                // ForcePlateDevice_KFORCEPlates. Otherwise the cast throws, the general catch
                // below logs it and the thread proceeds to closing the port.
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_FREQUENCIES, 25, ((ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetTargetFrequency());

                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_HIGH_FREQUENCY);

                System.Threading.Thread.Sleep(100);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_SOLVIRA_PROTOCOL);

                System.Threading.Thread.Sleep(100);
                // StartDataFlow sets _dataFlow, and that flag is what keeps the loop below
                // running.
                StartDataFlow();

                _receivedBytes.Clear();
                // The loop spins without sleeping. It ends when another caller clears _dataFlow
                // through StopDataFlow or Close, or when an exception from reading escapes to the
                // outer handlers.
                while (_dataFlow)
                {
                    TickInformation tick = ReadDataFlow();
                    if (tick != null)
                    {
                        smoothingClass.AddTickInformation(tick);
                    }
                    try
                    {
                        // Once more than 30 s have passed since the last start or wake-up,
                        // START_DATAFLOW is sent again. A timeout on that write is logged unless
                        // shutting down, and the loop carries on.
                        if (_dataFlow)
                        {
                            // Send wake up signal
                            if ((DateTime.Now - _lastWakeUpSent).TotalSeconds > 30d)
                                WakeUp();

                        }
                    }
                    catch (System.TimeoutException e)
                    {
                        if (!StaticVR_Manager.IsShutdownInProgress())
                        {
                            SolviraPackageDebug.LogException($"Unexpected {e.GetType()} catched on thread", e, new string[] { $"StaticVR - {_side}" });
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
                // Thread aborts and I/O errors are reported only when no shutdown is in progress.
                // IOException is additionally always written to the Unity log, and any other
                // exception is always reported.
                if (!StaticVR_Manager.IsShutdownInProgress())
                {
                    SolviraPackageDebug.LogException($"Unexpected {e.GetType()} catched on thread", e, new string[] { $"StaticVR - {_side}" });
                }
            }
            catch (System.IO.IOException e)
            {
                Debug.LogException(e);
                if (!StaticVR_Manager.IsShutdownInProgress())
                {
                    SolviraPackageDebug.LogException($"Unexpected {e.GetType()} catched on thread", e, new string[] { $"StaticVR - {_side}" });
                }
            }
            catch (Exception e)
            {
                SolviraPackageDebug.LogException($"Unexpected {e.GetType()} catched on thread", e, new string[] { $"StaticVR - {_side}" });
            }

            // However the loop ended, an open port is stopped, flushed and closed here. Clearing
            // _thread afterwards makes IsActive return false.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                // Send a STOP_DATAFLOW command to the platform before closing the communication port
                StopDataFlow();
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
                _serialPort = null;
            }
            SolviraPackageDebug.Log("Thread closed", "", StaticVR_Manager.Verbose, new string[] { $"StaticVR - {_side}" });
            _thread = null;
        }
        #endregion

        #region Public Interface

        internal SerialPort GetSerialPort()
        {
            return _serialPort;
        }

        /// <summary>
        /// GetRawCoP uses the newest tick minus the baseline. Each axis is the share of total
        /// weight on the right or the front, mapped from 0..1 to -1..1. Example: 30 of 120 on the
        /// right gives 0.25, and 0.25 × 2 − 1 = −0.5.
        /// </summary>
        internal Vector2 GetRawCoP()
        {
            // Before the stream starts, or after it stops, the centre is reported as zero.
            if (!_dataFlow)
                return Vector2.zero;


            TickInformation data = smoothingClass.GetRawTickInformation() - GetBaseline();

            // A total below the manager's minimalWeight counts as nobody standing, and zero is
            // returned instead of a ratio.
            if (Mathf.Abs(data.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight)
                return new Vector2(0, 0);

            float x = data.GetWeight(PlatformWeightFlag.Right) / data.GetTotalWeight();
            float y = data.GetWeight(PlatformWeightFlag.Front) / data.GetTotalWeight();
            return new Vector2(x, y) * 2 - Vector2.one; ;
        }

        /// <summary>
        /// GetCoP works like GetRawCoP, but it uses the tick interpolated for the given date
        /// instead of the newest one.
        /// </summary>
        internal Vector2 GetCoP(DateTime date)
        {
            if (!_dataFlow)
                return Vector2.zero;

            TickInformation data = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();

            if (Mathf.Abs(data.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight)
                return new Vector2(0, 0);

            float x = data.GetWeight(PlatformWeightFlag.Right) / data.GetTotalWeight();
            float y = data.GetWeight(PlatformWeightFlag.Front) / data.GetTotalWeight();
            return new Vector2(x, y) * 2 - Vector2.one; ;
        }

        /// <summary>
        /// Unlike the CoP methods, GetWeight and GetRawWeight do not check _dataFlow, so they keep
        /// answering from the remaining history after the stream stops.
        /// </summary>
        internal float GetWeight(DateTime date, PlatformWeightFlag flag)
        {
            TickInformation data = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();
            if (Mathf.Abs(data.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight)
                return 0;
            return data.GetWeight(flag);
        }


        /// <summary>
        /// Returns the newest tick as received, without the baseline subtracted; Tare stores this
        /// same value.
        /// </summary>
        internal TickInformation GetRawTickInformation()
        {
            return smoothingClass.GetRawTickInformation();
        }
        internal float GetRawWeight(PlatformWeightFlag flag)
        {
            TickInformation data = smoothingClass.GetRawTickInformation() - GetBaseline();
            if (Mathf.Abs(data.GetTotalWeight()) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight)
                return 0;
            return data.GetWeight(flag);
        }

        /// <summary>
        /// Returns true until StartDataFlow has run once, so a plate still being configured counts
        /// as flowing; after that it follows _dataFlow.
        /// </summary>
        internal bool IsDataFlow()
        {
            return _dataFlow || !_isInitialized;
        }

        internal void StartDataFlow()
        {
            // Besides sending the start command, this marks the plate initialized and restarts the
            // 30 s wake-up interval.
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _dataFlow = true;
            _lastWakeUpSent = DateTime.Now;
            _isInitialized = true;
            SolviraPackageDebug.Log("Data flow started", "", StaticVR_Manager.Verbose, new string[] { $"StaticVR - {_side}" });
        }

        internal void WakeUp()
        {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _lastWakeUpSent = DateTime.Now;
        }

        internal void StopDataFlow()
        {
            // A failing stop command is swallowed so that _dataFlow is always cleared, and
            // clearing it is what ends the reading loop.
            try
            {
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
            }
            catch (Exception)
            {

            }
            _dataFlow = false;
            SolviraPackageDebug.Log("Data flow stopped", "", StaticVR_Manager.Verbose, new string[] { $"StaticVR - {_side}" });
        }

        #endregion

        #region Utility

        /// <summary>
        /// Function to read the data flow
        /// </summary>
        private TickInformation ReadDataFlow()
        {
            // Read the currents bytes received
            if (_serialPort.BytesToRead > 0)
            {
                // At most 1024 bytes are taken per call; the rest stay in the port's buffer for
                // later calls.
                int readingBufferCount = _serialPort.Read(this.buffer, 0, Mathf.Min(_serialPort.BytesToRead, this.buffer.Length));
                this._receivedBytes.AddRange(this.buffer.ToList().GetRange(0, readingBufferCount));
            }
            // Frames left from an earlier read are parsed too, one per call, even when no new
            // bytes arrived.
            if (_receivedBytes.Count >= 17)
            {


                // Find the start of the message
                while (_receivedBytes.Count >= 3)
                {
                    // Leading bytes are dropped one at a time until the list starts with 255, 255,
                    // 254 or fewer than three bytes remain. For example, 7, 255, 255, 254, … loses
                    // only the 7.
                    if (_receivedBytes[0] == 255 && _receivedBytes[1] == 255 && _receivedBytes[2] == 254)
                    {
                        break;
                    }
                    _receivedBytes.RemoveAt(0);
                }

                // If the message is complete
                while (_receivedBytes.Count >= 17 && _receivedBytes[0] == 255 && _receivedBytes[1] == 255 && _receivedBytes[2] == 254)
                {
                    // Extract all the bytes that contian the message
                    List<Byte> bytes = _receivedBytes.GetRange(0, 17);
                    // The frame is removed before parsing, so a frame that fails to parse is
                    // logged and skipped, and the loop moves on to the next one.
                    _receivedBytes.RemoveRange(0, 17);

                    try
                    {
                        // The first frame is dated from DateTime.Now, and each later frame starts
                        // from the date the previous frame's constructor left behind.
                        DateTime date = _previousDateTime.HasValue ? _previousDateTime.Value : DateTime.Now;
                        TickInformation info = new TickInformation(bytes, ref _previousTick, ref date);
                        _previousDateTime = date;

                        return info;
                    }
                    catch (Exception e)
                    {
                        SolviraPackageDebug.LogException($"Exception catched on data extraction", e, new string[] { $"StaticVR - {_side}" });
                    }
                }
            }
            // Null means no complete frame was ready on this call; the reading loop simply calls
            // again.
            return null;
        }
        /// <summary>
        /// Close stops the stream if it is flowing, then flushes and closes the port. Because
        /// StopDataFlow clears _dataFlow, the reading thread's loop ends too.
        /// </summary>
        internal void Close()
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                if (_dataFlow)
                {
                    StopDataFlow();
                }
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
            }
            // The port reference is cleared even when the port was already closed, so IsActive
            // returns false afterwards.
            _serialPort = null;
        }

        internal bool IsActive()
        {
            // A plate counts as active while its thread and port are both held and it is either
            // streaming or not yet initialized.
            return _thread != null && _serialPort != null && (_dataFlow || !_isInitialized);

        }

        private TickInformation GetBaseline()
        {
            // Baselines come from DeviceSettings.Singleton per side; a fixed tick is used when
            // those settings are absent. Any side other than Left uses the right baseline.
            switch (_side)
            {
                case Side.Left:
                    return Solvira.PatientManager.Settings.DeviceSettings.Singleton?.KFORCE?.leftBaseline ?? new TickInformation(300, 300, 300, 300);
                case Side.Right:
                default:
                    return Solvira.PatientManager.Settings.DeviceSettings.Singleton?.KFORCE?.rightBaseline ?? new TickInformation(300, 300, 300, 300);
            }
        }

        /// <summary>
        /// Tare takes the newest raw tick, with no smoothing and no baseline removed, and hands it
        /// to DeviceSettings as this side's baseline. A side that is neither Left nor Right is
        /// ignored.
        /// </summary>
        public void Tare()
        {
            switch (_side)
            {
                case Side.Left:
                    DeviceSettings.SetLeftBaseLine(smoothingClass.GetRawTickInformation());
                    break;
                case Side.Right:
                    DeviceSettings.SetRightBaseLine(smoothingClass.GetRawTickInformation());
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Class and Enum
        /// <summary>
        /// The base Smoothing stores nothing and returns empty ticks; SimpleSmoothing supplies the
        /// real behaviour.
        /// </summary>
        public class Smoothing
        {
            virtual public void AddTickInformation(TickInformation tickInformation) { }
            virtual public TickInformation GetRawTickInformation() { return new TickInformation(); }
            virtual public TickInformation GetSmoothedTickInformation(DateTime date) { return new TickInformation(); }
        }

        [Serializable]
        public class SimpleSmoothing : Smoothing
        {
            /// <summary>
            /// Ticks are kept in arrival order and shared between the reading thread and readers,
            /// so every access locks the list.
            /// </summary>
            private List<TickInformation> _tickInformations = new List<TickInformation>();

            override public void AddTickInformation(TickInformation tickInformation)
            {
                if (tickInformation == null)
                    return;
                lock (_tickInformations)
                {
                    _tickInformations.Add(tickInformation);
                    // On each add, ticks older than 20 s are dropped from the front; pruning stops
                    // at the first tick that is young enough.
                    while (_tickInformations.Count > 0 && _tickInformations[0].GetAge().TotalSeconds > 20d)
                    {
                        _tickInformations.RemoveAt(0);
                    }
                }
            }

            override public TickInformation GetRawTickInformation()
            {
                lock (_tickInformations)
                {
                    // An empty history yields a new empty tick rather than null, so callers can
                    // subtract the baseline directly.
                    if (_tickInformations.Count == 0)
                        return new TickInformation();
                    return _tickInformations[_tickInformations.Count - 1] ?? new TickInformation();
                }
            }

            override public TickInformation GetSmoothedTickInformation(DateTime date)
            {
                // The lookup targets 50 ms after the requested date.
                DateTime lookUpDate = date.AddSeconds(0.05f);
                try
                {
                    lock (_tickInformations)
                    {
                        if (_tickInformations.Count == 0)
                            return new TickInformation();

                        if (_tickInformations == null)
                        {
                            Debug.LogError("Null array");
                        }
                        else if (_tickInformations[_tickInformations.Count - 1] == null)
                        {
                            Debug.LogError("Null tick");
                        }
                        else
                        {
                            _tickInformations[_tickInformations.Count - 1].GetDate()
                            ;
                        }
                        
                        // When even the newest tick is older than the lookup date, it is returned
                        // as it is.
                        if (_tickInformations[_tickInformations.Count - 1].GetDate() < lookUpDate)
                            return _tickInformations[_tickInformations.Count - 1];


                        // Otherwise the list is walked backwards to the first tick older than the
                        // lookup date, and the result is interpolated between that tick and its
                        // successor. Example: ticks at 10.00 s and 10.10 s with a lookup of 10.05
                        // s give a lerp between them.
                        for (int n = _tickInformations.Count - 2; n >= 0; --n)
                        {
                            if (_tickInformations[n].GetDate() < lookUpDate)
                            {
                                return TickInformation.DateLerp(_tickInformations[n], _tickInformations[n + 1], lookUpDate);
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // This is reached when every tick is newer than the lookup date or an exception
                // was logged; the newest tick is returned.
                return GetRawTickInformation();
            }

        }

        public enum Side
        {
            Left,
            Right,
        }

        #endregion
    }
}
