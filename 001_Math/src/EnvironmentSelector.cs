/*
 * Shows the terrain and extra objects for the selected sport and hides all the others. ChangeSport
 * only records the request, and Update applies it on the next frame. When no entry matches the
 * sport, the terrain at index fallback is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentSelector : MonoBehaviour
{
    private Sport selected;
    /// <summary>
    /// asked holds the requested sport and selected holds the one shown. Both start at the default
    /// Sport value, so Start shows that sport's terrain.
    /// </summary>
    private Sport asked;

    public int fallback;

    public List<TerrainSport> terrains = new List<TerrainSport>();

    // Start is called before the first frame update
    void Start()
    {
        ChangeTerrain();
    }

    // Update is called once per frame
    void Update()
    {
        if(asked != selected) {
            selected = asked;

            ChangeTerrain();
        }
    }

    public void ChangeSport(Sport sport) {
        asked = sport;
    }

    private void ChangeTerrain() {
        int childIndex = -1;
        for(int i = 0; i < terrains.Count; ++i) {
            terrains[i].SetActive(false);
            // If a sport has duplicate entries, the last one wins.
            if(terrains[i].sport == selected) {
                childIndex = i;
            }
        }

        if(childIndex >= 0) {
            terrains[childIndex].SetActive(true);
        }
        else {
            terrains[fallback].SetActive(true);
        }

    }

    /// <summary>
    /// Serializable so the list can be edited in the inspector. SetActive switches the terrain and
    /// every extra object together.
    /// </summary>
    [System.Serializable]
    public class TerrainSport {
        public Sport sport;
        public GameObject terrain;
        public List<GameObject> external;

        public void SetActive(bool value) {
            terrain.SetActive(value);
            foreach(GameObject o in external) {
                o.SetActive(value);
            }
        }
    }
}
