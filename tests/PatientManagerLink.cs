using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Solvira.PatientManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The patient-manager link as the bootstrap starts it after the licence check, to the
    /// stand-in in stubs/patient-manager, started as a child process on a free local port with a
    /// session file of the test's own.
    /// </summary>
    public static class PatientManagerLink
    {
        /// <summary>
        /// Reaches the link's socket, which Communication keeps to itself and its subclasses.
        /// </summary>
        class Link : Communication
        {
            public static SocketIOClient.SocketIO Socket { get => socketClient; set => socketClient = value; }
        }

        static readonly FieldInfo s_Established = typeof(Communication).GetField("_communicationEtablished", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Starts the stand-in and the link; then closes the link and puts the link's statics back
        /// as they were.
        /// </summary>
        public static void With(string session, Action<PatientManagerStandIn> test)
        {
            string entryPoint = Communication.EntryPoint;
            var socket = Link.Socket;
            object established = s_Established.GetValue(null);
            s_Established.SetValue(null, false);
            using var pm = new PatientManagerStandIn(session);
            try
            {
                Communication.EntryPoint = "http://localhost:" + pm.Port + "/";
                Communication.Initialize();
                test(pm);
            }
            finally
            {
                if (Link.Socket != socket) Link.Socket?.Dispose();
                Link.Socket = socket;
                Communication.EntryPoint = entryPoint;
                s_Established.SetValue(null, established);
            }
        }

        /// <summary>
        /// Closes the link's socket, as the end of the program does.
        /// </summary>
        public static void Close()
        {
            Link.Socket?.Dispose();
            Link.Socket = null;
        }
    }

    /// <summary>
    /// The stand-in as a child process; keeps the lines it prints.
    /// </summary>
    public sealed class PatientManagerStandIn : IDisposable
    {
        readonly List<string> _lines = new List<string>();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pm-link-" + Guid.NewGuid().ToString("N"));
        readonly Process _process;
        public readonly int Port;

        public PatientManagerStandIn(string session)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "session.json"), session);
            var start = new ProcessStartInfo("node") { WorkingDirectory = Example.Scene.Root, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { "stubs/patient-manager/server.js", Path.Combine(Folder, "session.json"), "--store", Path.Combine(Folder, "store.json"), "--port", Port.ToString() })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add("# stderr " + e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!TestHost.StepUntil(() => Received("# listening " + Port), 10))
            {
                Dispose();
                Assert.Fail("The stand-in did not start: " + this);
            }
        }

        /// <summary>
        /// The names of the events received, in order.
        /// </summary>
        public List<string> Events()
        {
            lock (_lines) return _lines.Where(l => !l.StartsWith("#")).Select(l => l.Split(' ')[0]).ToList();
        }

        public override string ToString()
        {
            lock (_lines) return string.Join("\n", _lines);
        }

        public bool Received(string line)
        {
            lock (_lines) return _lines.Contains(line);
        }

        /// <summary>
        /// The payload of the last event of that name received, or null.
        /// </summary>
        public JArray Payload(string eventName)
        {
            string line;
            lock (_lines) line = _lines.LastOrDefault(l => l.StartsWith(eventName + " "));
            return line == null ? null : JArray.Parse(line.Substring(eventName.Length + 1));
        }

        public void Type(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (_process != null)
            {
                try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
                _process.Dispose();
            }
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
