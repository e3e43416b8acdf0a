// Stand-in for the hardware server (a separate program that drives the force plate and the motion
// platforms); it is not that program: it simulates the three devices on the project's own ServerEasy.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ServerEasy;
using ServerEasy.API;
using ServerEasy.Internal;

namespace HardwareServer
{
    /// <summary>
    /// Usage: HardwareServer [--port N] [--socket TCP|WebSocket]. Listens at 127.0.0.1:N (default
    /// 5710, TCP) and writes its address, port, transport and process ID to hw_server.settings,
    /// where the program looks for it. Standard input: "load &lt;kg&gt; [copX copY [leftX leftY rightX
    /// rightY]]" (mm) puts a load on the plate; any other line runs as a command, e.g.
    /// "MotionVR.EmergencyStop" or "StaticVR.GetExtendedData".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            int i = Array.IndexOf(args, "--port");
            uint port = i >= 0 ? uint.Parse(args[i + 1]) : 5710;
            i = Array.IndexOf(args, "--socket");
            SocketType type = i >= 0 ? Enum.Parse<SocketType>(args[i + 1], true) : SocketType.TCP;

            HW_Server_Settings.Set(HW_Server_Settings.Variable.ExecutablePath, "");
            HW_Server_Settings.Set(HW_Server_Settings.Variable.SocketType, type.ToString());

            CommonCancellable.DefineAbsoluteCancellationTokenSource(new CancellationTokenSource());
            Server server = Server.Open(type, "127.0.0.1", port);
            APIMethods.AutoRegisterServerAPI<APIClass>(server);
            server.Start();
            Devices.StartSimulation();
            // Written once listening, as the program connects as soon as it finds this process.
            HW_Server_Settings.Set(HW_Server_Settings.Variable.ProcessID, Environment.ProcessId.ToString());
            Console.WriteLine($"[HardwareServer] Ready: {type} 127.0.0.1:{port}, process {Environment.ProcessId}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 1 && words[0] == "load")
                        Devices.SetLoad(words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray());
                    else if (words.Length > 0)
                        server.InvokeEventFromInput(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("[HardwareServer] " + e.Message);
                }
            }
            // Without standard input (started in the background) it serves until it is stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
