/*
 * Runs an external actuator server process and talks to it over a local TCP socket. ConnectServer
 * picks a free port, restarts the server process on it and connects, and Initialize then sends the
 * init command for a COM port. Every command goes through SendData, which serializes sends with a
 * one-slot semaphore and writes a dot-terminated ASCII text. A command succeeds only if the server
 * answers OK and then DONE. Close cancels waiting sends, sends forced stop and shutdown commands
 * and drops the socket, so a later Initialize starts over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.IO;
using Solvira.Utility.StateMachine;
using System.Diagnostics;
using Diag = System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Text;
using System.Net.NetworkInformation;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class SCN6_SocketCommunication
    {
        /// <summary>
        /// Gates the optional failure log messages; the connection messages in ConnectSocket are
        /// logged regardless.
        /// </summary>
        public bool verbose = false;

        private enum Statuss
        {
            Sending,
            WaitingOK,
            WaitingResult,
            ResultDone,
            ResultFailed
        }

        // paths
        private static string _outputFilePath = "scn6_server.log";
        private ushort _startPort = 20000; // tcp port for socket communication

        /// <summary>
        /// Goes from Disconnected to Searching in ConnectServer, then to Initialization and Running
        /// or Searching in Initialize. It returns to Disconnected when connecting or sending fails.
        /// </summary>
        State _state = State.Disconnected;
        public State State { get { return _state; } }

        public uint ReceiveTimeout { get; set; } = 10000;
        public uint SendTimeout { get; set; } = 1000;

        /// <summary>
        /// Set by a failed SendData or a receive error; cleared only by Initialize.
        /// </summary>
        public bool FailureHappened { get { return _failureHappened; } }

        private Socket _socket;
        /// <summary>
        /// Receive buffer size; one receive reads at most this many bytes, and the unused tail
        /// stays zero.
        /// </summary>
        private const int _messageSize = 128;

        bool _failureHappened = false;

        private bool _useStreamingAssets = true;
        /// <summary>
        /// Relative to the streaming assets folder when _useStreamingAssets is true; its last path
        /// segment is also the image name killed before each launch.
        /// </summary>
        private string _scn6ServerPath = "PlatformsPackage\\Devices\\SCN6\\bin\\SCN6_server.exe";

        /// <summary>
        /// Holds the extra dot-separated messages that arrived in one receive; they are served
        /// before the socket is read again.
        /// </summary>
        private Queue<string> _pendingReceivedMessages = new Queue<string>();
        /// <summary>
        /// Starts with no free slot and a maximum of one; the constructor's Release opens the
        /// single slot, so one non-forced send runs at a time.
        /// </summary>
        private SemaphoreSlim _sendSemaphore = new SemaphoreSlim(0, 1);

        /// <summary>
        /// Raised by Close and lowered only by Initialize; while raised, every non-forced send
        /// returns false without sending and without setting FailureHappened.
        /// </summary>
        bool _cancelAllPendingTasks = false;

        public SCN6_SocketCommunication()
        {
            _sendSemaphore.Release();
        }

        /// <summary>
        /// Returns an empty string on success or an error text. A socket left open from before is
        /// reused, so only the first Initialize, or one after Close, launches the server.
        /// </summary>
        public async Task<string> Initialize(UInt16 comPort)
        {
            _cancelAllPendingTasks = false;
            _state = State.Disconnected;
            _failureHappened = false;

            if (_socket == null)
            {
                var serverOutput = await ConnectServer();
                if (serverOutput != "")
                {
                    return serverOutput;
                }
            }

            _state = State.Initialization;
            SolviraPackageDebug.Log($"[Server SCN6] Init COM{comPort}");
            // With preventRepeat, the send is skipped and the cached result returned when the last
            // order was also InitSCN6. Because Close's CloseServer becomes the last order, an
            // Initialize after Close sends INIT again.
            var result = await SendData(MessageType.InitSCN6, $"COM{comPort}", preventRepeat: true);

            SolviraPackageDebug.Log($"[Server SCN6] Initialized : {result}");

            _state = State.Running;
            if (!result)
            {
                _state = State.Searching;
                return "Can't initialize server, see more in \"" + _outputFilePath + " \" file.";
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string when both forced commands went through, otherwise the failure
        /// texts joined by newlines.
        /// </summary>
        public async Task<string> Close(bool emergency = false)
        {
            // close socket
            string returnString = "";
            _cancelAllPendingTasks = true;
            await Task.Delay(10);
            if (emergency)
            {
                //need to always send these
                if (!await SendData(MessageType.StopMoveSCN6, force: true))
                {
                    returnString += "Can't stop move.";
                }
            }
            if (!await SendData(MessageType.CloseServer, force: true))
            {
                returnString += (returnString.Length > 0 ? "\n" : "") + "Can't close server.";
            }
            // No socket is left when none was ever connected or a send error dropped it. It is
            // cleared after closing, so the next Initialize connects again.
            await Task.Run(() => { _socket?.Close(); });
            _socket = null;
            return returnString;
        }

        /// <summary>
        /// Each value maps to one command word in SendData; InitSCN6, MoveSCN6, MoveBlockingSCN6,
        /// SetSpeedSCN6 and SetAccelSCN6 append the additional text after a space.
        /// </summary>
        public enum MessageType
        {
            InitSCN6,
            OpenSCN6,
            CloseSCN6,
            MoveSCN6,
            MoveBlockingSCN6,
            StopMoveSCN6,
            HomingMoveSCN6,
            SetSpeedSCN6,
            SetAccelSCN6,
            CloseServer
        }

        /// <summary>
        /// Result of the most recent exchange, returned again by a preventRepeat call.
        /// </summary>
        private bool _lastDataReturn = false;

        /// <summary>
        /// Last command sent, forced ones included; compared by preventRepeat.
        /// </summary>
        MessageType? _lastOrder = null;

        /// <summary>
        /// force skips the repeat check, the semaphore and the cancel flag, so Close can send while
        /// other sends wait; preventRepeat returns before taking the semaphore.
        /// </summary>
        public async Task<bool> SendData(MessageType messageType, string additional = "", bool force = false, bool preventRepeat = false)
        {
            if (!force)
            {
                if (preventRepeat && _lastOrder == messageType)
                {
                    return _lastDataReturn;
                }
                // Once cancelled, this returns false and passes the semaphore on to the next
                // waiting send.
                await _sendSemaphore.WaitAsync();
                if (_cancelAllPendingTasks)
                {
                    _sendSemaphore.Release();
                    return false;
                }
            }
            
                
            _lastOrder = messageType;

            string txt;
            switch (messageType)
            {
                case MessageType.InitSCN6:
                    txt = "INIT_SCN6 " + additional;
                    break;
                case MessageType.OpenSCN6:
                    txt = "OPEN_SCN6";
                    break;
                case MessageType.CloseSCN6:
                    txt = "CLOSE_SCN6";
                    break;
                case MessageType.MoveSCN6:
                    txt = "MOVE_SCN6 " + additional;
                    break;
                case MessageType.MoveBlockingSCN6:
                    txt = "MOVE_BLOCKING_SCN6 " + additional;
                    break;
                case MessageType.StopMoveSCN6:
                    txt = "STOP_MOVE_SCN6";
                    break;
                case MessageType.HomingMoveSCN6:
                    txt = "HOMING_MOVE_SCN6";
                    break;
                case MessageType.SetSpeedSCN6:
                    txt = "SET_SPEED_SCN6 " + additional;
                    break;
                case MessageType.SetAccelSCN6:
                    txt = "SET_ACCEL_SCN6 " + additional;
                    break;
                case MessageType.CloseServer:
                    txt = "CLOSE_SERVER";
                    break;
                default:
                    throw new KeyNotFoundException();
            }
            bool result;
            try
            {
                // For example, SetSpeedSCN6 with additional "3750" is written as "SET_SPEED_SCN6
                // 3750.", the dot being added by the socket-level SendData.
                result = await SendDataAndVerify(txt);
            }
            finally
            {
                // The slot is released even if the exchange throws, so later sends are not
                // blocked.
                if (!force)
                {
                    _sendSemaphore.Release();
                }
            }
            // Any failed exchange, forced ones included, sets FailureHappened.
            if (!result)
            {
                if (verbose) 
                {
                    UnityEngine.Debug.Log($"Failure for sending data {messageType}.");
                }
                _failureHappened = true;
            }
            
            _lastDataReturn = result;
            return result;
        }

        /// <summary>
        /// Scales by 37500, rounds and clamps to 0..7500: 0.1 gives 3750, 0.2 and anything above
        /// gives 7500, and negative speeds give 0.
        /// </summary>
        public static int SpeedToSCN6Speed(float speed)
        {
            return Mathf.Clamp(Mathf.RoundToInt(speed * 37500f), 0, 7500);
        }

        /// <summary>
        /// Deletes the server log if present; the path is relative, so it resolves against the
        /// current working directory.
        /// </summary>
        public static void ResetLogs()
        {
            if (File.Exists(_outputFilePath))
                File.Delete(_outputFilePath);
        }

        /// <summary>
        /// Tries each resolved address in order and returns the first connected socket, or null if
        /// none connects. Receive and send timeouts of 500 ms are set before connecting and reset
        /// to -1, meaning none, on success, so later receives block until data or a socket error
        /// arrives.
        /// </summary>
        private static Socket ConnectSocket(string server, int port)
        {
            // Create a TCP/IP  socket.    
            IPAddress[] IPs = Dns.GetHostAddresses(server);

            UnityEngine.Debug.Log(server + " -> " + String.Join(", ", IPs.Select(x => x.ToString()).ToList<string>()));

            foreach (IPAddress ip in IPs)
            {
                UnityEngine.Debug.Log("Trying to access address : " + ip.ToString());
                try
                {
                    IPEndPoint endP = new IPEndPoint(ip, port);
                    Socket socket = new Socket(endP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    socket.ReceiveTimeout = 500;
                    socket.SendTimeout = 500;

                    UnityEngine.Debug.Log("TempSocket created. Trying to connect...");

                    socket.Connect(endP);
                    UnityEngine.Debug.Log("TempSocket connection function passed...");
                    if (socket.Connected)
                    {
                        UnityEngine.Debug.Log("TempSocket connected !");

                        socket.ReceiveTimeout = -1;
                        socket.SendTimeout = -1;
                        return socket;
                    }
                    UnityEngine.Debug.Log("TempSocket connection error...");
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("TempSocket connection failed:");
                    UnityEngine.Debug.LogException(e);
                }
            }
            return null;
        }

        // finds an available tcp socket port starting to look at input port 
        static int GetAvailablePort(int startPort)
        {
            // Scans upward one port at a time; for example, if 20000 and 20001 are in use it
            // returns 20002.
            int portStartIndex = startPort;

            for (; !PortIsAvailable(portStartIndex); portStartIndex++) { /* doing nothing in here */ }
            return portStartIndex;
        }

        /// <summary>
        /// A port counts as taken only if it is the local end of an active TCP connection;
        /// listening sockets do not appear in that list.
        /// </summary>
        static bool PortIsAvailable(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();

            foreach (TcpConnectionInformation connection in connections)
            {
                if (connection.LocalEndPoint.Port == port) // the port is in use 
                    return false;
            }
            return true;
        }

        
        /// <summary>
        /// Kills any running instance by its image name and waits for taskkill to exit plus 500 ms.
        /// It then starts the server with the port and log file path as arguments. Start errors are
        /// logged only when verbose.
        /// </summary>
        private Diag.Process LaunchSCN6Server(int port, string options = "")
        {

            // kill process
            Process cmd = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = "/C taskkill /F /im " + _scn6ServerPath.Split('\\').Last();
            startInfo.UseShellExecute = true;
            cmd.StartInfo = startInfo;
            cmd.Start();
            cmd.WaitForExit();
            UnityEngine.Debug.Log(">" + startInfo.FileName + " " + startInfo.Arguments);
            System.Threading.Thread.Sleep(500);

            // lunch process
            Diag.Process scn6_process = new Diag.Process();
            Diag.ProcessStartInfo startInfo_scn6_process = new Diag.ProcessStartInfo();
            startInfo_scn6_process.FileName = _useStreamingAssets ? Application.streamingAssetsPath + @"\" + _scn6ServerPath : _scn6ServerPath;
            startInfo_scn6_process.Arguments = $"{port} {_outputFilePath}";
            startInfo_scn6_process.UseShellExecute = false;
            startInfo_scn6_process.CreateNoWindow = true;

            try
            {
                scn6_process = Diag.Process.Start(startInfo_scn6_process);
                UnityEngine.Debug.Log("Server Started");
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                if (verbose)
                {
                    UnityEngine.Debug.LogError($"Error while trying to open the specified file for launching the process. Details: {e}");
                }    
            }
            catch (ObjectDisposedException e)
            {
                if (verbose)
                {
                    UnityEngine.Debug.LogError($"Process object has already been deleted. Details: {e}");
                }
            }
            catch (PlatformNotSupportedException e)
            {
                if (verbose)
                {
                    UnityEngine.Debug.LogError($"Process cannot be launched on this platform. Details: {e}");
                }
            }
            catch (InvalidOperationException e)
            {
                if (verbose)
                {
                    UnityEngine.Debug.LogError($"Filename not specified for launching scn6 server. Details: {e}");
                }
            }

            return scn6_process;
        }

        #region  actuator's circuits and socket communication with server

        /// <summary>
        /// Returns an empty string on success; on failure it sets Disconnected and returns the
        /// reason. Both the launch and the connect run on the thread pool because they block.
        /// </summary>
        private async Task<string> ConnectServer()
        {
            _state = State.Searching;

            var port = GetAvailablePort(_startPort);

            // try to lunch an external process
            Task<Diag.Process> task_Server = Task.Run(() => LaunchSCN6Server(port));

            if (await task_Server == null)
            {
                _state = State.Disconnected;
                return "Cannot launch server process";
            }

            Task<Socket> task_Socket = Task.Run(() => ConnectSocket("127.0.0.1", port));
            _socket = await task_Socket;
            if (_socket == null)
            {
                _state = State.Disconnected;
                return "Can't connect to server socket.";
            }

            return "";
        }

        /// <summary>
        /// On a send error the socket is dropped and state set to Disconnected; nothing is sent
        /// without a socket, and SendDataAndVerify then fails the exchange.
        /// </summary>
        void SendData(string msg)
        {
            try
            {
                _socket?.Send(System.Text.Encoding.ASCII.GetBytes(msg + "."));
            }
            catch (ObjectDisposedException)
            {
                _socket = null;
                _state = State.Disconnected;
            }
            catch (SocketException)
            {
                _socket = null;
                _state = State.Disconnected;
            }
        }

        /// <summary>
        /// Returns the next queued message if there is one, otherwise reads once from the socket. A
        /// read error sets FailureHappened and, like a zero-byte read, yields an empty string.
        /// Example: a read of "OK.DONE." splits into OK, DONE and the zero padding, so DONE is
        /// queued and OK returned; a read of "OK." alone is returned whole, padding included.
        /// </summary>
        private async Task<string> WaitMessage()
        {
            if (_pendingReceivedMessages.Count > 0)
            {
                return _pendingReceivedMessages.Dequeue();
            }
            byte[] buffer;
            buffer = new byte[_messageSize];
            int receive = 0;
            try
            {
                receive = await Task.Run(() => _socket.Receive(buffer));
            }
            catch (SocketException e)
            {
                if (verbose)
                {
                    UnityEngine.Debug.LogWarning($"Socket receiving timeout, details: {e}");
                }
                _failureHappened = true;
            }
            if (receive <= 0)
            {
                return "";
            }
            var str = Encoding.ASCII.GetString(buffer);
            var split = str.Split('.');
            // The last piece after the final dot is trailing padding, so it is not queued.
            if (str.Count(c => c == '.') > 1)
            {
                foreach (var msg in split.Skip(1).Take(split.Length - 2))
                {
                    _pendingReceivedMessages.Enqueue(msg);
                }
                return split.First();
            }

            return str;
        }

        /// <summary>
        /// Compares only the text before the first dot, which strips the terminator and padding
        /// from a single message; a read with no dot keeps its zero padding and never matches.
        /// </summary>
        private async Task<bool> WaitMessage(string expectedMsg)
        {
            var msgResult = await WaitMessage();
            var firstMsg = msgResult.Split('.').First();

            var error = firstMsg != expectedMsg;

            return !error;
        }

        private async Task<bool> SendDataAndVerify(string data)
        {
            SendData(data);

            // DONE is awaited only after OK, so a missing OK stops the exchange without reading
            // further. Without a socket, after a send error or before connecting, nothing is read.
            var error = _socket == null || !await WaitMessage("OK");
            if (!error)
                error = !await WaitMessage("DONE");

            return !error;
        }

        #endregion
    }
}
