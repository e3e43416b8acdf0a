/*
 * Keeps a single registered instance and a flag for the asteroids. Toggling flips the flag and
 * sets the second child of every direct child inactive when enabled and active when disabled.
 */
using UnityEngine;

public class TunnelAsteroidsManager : MonoBehaviour
{
    public static TunnelAsteroidsManager instance;
    private bool asteroidsAreEnabled = false;

    void Awake(){
        if (instance == null){
            instance = this;
        }else{
            Destroy(this);
        }
    }

    public bool AsteroidsAreEnabled()
    {
        return asteroidsAreEnabled;
    }

    public void ToggleAsteroids(){
        asteroidsAreEnabled = !asteroidsAreEnabled;
        if (asteroidsAreEnabled){
            foreach (Transform child in transform)
            {
                // Each direct child must have at least two children, otherwise GetChild(1) throws.
                child.GetChild(1).gameObject.SetActive(false);
            }
        }
        else{
            foreach (Transform child in transform)
            {
                child.GetChild(1).gameObject.SetActive(true);
            }
        }
    }
}
