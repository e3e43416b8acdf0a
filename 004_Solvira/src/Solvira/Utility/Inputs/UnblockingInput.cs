/*
 * Tracks keyboard state by polling every KeyCode and keeping the keys held at the latest scan and
 * at the scan before it. Key-down and key-up edges are the difference between those two lists.
 * Every query runs Update first, which rescans at most once per frame. If no query runs for some
 * frames, an edge compares against the last scan rather than the previous frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Utility.Inputs
{
    public class UnblockingInput
    {
        List<KeyCode> _pressed = new List<KeyCode>();
        List<KeyCode> _pressedPrevious = new List<KeyCode>();
        /// <summary>
        /// Static and filled again by every constructor, so all instances scan the same list of
        /// KeyCode values.
        /// </summary>
        static Array s_keycodes;

        /// <summary>
        /// Starts at -1, which matches no frame count, so the constructor's Update always scans
        /// once.
        /// </summary>
        private long lastUpdateTime = -1;

        public UnblockingInput()
        {
            s_keycodes = Enum.GetValues(typeof(KeyCode));

            Update();
        }

        private void Update()
        {
            // Rescans only when the frame changed, so several queries within one frame share one
            // snapshot and GetKeyDown does not flip to false between them.
            if (lastUpdateTime != Time.frameCount)
            {
                // Copying before the scan changes _pressed keeps the previous list from sharing
                // the same object.
                _pressedPrevious = new List<KeyCode>(_pressed);

                // Scans the KeyCode members by value: their numbers are sparse, up to 509.
                foreach (KeyCode keyCode in s_keycodes)
                {
                    if (Input.GetKey(keyCode))
                    {
                        if (!_pressed.Contains(keyCode))
                        {
                            _pressed.Add(keyCode);
                        }
                    }
                    else if (_pressed.Contains(keyCode))
                    {
                        _pressed.Remove(keyCode);
                    }
                }

                lastUpdateTime = Time.frameCount;
            }
        }

        public bool GetKeyDown(KeyCode keyCode)
        {
            Update();
            // A key held at the latest scan but not the one before it reports true for that whole
            // frame. A key held at both scans reports false.
            return _pressed.Contains(keyCode) && !_pressedPrevious.Contains(keyCode);
        }

        public bool GetKey(KeyCode keyCode)
        {
            Update();
            return _pressed.Contains(keyCode);
        }

        public bool GetKeyUp(KeyCode keyCode)
        {
            Update();
            // True only for keys that were held at the previous scan and are released at the
            // latest one.
            return !_pressed.Contains(keyCode) && _pressedPrevious.Contains(keyCode);
        }

        public bool IsControlPressed()
        {
            Update();
            return GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl);
        }

        public bool IsShiftPressed()
        {
            Update(); 
            return GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
        }

        public bool IsAltPressed()
        {
            Update();
            return GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt);
        }
    }
}
