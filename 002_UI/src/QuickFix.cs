/*
 * Three seconds after start, deactivates the object named "Canvas - ScreenShot" if GameObject.Find
 * returns it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuickFix : MonoBehaviour
{

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitForSeconds(3);

        GameObject screenShotCanvas = GameObject.Find("Canvas - ScreenShot");
        if(screenShotCanvas != null) {
            screenShotCanvas.SetActive(false);
        }

        yield return null;
    }
}
