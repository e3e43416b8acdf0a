using System.Collections.Generic;
using Solvira;
using UnityEngine;

/// <summary>
/// The look of a limb for each sport (a glove, a bat...): shows the current sport's element and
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

    private VisualElementBySport _shown;

    /// <summary>
    /// The element of the current sport, else the first one; null when there is none.
    /// </summary>
    public VisualElementBySport CurrentVisualElementBySport
    {
        get
        {
            Sport sport = PersistentSingleton<Variables>.Instance.Sport;
            VisualElementBySport element = elements.Find(e => e.sport == sport);
            return element ?? (elements.Count > 0 ? elements[0] : null);
        }
    }

    private void Update()
    {
        // Swaps the elements only when the sport changes, so the controller handler can still
        // hide its element while its pose is lost.
        VisualElementBySport current = CurrentVisualElementBySport;
        if (current != _shown)
        {
            _shown = current;
            foreach (VisualElementBySport element in elements)
            {
                element.elementTransform.gameObject.SetActive(element == current);
            }
        }
    }
}
