/*
 * Force plate device for a pair of KFORCE plates, each a KFORCEPlate built on its own serial port.
 * Activate creates a state machine starting in the research state, and Update advances it each
 * frame. Internal helpers open, replace and close the plates, write byte commands to a serial
 * port, and refresh cached CoP values that the public getters read. GetCoPFromKFORCEPlates builds
 * four CoPs: a raw one from unsmoothed readings, a smoothed one from time-based readings, and two
 * flexible-mode ones averaged over recent history. The getters scale most of them by a per-axis
 * coefficient. Weight getters return zero unless the state is Running.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_KFORCEPlates : ForcePlateDevice_Base
    {
        public const string KFORCEPlateL = "KFORCEPlateL";      // Reference string to the left plate.
        public const string KFORCEPlateR = "KFORCEPlateR";      // Reference string to the right plate.

        /// <summary>
        /// Null until a plate is initialised; the getters reset it to null once the plate reports
        /// inactive.
        /// </summary>
        protected KFORCEPlate _leftPlatform;                    // Left platform.
        protected KFORCEPlate _rightPlatform;                   // Right platform.

        protected Vector2 _rawCoP;                              // CoP calculated from probes of both platform.
        protected Vector2 _smoothedCoP;                         // CoP calculated from smoothed probes of both platform.
        protected Vector2 _flexibleModeCoP;                     // CoP with Flexible mode enable.
        protected Vector2 _oldFlexibleModeCoP;                  // CoP with Flexible mode enable (old computation).

        /// <summary>
        /// Created on the first CoP update with a 500 ms window and fed every smoothed CoP from
        /// then on.
        /// </summary>
        protected Solvira.Math.SpecialStructures.TimeScaledAverage<Vector2> _flexibleModeCoPAverage;

        /// <summary>
        /// Per-axis gain used by GetCoP and the flexible-mode getters; Initialize loads it from
        /// project settings, falling back to (1.340599, 1.512605).
        /// </summary>
        internal Vector2 coefficient = Vector2.one;
        protected int _targetFrequency = 75;


        /// <summary>
        /// Null when the manager's current device is another type, since the cast uses as.
        /// </summary>
        public static ForcePlateDevice_KFORCEPlates Current
        {
            get
            {
                return StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
            }
        }


        /// <summary>
        /// Geometry falls back to size (215,360) and space (277,0) when any link of the project
        /// settings chain is null.
        /// </summary>
        public override void Start()
        {
            base.Start();

            _platformModelSettings.platformSize = Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSize ?? new Vector2(215, 360);
            _platformModelSettings.platformSpace = Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSpace ?? new Vector2(277, 0);
        }


        /// <summary>
        /// The geometry load repeats Start's because base.Initialize replaces the settings object;
        /// both plate references are then cleared.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _platformModelSettings.platformSize = Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSize ?? new Vector2(215, 360);
            _platformModelSettings.platformSpace = Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.platformSpace ?? new Vector2(277, 0);

            coefficient = Tools.Projects.GetProject()?.PackageData?.staticVR_staticVRSettings?.coefficent ?? new Vector2(1.340599f, 1.512605f);

            _leftPlatform = null;
            _rightPlatform = null;
        }


        /// <summary>
        /// One state machine step per frame, skipped when usage is NotApplicable or before Activate
        /// or Initialize has created a machine.
        /// </summary>
        public override void Update()
        {
            // Skip if no device is found.
            if (StaticVR_Manager.Instance.usage == Usage.NotApplicable || _stateMachine == null)
                return;

            _stateMachine.Process();
        }


        /// <summary>
        /// A new machine in the research state is built when none exists or the manager reports no
        /// device found; while a device is found, the current machine is kept.
        /// </summary>
        public override void Activate()
        {
            SolviraPackageDebug.Log("Activate device", "KFORCE Plates", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            if (_stateMachine == null || !StaticVR_Manager.IsFound())
                _stateMachine = new Utility.StateMachine(new StaticVRState_Research());
        }


        /// <summary>
        /// Goes through the getters, so a plate that has turned inactive is closed and skipped
        /// instead of tared.
        /// </summary>
        public override void Tare()
        {
            // Initialuze Left plate.
            KFORCEPlate leftPlate = GetLeftPlatform();
            if (leftPlate != null)
                leftPlate.Tare();

            // Initialize Right plate.
            KFORCEPlate rightPlate = GetRightPlatform();
            if (rightPlate != null)
                rightPlate.Tare();
        }


        public override State GetState()
        {
            return base.GetState();
        }


        /// <summary>
        /// Smoothed CoP scaled per axis; (0.5,0.5) with the default coefficient gives about
        /// (0.670,0.756).
        /// </summary>
        public override Vector2 GetCoP()
        {
            return new Vector2(_smoothedCoP.x * coefficient.x, _smoothedCoP.y * coefficient.y);
        }


        /// <summary>
        /// Uses the smoothed CoP without the coefficient, converted to the units of platformSize.
        /// </summary>
        public override Vector2 GetRealCoP()
        {
            return RealCoP(_smoothedCoP);
        }


        public override float GetWeight()
        {
            // Skip if device isn't running.
            if (GetState() != State.Running)
                return 0;

            // Compute total weight.
            return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
        }


        public virtual void SetTargetFrequency(int targetFrequency)
        {
            _targetFrequency = 75;
        }

        public int GetTargetFrequency()
        {
            return _targetFrequency;
        }

        /// <summary>
        /// Time-based reading at DateTime.Now; 0 when the plate is missing or has just been closed
        /// for inactivity.
        /// </summary>
        public float GetLeftPlatformWeight(PlatformWeightFlag flag)
        {
            // Get left platform...
            KFORCEPlate leftPlatform = GetLeftPlatform();

            // ... and weight.
            if (leftPlatform != null)
                return leftPlatform.GetWeight(DateTime.Now, flag);

            // Otherwise return 0.
            else
                return 0f;
        }

        /// <summary>
        /// Zero when no active left plate is held, which ComputeCoP then weighs by that plate's
        /// weight.
        /// </summary>
        public Vector2 GetLeftPlatformCoP()
        {
            // Get left platform...
            KFORCEPlate leftPlatform = GetLeftPlatform();

            // ... and CoP.
            if (leftPlatform != null)
                return leftPlatform.GetCoP(DateTime.Now);

            // Otherwise return 0.
            else
                return Vector2.zero;
        }

        public float GetRightPlatformWeight(PlatformWeightFlag flag)
        {
            // Get right platform...
            KFORCEPlate rightPlatform = GetRightPlatform();

            // ... and weight.
            if (rightPlatform != null)
                return rightPlatform.GetWeight(DateTime.Now, flag);

            // Otherwise return 0.
            else
                return 0f;
        }

        public Vector2 GetRightPlatformCoP()
        {
            // Get right platform...
            KFORCEPlate rightPlatform = GetRightPlatform();

            // ... and CoP.
            if (rightPlatform != null)
                return rightPlatform.GetCoP(DateTime.Now);

            // Otherwise return 0.
            else
                return Vector2.zero;
        }


        /// <summary>
        /// Front and Rear sum that region over both plates, Left and Right return one plate's
        /// total, and Total or any other flag sums both totals.
        /// </summary>
        public float GetWeight(WeightFlag flag)
        {
            // Skip if device isn't running.
            if (GetState() != State.Running)
                return 0;

            switch (flag)
            {
                case WeightFlag.Front:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Front) + GetRightPlatformWeight(PlatformWeightFlag.Front);

                case WeightFlag.Right:
                    return GetRightPlatformWeight(PlatformWeightFlag.Total);

                case WeightFlag.Rear:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Rear) + GetRightPlatformWeight(PlatformWeightFlag.Rear);

                case WeightFlag.Left:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total);

                case WeightFlag.Total:
                default:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
            }
        }


        /// <summary>
        /// Returned as computed, without the coefficient applied by the other CoP getters.
        /// </summary>
        public Vector2 GetRawCoP()
        {
            return _rawCoP;
        }


        public override Vector2 GetFlexibleModeCoP()
        {
            return new Vector2(_flexibleModeCoP.x * coefficient.x, _flexibleModeCoP.y * coefficient.y);
        }


        public override Vector2 GetOldFlexibleModeCoP()
        {
            return new Vector2(_oldFlexibleModeCoP.x * coefficient.x, _oldFlexibleModeCoP.y * coefficient.y);
        }


        public Vector2 GetPlatformSize()
        {
            return _platformModelSettings.platformSize;
        }


        public Vector2 GetPlatformSpace()
        {
            return _platformModelSettings.platformSpace;
        }


        /// <summary>
        /// Same weighting and geometry as the cached CoPs, for readings supplied by the caller.
        /// </summary>
        public Vector2 ComputeCoP(
            Vector2 leftPlatformCoP,
            float leftWeight,
            Vector2 rightPlatformCoP,
            float rightWeight)
        {
            return _platformModelSettings.ComputeCoP(leftPlatformCoP, leftWeight, rightPlatformCoP, rightWeight);
        }




        #region Local Methods
        /// <summary>
        /// Has a side effect: a plate reporting inactive is closed and nulled, so this and later
        /// calls return null for it.
        /// </summary>
        internal KFORCEPlate GetLeftPlatform()
        {
            // Try to close plateform if it's inactive.
            if (_leftPlatform != null && !_leftPlatform.IsActive())
                CloseLeftPlatform();

            return _leftPlatform;
        }

        internal KFORCEPlate GetRightPlatform()
        {
            // Try to close plateform if it's inactive.
            if (_rightPlatform != null && !_rightPlatform.IsActive())
                CloseRightPlatform();

            return _rightPlatform;
        }


        /// <summary>
        /// Any existing left plate is closed before the new one replaces it, so the old object is
        /// not left open.
        /// </summary>
        internal void InitializeLeftPlatform(SerialPort serialPort)
        {
            if (_leftPlatform != null)
                _leftPlatform.Close();
            _leftPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Left);
        }

        internal void InitializeRightPlatform(SerialPort serialPort)
        {
            if (_rightPlatform != null)
                _rightPlatform.Close();
            _rightPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Right);
        }


        /// <summary>
        /// Does nothing when already null; otherwise closes the plate and then drops the reference.
        /// </summary>
        internal void CloseLeftPlatform()
        {
            if (_leftPlatform != null)
            {
                _leftPlatform.Close();
                _leftPlatform = null;
            }
        }

        internal void CloseRightPlatform()
        {
            if (_rightPlatform != null)
            {
                _rightPlatform.Close();
                _rightPlatform = null;
            }
        }


        /// <summary>
        /// Logs START_SOLVIRA_PROTOCOL by port name, then writes the code as a single byte through
        /// the byte overload.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, StaticVRByteCode message)
        {
            if (message == StaticVRByteCode.START_SOLVIRA_PROTOCOL)
                Debug.Log("START_SOLVIRA_PROTOCOL on port " + serialPort.PortName);

            // Send message
            SendMessageToPort(serialPort, (byte)message);
        }


        /// <summary>
        /// Only SET_FREQUENCIES reads args, which must be boxed ints for left and right, defaulting
        /// to 25 and 75 Hz. It writes five bytes: the code, then each frequency as a big-endian
        /// 16-bit value, so 25 and 75 become 00 19 and 00 4B. Other codes fall back to the
        /// single-byte overload and ignore args.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, StaticVRByteCode message, params object[] args)
        {
            /// <summary>
            /// Convert a string array of hex digits into a byte array
            /// such that if the first hex digit in the array is "3" and the second digit is "A"
            /// then the first byte of the byte array will be 0x3A (58 in decimal)
            /// </summary>
            byte[] GetBytesFromHex(string[] Hex)
            {
                Debug.Log("Convert string array [" + string.Join("; ", Hex) + "]");

                //create a string of all the hex digits together
                string allDigits = string.Join("", Hex);

                //create an array of the correct length for your results (it will be half the number of digits since every 2 digits = 1 byte).
                byte[] resultBytes = new byte[allDigits.Length / 2];

                //grab every 2 characters, combine them as a byte and add them to the array at the next spot
                for (int i = 0; i < resultBytes.Length; i++)
                {
                    // Convert.ToByte with base 16 throws FormatException on a non-hex pair, and an
                    // odd digit count leaves the last digit unused.
                    resultBytes[i] = Convert.ToByte(allDigits.Substring(i * 2, 2), 16);
                }

                return resultBytes;
            }

            if (message == StaticVRByteCode.SET_FREQUENCIES)
            {
                int frequencyL = (args.Length >= 1) ? (int)args[0] : 25;
                int frequencyR = (args.Length >= 2) ? (int)args[1] : 75;
                byte[] bytes = GetBytesFromHex(new string[] { ((int)message).ToString("X2"), frequencyL.ToString("X4"), frequencyR.ToString("X4") });

                // Nothing is written when the port is null or closed, and no error is raised.
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write(bytes, 0, bytes.Length);
                    Debug.Log("Frequencies set to " + frequencyL + " Hz and " + frequencyR + " Hz : " + string.Join(" ", bytes.Select(x => x.ToString("X2"))));
                }
            }
            else
                // Otherwise send single byte message.
                SendMessageToPort(serialPort, message);
        }


        /// <summary>
        /// One-byte write, skipped without error when the port is null or closed.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, byte message)
        {
            // Construct message
            byte[] bytes = { message };

            // Send message
            if (serialPort != null && serialPort.IsOpen)
                serialPort.Write(bytes, 0, 1);
        }

        /// <summary>
        /// The raw pass reads the plate fields directly and uses zero for a missing plate. The
        /// smoothed pass takes weight through the getters, which may close an inactive plate, so
        /// such a plate adds zero weight to the smoothed and flexible values. Must run once per new
        /// sample, because both averages grow with each call.
        /// </summary>
        internal void GetCoPFromKFORCEPlates()
        {
            // Compute Raw CoP
            Vector2 leftCoP = _leftPlatform?.GetRawCoP() ?? Vector2.zero;
            float leftWeight = _leftPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0f;
            Vector2 rightCoP = _rightPlatform?.GetRawCoP() ?? Vector2.zero;
            float rightWeight = _rightPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0f;

            _rawCoP = _platformModelSettings.ComputeCoP(leftCoP, leftWeight, rightCoP, rightWeight);

            // Compute Smoothed CoP
            leftCoP = _leftPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            leftWeight = GetLeftPlatformWeight(PlatformWeightFlag.Total);
            rightCoP = _rightPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            rightWeight = GetRightPlatformWeight(PlatformWeightFlag.Total);

            _smoothedCoP = _platformModelSettings.ComputeCoP(leftCoP, leftWeight, rightCoP, rightWeight);

            // Compute Flexible CoP
            if (_flexibleModeCoPAverage == null)
                _flexibleModeCoPAverage = new Solvira.Math.SpecialStructures.TimeScaledAverage<Vector2>(500); // Computation on the last 0.5 second.
            _flexibleModeCoPAverage.AddValue(_smoothedCoP);

            // The smoothed CoP history over the last 500 ms is averaged using the manager's
            // flexibleModeSmoothnessDuration.
            _flexibleModeCoP = _flexibleModeCoPAverage.GetLinearSmoothAvg(StaticVR_Manager.Instance.flexibleModeSmoothnessDuration);

            // Compute Old Flexible CoP
            _oldFlexibleModeCoP = ComputeOldFlexibleModeCoP(_rawCoP);
        }

        /// <summary>
        /// Logs one error per missing or inactive plate, then returns true only if both plates
        /// exist and report data flow.
        /// </summary>
        internal bool IsDataFlow()
        {
            if (_leftPlatform == null)
                SolviraPackageDebug.LogError("Dataflow error", "Left platform NULL", new string[] { "StaticVR" });

            if (_leftPlatform != null && !_leftPlatform.IsDataFlow())
            {
                SolviraPackageDebug.LogError("Dataflow error", "Left platform is inactive", new string[] { "StaticVR" });
            }

            if (_rightPlatform == null)
                SolviraPackageDebug.LogError("Dataflow error", "Right platform NULL", new string[] { "StaticVR" });

            if (_rightPlatform != null && !_rightPlatform.IsDataFlow())
            {
                SolviraPackageDebug.LogError("Dataflow error", "Right platform is inactive", new string[] { "StaticVR" });
            }

            bool check = _leftPlatform?.IsDataFlow() ?? false; // Left plate active ?
            check = check && (_rightPlatform?.IsDataFlow() ?? false); // and right plate active ?
            
            return check;
        }

        /// <summary>
        /// Raw CoP samples with their time, trimmed to the last second on every
        /// ComputeOldFlexibleModeCoP call.
        /// </summary>
        private List<KeyValuePair<Vector2, DateTime>> _oldFlexibleModeCoPList = new List<KeyValuePair<Vector2, DateTime>>();
        /// <summary>
        /// Weights samples by list position, oldest 1 up to newest n, so newer ones count more.
        /// Three samples a, b, c give (1a + 2b + 3c) / 6. The sample just added is kept, so the
        /// zero-weight branch only guards an empty list.
        /// </summary>
        private Vector2 ComputeOldFlexibleModeCoP(Vector2 rawCoP)
        {
            // Add current data
            _oldFlexibleModeCoPList.Add(new KeyValuePair<Vector2, DateTime>(rawCoP, System.DateTime.Now));

            // Remove old data
            for (int i = _oldFlexibleModeCoPList.Count - 1; i >= 0; i--)
                if ((System.DateTime.Now - _oldFlexibleModeCoPList[i].Value).TotalSeconds > 1)
                    _oldFlexibleModeCoPList.RemoveAt(i);

            // Compute average weighted by how data are old.
            Vector2 sum = Vector2.zero;
            float weight = 0;
            for (int i = _oldFlexibleModeCoPList.Count - 1; i >= 0; i--)
            {
                float current_weight = i + 1;
                sum += current_weight * _oldFlexibleModeCoPList[i].Key;
                weight += current_weight;
            }

            if (weight == 0f)
                return Vector2.zero;

            return sum / weight;
        }


        /// <summary>
        /// Forces the machine to a null state first, then closes both plates and all KFORCEResearch
        /// instances.
        /// </summary>
        public override void ForcedClosure()
        {
            // Close StateMachine
            if (_stateMachine != null)
                _stateMachine.ForceState(null);

            // Close platforms
            CloseLeftPlatform();
            CloseRightPlatform();

            // Close Research
            KFORCEResearch.CloseAll();
        }


        /// <summary>
        /// Refuses while the machine runs and the manager reports a found device; otherwise it
        /// closes all KFORCEResearch and allows quitting.
        /// </summary>
        public override bool QuitAllowed(bool silentMode = false)
        {
            // Stop closure if platforms are ON
            if (_stateMachine != null && _stateMachine.IsRunning() && StaticVR_Manager.IsFound())
            {
                SolviraPackageDebug.Log("Blocked closure", "Serial ports must be released", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
                return false;
            }

            // Close KFORCEResearch: in case of shutdown, StateMachine is already closed
            KFORCEResearch.CloseAll();

            SolviraPackageDebug.Log("Authorized closure", "Serial ports released", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            return true;
        }
        #endregion
    }
}
