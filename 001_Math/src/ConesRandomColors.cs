/*
 * Colours each child of the container, or of this object when no container is set. Each child gets
 * a random colour from the list, or a fully random HSV colour when the list is empty, and this
 * runs at start when autoStart is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConesRandomColors : MonoBehaviour
{
    public List<Color> possibleColors = new List<Color>();
    public Transform conesContainer;
    public bool autoStart = true;
    
    void Start()
    {
        if(autoStart) 
        {
            ChangeColors();
        }
    }

    public void ChangeColors()
    {

        int nbrOfColors = possibleColors.Count;

        Transform container = conesContainer == null ? transform : conesContainer.transform;

            
        for(int i = 0; i < container.childCount; ++i)
        {
            Transform child = container.GetChild(i);
            if(child != null) {
                if(nbrOfColors <= 0) {
                    // Assigning random random color
                    child.GetComponent<Renderer>().material.color = Random.ColorHSV();
                }
                else {
                    // The integer Random.Range excludes its upper bound, so each list index can be
                    // chosen and nothing past the end.
                    child.GetComponent<Renderer>().material.color = possibleColors[Random.Range(0, nbrOfColors)];
                }
            }
        }
    }
}
