using System.Collections.Generic;
using Solvira;
using UnityEngine;

/// <summary>
/// The look of a limb for each sport (a glove, a bat...): gives the current sport's element, which
/// tells a gripping hand where a caught ball sits.
/// </summary>
public class LimbVisualElement : MonoBehaviour
{
    [System.Serializable]
    public class VisualElementBySport
    {
        public Sport sport;
        public Transform elementTransform;
        /// <summary>
        /// Local pose of a caught ball in the hand.
        /// </summary>
        public Vector3 grabbedPosition;
        public bool grabbedForceRotation;
        public Vector3 grabbedRotation;
        /// <summary>
        /// How far the grip animation closes while a ball is held, from 0 to 1.
        /// </summary>
        public float gripAnimationLimit = 1f;

        public Animator GetAnimator()
        {
            return elementTransform != null ? elementTransform.GetComponentInChildren<Animator>() : null;
        }
    }

    public List<VisualElementBySport> elements = new List<VisualElementBySport>();

    /// <summary>
    /// The element of the current sport; null when there is none.
    /// </summary>
    public VisualElementBySport CurrentVisualElementBySport
    {
        get
        {
            Sport sport = PersistentSingleton<Variables>.Instance.Sport;
            return elements.Find(e => e.sport == sport);
        }
    }
}
