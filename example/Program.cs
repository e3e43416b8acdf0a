using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the program as the engine's player would: the scene's root objects, then the
    /// start-up methods, then frames until the program quits. Each line typed on standard input
    /// names a key (e.g. Space, C, F) that is pressed for one frame.
    /// </summary>
    public static class Program
    {
        const float FrameDuration = 1f / 90f;

        public static void Main()
        {
            var typedKeys = new ConcurrentQueue<KeyCode>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (Enum.TryParse(line.Trim(), true, out KeyCode key)) typedKeys.Enqueue(key);
                    else Console.WriteLine($"Unknown key: {line}");
                }
            }) { IsBackground = true }.Start();

            Scene.SetDataPath();
            Scene.Build();
            EngineHost.RunStartupMethods(typeof(Solvira.Tools.SolviraPackage).Assembly);

            var clock = Stopwatch.StartNew();
            KeyCode? pressed = null;
            while (!EngineHost.QuitRequested)
            {
                if (pressed.HasValue) Input.SetKey(pressed.Value, false);
                pressed = typedKeys.TryDequeue(out var key) ? key : null;
                if (pressed.HasValue) Input.SetKey(pressed.Value, true);

                EngineHost.Step(FrameDuration);
                int wait = (int)(FrameDuration * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
                clock.Restart();
            }
            // The player ends its process when it quits, whatever threads are still running.
            Environment.Exit(0);
        }
    }
}
