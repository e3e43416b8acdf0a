using System.Collections.Generic;
using Solvira.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Utility
{
    /// <summary>
    /// Shows the latest log entries over the scene; the project's console key shows or hides it.
    /// </summary>
    public class InGameConsole : MonoBehaviour
    {
        public Text output;
        public int maxLines = 30;

        readonly Queue<string> _lines = new Queue<string>();

        void OnEnable()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        void OnDisable()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            lock (_lines)
            {
                _lines.Enqueue(type == LogType.Log ? condition : $"[{type}] {condition}");
                while (_lines.Count > maxLines) _lines.Dequeue();
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(Projects.GetProject().PackageData.console_keycode))
            {
                output.gameObject.SetActive(!output.gameObject.activeSelf);
            }

            if (output.gameObject.activeSelf)
            {
                lock (_lines) output.text = string.Join("\n", _lines);
            }
        }
    }
}
