/*
 * Status card that shows the icon, label and colour of a device's StateIndex, plus a localized sub
 * label for its usage. The states list is indexed by the enum's int value. Its entries must
 * therefore run Disconnected, Searching, Connected, Started at positions 0 to 3. SetState caches
 * the last index, so repeated calls with the same value do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solvira.Utility.UI;

namespace Solvira.Device.External.UI
{
    [ExecuteAlways]
    public class UIDeviceState : MonoBehaviour
    {
        [System.Serializable]
        public class State
        {
            public Sprite icon;
            public string label;
            public Color color;
        }
        public enum StateIndex
        {
            /// <summary>
            /// -1 is never used as a list index; SetState records it and leaves the visuals as they
            /// were.
            /// </summary>
            None = -1,
            Disconnected = 0,
            Searching = 1,
            Connected = 2,
            Started = 3,
        }

        public List<State> states = new List<State>();
        public Image stateIcon;
        public Text stateLabel;
        public Text stateSubLabel;
        public Image stateBackground;

        StateIndex _previous_index = StateIndex.None;

        void Start()
        {
            // _previous_index starts at None, so this first Disconnected call always applies.
            SetState(StateIndex.Disconnected);
            SetUsageLabel(Platform.Usage.Disabled);
        }

        public void SetUsageLabel(Platform.Usage usage)
        {
            // Builds the term from the lowercase enum name, e.g. Required gives
            // "device_usage_required".
            stateSubLabel.text = Localization.GetTranslation("device_usage_" + usage.ToString().ToLower(), null);
        }

        public void SetState(StateIndex index)
        {
            if (_previous_index == index)
                return;

            _previous_index = index;
            // Recorded before this check, so a later switch back to the earlier state repaints the
            // card.
            if (index == StateIndex.None)
                return;

            stateIcon.sprite = states[(int)index].icon;
            stateIcon.color = states[(int)index].color;

            stateLabel.text = Localization.GetTranslation(states[(int)index].label, null);
            stateLabel.color = states[(int)index].color;

            // The background moves 10% from a dark grey toward the state colour.
            stateBackground.color = Color.Lerp(new Color(61 / 255f, 64 / 255f, 69 / 255f), stateIcon.color, 0.1f);
        }

    }

}
