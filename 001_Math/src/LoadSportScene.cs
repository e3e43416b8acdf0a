using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Publishes the anchor of the current sport's environment (where the score text goes) when the
/// sport changes; listens to GameManager.onSportChange.
/// </summary>
public class LoadSportScene : MonoBehaviour
{
    public static Transform ANCHOR;
    /// <summary>
    /// Set with ANCHOR; GameManager clears it once it has moved the score text.
    /// </summary>
    public static bool ANCHOR_DIRTY;

    [System.Serializable]
    public class SportAnchor
    {
        public Sport sport;
        public Transform anchor;
    }

    public List<SportAnchor> anchors = new List<SportAnchor>();

    /// <summary>
    /// A sport with no anchor leaves the score text where it is.
    /// </summary>
    public void ChangeSport(Sport sport)
    {
        SportAnchor found = anchors.Find(a => a.sport == sport);
        ANCHOR = found != null ? found.anchor : null;
        ANCHOR_DIRTY = true;
    }
}
