/*
 * Keeps a link to an external hardware server process alive from a background thread. Start loads
 * HW_Server_Settings and starts a thread that ticks a StateMachine about 90 times per second. The
 * states go from initialization, to finding the server process by the ProcessID in the settings
 * (relaunching the executable when it is missing), to opening a socket, to a connected state that
 * watches both the process and the socket. The static fields are shared between that thread and
 * callers. Send checks _communicationEtablished before using _serverSocket, while the stream calls
 * and Get use it directly.
 */
using Newtonsoft.Json;
using ServerEasy;
using ServerEasy.Internal;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using Solvira.Utility;
using Debug = UnityEngine.Debug;

namespace Solvira.Device.External
{
    public static class ExternalDeviceCommunication
    {
        /// <summary>
        /// Null until Start creates it, so GetConnectionState returns -1 before then.
        /// </summary>
        private static StateMachine _communicationStateMachine = null;
        /// <summary>
        /// Its token ends the thread loop, and TrySocketConnection links to it so that Stop also
        /// cuts short a pending connect.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// True only while DeviceCommunicationState_Connected is active: its Enter sets the flag
        /// and its Exit clears it. It is written on the state-machine thread and read by Send and
        /// by ExternalDeviceManager.
        /// </summary>
        internal static bool _communicationEtablished = false;
        /// <summary>
        /// Set by the search state when the process is found; the connected state checks HasExited
        /// on it every tick.
        /// </summary>
        internal static Process _serverProcess;
        /// <summary>
        /// Set by the socket-connection state on success and cleared to null on failure.
        /// </summary>
        internal static Client _serverSocket;           
        internal static UnityEvent OnCommunicationEtablished = new UnityEvent();
        /// <summary>
        /// Invoked from DeviceCommunicationState_Connected.Process, so its listeners run on the
        /// state-machine thread.
        /// </summary>
        internal static UnityEvent OnCommunicationLost = new UnityEvent();

        /// <summary>
        /// Each call resets the flag, builds a new token source and machine, and starts a new
        /// thread, with Initialization as the first state.
        /// </summary>
        internal static void Start()
        {
            _communicationEtablished = false;

            HW_Server_Settings.LoadFile();
            Debug.Log("[Devices] Module started");

            // A cancelled source cannot be reset, so a new one is made before the thread's lambda
            // reads its token.
            _cancellationTokenSource = new CancellationTokenSource();
            _communicationStateMachine = new StateMachine(new DeviceCommunicationState_Initialization());
            Thread communicationThread = new Thread(() => { _StateMachineThread(_cancellationTokenSource.Token); });
            Debug.Log("[Devices] StateMachine Thread created");
            communicationThread.Start();
        }

        /// <summary>
        /// Runs until the token is cancelled or the machine is null or stops running. An exception
        /// from a state is logged and the same state is ticked again next time.
        /// </summary>
        private static void _StateMachineThread(CancellationToken token)
        {
            Debug.Log("[Devices] StateMachine Thread started");
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!token.IsCancellationRequested && _communicationStateMachine != null && _communicationStateMachine.IsRunning())
            {
                try
                {
                    _communicationStateMachine.Process();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // Target period 1000/90 ≈ 11.11 ms minus this tick's work. Example: Process took 3
                // ms, so ceil(8.11) = 9 ms of sleep. If it took 12 ms, the result is negative and
                // the loop does not sleep.
                int waitingTime = Mathf.CeilToInt(1000f / 90f - (float)stopwatch.Elapsed.TotalMilliseconds);
                if (waitingTime > 0)
                    Thread.Sleep(waitingTime);
                // Restarted after the sleep, so the next measurement covers only the next tick's
                // work.
                stopwatch.Restart();
            }
            Debug.Log("[Devices] StateMachine Thread closed");
        }

        /// <summary>
        /// Only cancels the token; the thread leaves at its next loop check.
        /// </summary>
        internal static void Stop() => _cancellationTokenSource.Cancel();

        /// <summary>
        /// Re-reads the settings file on each call, so a ProcessID written since Start is seen. It
        /// returns true only when the ID parses, a process with that ID exists, and it has not
        /// exited. A bad number or an unknown ID throws a SystemException and ends in the catch. On
        /// the exited path, the out value is the exited Process rather than null.
        /// </summary>
        internal static bool FindProcess(out Process process)
        {
            try
            {
                HW_Server_Settings.ReloadFile();
                string processIDStr = HW_Server_Settings.Get(HW_Server_Settings.Variable.ProcessID);
                if (string.IsNullOrEmpty(processIDStr))
                {
                    Debug.LogError("[Devices] Cannot locate the server process: Not running (empty ProcessID).");
                    process = null;
                    return false;
                }

                int processID = int.Parse(processIDStr);
                Debug.Log("[Devices] Trying to find the server process with ID : " + processID);
                process = Process.GetProcessById(processID);

                if (process == null)
                {
                    Debug.LogError("[Devices] Cannot locate the server process from ID: " + processID);
                    return false;
                }
                if (process.HasExited)
                {
                    Debug.LogError("[Devices] Cannot locate the server process: Not running.");
                    return false;
                }

                return true;
            }
            catch (SystemException e)
            {
                process = null;
                Debug.LogError("[Devices] Cannot locate the server process : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Gives up with a log if ExecutablePath is empty or the file is absent. Otherwise it kills
        /// the process that ProcessID points to, if still running, and launches the executable from
        /// its own folder. The new PID is written back to ProcessID so the next FindProcess locates
        /// it.
        /// </summary>
        internal static void RestartProcess()
        {
            string executablePath = HW_Server_Settings.Get(HW_Server_Settings.Variable.ExecutablePath);
            if (string.IsNullOrEmpty(executablePath))
            {
                Debug.LogError("[Devices] Cannot start the server process : ExecutablePath is null or empty.");
                return;
            }

            if (!File.Exists(executablePath))
            {
                Debug.LogError("[Devices] Cannot start the server process : ExecutablePath file doesn't exist.");
                return;
            }

            if (FindProcess(out var process))
            {
                process.Kill();
                Debug.LogError("[Devices] Previous process has been killed.");
            }

            string executableFolder = Path.GetDirectoryName(executablePath);
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = executablePath,
                UseShellExecute = true,
                CreateNoWindow = true,
                WorkingDirectory = executableFolder
            };
            Process startedProcess = null;
            try
            {
                startedProcess = Process.Start(psi);
                Debug.Log(string.Format("[Devices] Server process successfuly started. PID: {0}", startedProcess.Id));
            }
            catch (Exception e) { Debug.LogError("[Devices] Cannot start the server process : " + e.Message); }

            // A failure to store the PID is ignored. The next search then misses the new process
            // and restarts the executable again.
            try
            {
                if (startedProcess != null)
                    HW_Server_Settings.Set(HW_Server_Settings.Variable.ProcessID, startedProcess.Id.ToString());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A missing SocketType setting falls back to TCP; a missing or non-numeric port throws and
        /// yields false. Connect is bounded by a 2000 ms timeout linked with the module token, so
        /// either the timeout or Stop aborts it. Any exception gives false and a null client.
        /// </summary>
        internal static bool TrySocketConnection(out Client client)
        {
            try
            {
                Debug.Log("[Devices] Trying to reach server socket...");
                string serverAddress = HW_Server_Settings.Get(HW_Server_Settings.Variable.ServerAddress);
                SocketType serverSocketType = (SocketType)Enum.Parse(typeof(SocketType), HW_Server_Settings.Get(HW_Server_Settings.Variable.SocketType) ?? SocketType.TCP.ToString());
                int serverPort = int.Parse(HW_Server_Settings.Get(HW_Server_Settings.Variable.ServerPort));
                Debug.Log($"[Devices] Trying to reach server socket from : {(string.IsNullOrEmpty(serverAddress) ? "localhost" : serverAddress)}:{serverPort}({serverSocketType})");
                CancellationTokenSource timeoutTokenSource = new CancellationTokenSource();
                CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, _cancellationTokenSource.Token);
                timeoutTokenSource.CancelAfter(2000);
                client = Client.Open(serverSocketType, serverAddress, (uint)serverPort);
                client.Connect(cancellationTokenSource.Token);

                return true;
            }
            catch (Exception)
            {
                client = null;
                return false;
            }
        }

        #region Streams
        /// <summary>
        /// Returns the stream ID that StopDataStream needs. It returns null if the call throws,
        /// including a NullReferenceException while _serverSocket is still null.
        /// </summary>
        internal static string StartDataStream(string eventName, Action<MessageInfo> callback)
        {
            try
            {
                return _serverSocket.StartStream(eventName, callback, 90);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static bool StopDataStream(string ID)
        {
            try
            {
                _serverSocket.StopStream(ID);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Returns false without sending while not connected. Each argument is turned into text
        /// with ToString, so a null argument throws and also yields false.
        /// </summary>
        internal static bool Send(string eventName, params object[] args)
        {
            try
            {
                if (!_communicationEtablished)
                    return false;

                string[] argTexts = args.Select((x) => { return x.ToString(); }).ToArray();

                _serverSocket.Send(new MessageInfo(eventName, argTexts), CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// -1 before Start; otherwise the active state's ID: 0 initialization, 1 search, 2 socket,
        /// 3 connected.
        /// </summary>
        internal static int GetConnectionState() => _communicationStateMachine?.GetStateID() ?? -1;

        /// <summary>
        /// Unlike Send, this does no connection check, so it throws to the caller while
        /// _serverSocket is null.
        /// </summary>
        public static void Get(string command, Action<MessageInfo> callback, CancellationToken cancellationToken) => _serverSocket.Get(command, callback, cancellationToken);
    }

    #region States

    /// <summary>
    /// Base for all states; it logs each entry and exit by the concrete type name.
    /// </summary>
    public class DeviceCommunicationState : StateMachine.State
    {
        public override void Enter()
        {
            Debug.Log("State machine enter state : " + GetType().Name);
            base.Enter();
        }

        public override void Exit()
        {
            Debug.Log("State machine exit state : " + GetType().Name);
            base.Exit();
        }
    }

    /// <summary>
    /// Moves on to the process search on its first tick.
    /// </summary>
    public class DeviceCommunicationState_Initialization : DeviceCommunicationState
    {
        public override StateMachine.State Process()
        {
            return new DeviceCommunicationState_SearchingForProcess();
        }

        public override int GetStateID() => 0;
    }

    /// <summary>
    /// When the process is found, it is stored and the machine moves to the socket connection.
    /// Otherwise the executable is relaunched and the thread is blocked 500 ms on top of the normal
    /// tick wait before the base result is returned.
    /// </summary>
    public class DeviceCommunicationState_SearchingForProcess : DeviceCommunicationState
    {
        public override StateMachine.State Process()
        {
            if (ExternalDeviceCommunication.FindProcess(out Process process))
            {
                Debug.Log("[Devices] Server process found !");
                ExternalDeviceCommunication._serverProcess = process;
                return new DeviceCommunicationState_SocketConnection();
            }
            else
            {
                Debug.LogWarning($"[Devices] Cannot locate the server process from ID: {HW_Server_Settings.Get(HW_Server_Settings.Variable.ProcessID)}. Trying to restart the server executable...");
                ExternalDeviceCommunication._serverProcess = null;
                ExternalDeviceCommunication.RestartProcess();
                Thread.Sleep(500);
                return base.Process();
            }
        }

        public override int GetStateID() => 1;
    }

    /// <summary>
    /// The stopwatch starts in Enter, so the 2000 ms limit counts from entering this state. If the
    /// connect fails fast (refused), it is retried every tick until the limit. If each attempt
    /// waits its full 2000 ms timeout, the limit is hit on the next tick.
    /// </summary>
    public class DeviceCommunicationState_SocketConnection : DeviceCommunicationState
    {
        private const int _connectionTimeout = 2000;
        private Stopwatch _stopWatch;
        public override void Enter()
        {
            _stopWatch = Stopwatch.StartNew();
            base.Enter();
        }

        public override StateMachine.State Process()
        {
            try
            {
                if (_stopWatch.ElapsedMilliseconds >= _connectionTimeout)
                {
                    // If the process is still alive, the timeout is thrown into the catch below,
                    // which relaunches the executable. If the process is gone, the search state
                    // handles the relaunch itself.
                    if (ExternalDeviceCommunication.FindProcess(out _))
                    {
                        throw new TimeoutException();
                    }
                    else
                    {
                        Debug.LogWarning("[Devices] Server socket is not still available !");
                        return new DeviceCommunicationState_SearchingForProcess();
                    }
                }

                if (ExternalDeviceCommunication.TrySocketConnection(out Client client))
                {
                    Debug.Log("[Devices] Server socket connected !");
                    ExternalDeviceCommunication._serverSocket = client;
                    return new DeviceCommunicationState_Connected();
                }
                else
                {
                    Debug.LogError("[Devices] Server socket connection failed !");
                    ExternalDeviceCommunication._serverSocket = null;
                    return base.Process();
                }
            }
            catch (Exception e)
            {
                // Any failure here, the timeout included, relaunches the executable, which kills
                // the current process, then waits 500 ms and returns to the search.
                Debug.LogWarning($"[Devices] Server socket cannot be reached ({e.Message}). Trying to restart the server executable...");
                ExternalDeviceCommunication.RestartProcess();
                Thread.Sleep(500);
                return new DeviceCommunicationState_SearchingForProcess();
            }
        }

        public override int GetStateID() => 2;
    }

    /// <summary>
    /// Enter sets the flag before raising OnCommunicationEtablished, so listeners can already Send.
    /// </summary>
    public class DeviceCommunicationState_Connected : DeviceCommunicationState
    {
        public override void Enter()
        {
            ExternalDeviceCommunication._communicationEtablished = true;
            ExternalDeviceCommunication.OnCommunicationEtablished.Invoke();
            base.Enter();
        }

        /// <summary>
        /// Each tick checks the process and the socket. The first failed check raises
        /// OnCommunicationLost and goes back to the search; the flag is still true at that point
        /// and is cleared only in Exit.
        /// </summary>
        public override StateMachine.State Process()
        {
            try
            {
                if (ExternalDeviceCommunication._serverProcess == null)
                    throw new Exception($"Server process null !");
                if (ExternalDeviceCommunication._serverProcess.HasExited)
                    throw new Exception($"Server process closed !");
                if (ExternalDeviceCommunication._serverSocket == null)
                    throw new Exception($"Server socket null !");
                if (!ExternalDeviceCommunication._serverSocket.IsOpened())
                    throw new Exception($"Server socket closed !");

                return base.Process();
            }
            catch (Exception e)
            {
                ExternalDeviceCommunication.OnCommunicationLost.Invoke();
                Debug.LogError("[Devices] Server exception " + e.Message);
                return new DeviceCommunicationState_SearchingForProcess();
            }
        }
        public override void Exit()
        {
            ExternalDeviceCommunication._communicationEtablished = false;
            base.Exit();
        }
        public override int GetStateID() => 3;
    }
    #endregion
}
