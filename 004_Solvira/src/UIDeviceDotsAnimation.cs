/*
 * Pulses the scale of every child Image in a travelling wave. A position cycles through the dot
 * indices at animationSpeed units per second. Each dot's scale is lerped from min to max by its
 * distance to that position.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDeviceDotsAnimation : MonoBehaviour
{
    public float animationSpeed = 5;
    public float animationLength = 1.5f;
    
    private Image[] _dots;

    public float min = 0.75f;
    public float max = 1f;
    
    // Start is called before the first frame update
    void Start()
    {
        // GetComponentsInChildren includes an Image on this object itself.
        _dots = GetComponentsInChildren<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        float currentPos = (Time.time * animationSpeed) % _dots.Length;
        for (int i = 0; i < _dots.Length; i++)
        {
            float coeff;
            // Dots ahead of the position are measured against it shifted one loop further, so the
            // wave wraps around. With 4 dots, speed 5 and time 1, currentPos is 1: dot 3 uses 5,
            // giving a distance of 2.
            if (i > currentPos)
                coeff = getCoeff(i, currentPos + _dots.Length);
            else
                coeff = getCoeff(i, currentPos);
            
            _dots[i].transform.localScale = Vector3.one * Mathf.Lerp(min, max, coeff);
        }
    }

    float getCoeff(int i, float time)
    {
        float dif = Mathf.Abs(time - i);
        
        // Distances past animationLength fold back. With length 1.5, a distance of 2 becomes 1.0.
        // Lerp clamps the result, so the dot at the position gets min scale and dots at distance 1
        // or more get max scale.
        if(dif > animationLength)
        {
            dif = (2 * animationLength) - dif;
        }
        
        return dif;
    }
}
