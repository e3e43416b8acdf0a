/*
 * Manages an editable grid of 4 to 24 angle fields, laid out six per row across
 * elementsContainers, with a count field and add/remove buttons. Add, Remove, Set and the count
 * field only change elementCount. Update calls Refresh every frame, and Refresh creates or
 * destroys elements to match that count, then pads the last row with empty spacers so it keeps six
 * slots. Values are shown with a dot and read back by turning dots into commas and parsing with a
 * comma separator. SpecialRandom fills the first half of the fields with angles and the second
 * half with their negations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MeasuresBlock : MonoBehaviour
{
    /// <summary>
    /// Element roots, kept in the same order and count as _inputFields so index i refers to the
    /// same row entry in both lists.
    /// </summary>
    private List<GameObject> _elements = new List<GameObject>();

    private List<InputField> _inputFields = new List<InputField>();

    /// <summary>
    /// Spacer objects that pad the last row up to six slots. They are rebuilt each time the count
    /// changes.
    /// </summary>
    private List<GameObject> _emptyElements = new List<GameObject>();

    /// <summary>
    /// The wanted count. The lists only catch up with it when Refresh runs.
    /// </summary>
    private int elementCount = 4;

    public GameObject template_element;

    public InputField inputFieldCount;

    public Button button_Remove;

    public Button button_Add;

    public RectTransform RandomButton;

    public Transform[] elementsContainers;

    private void Start()
    {
        // Seeds Unity's generator from the clock, truncating the tick count to int.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
        try
        {
            // A count field that cannot be parsed falls back to the maximum of 24.
            elementCount = int.Parse(inputFieldCount.text);
        }
        catch (Exception)
        {
            elementCount = 24;
        }
        Refresh();
    }

    private void Update()
    {
        Refresh();
        button_Remove.interactable = elementCount > 4;
        button_Add.interactable = elementCount < 24;
    }

    private void Refresh()
    {
        // When the counts already match, only the Random button's position is updated.
        int currentCount = _elements.Count;
        if (elementCount < currentCount)
        {
            foreach (GameObject emptyElement in _emptyElements)
            {
                UnityEngine.Object.Destroy(emptyElement);
            }
            _emptyElements.Clear();
            // Elements are removed from the end so the labels stay numbered 1..n without gaps.
            while (_elements.Count > elementCount && _elements.Count > 0)
            {
                UnityEngine.Object.Destroy(_elements[_elements.Count - 1].gameObject);
                _elements.RemoveAt(_elements.Count - 1);
                _inputFields.RemoveAt(_inputFields.Count - 1);
            }
            // Padding example: with 10 elements, two spacers are added (10 + 2 = 12), parented to
            // container 10/6 = 1, the row holding elements 7 to 10.
            while ((elementCount + _emptyElements.Count) % 6 != 0)
            {
                GameObject emptyElement = new GameObject();
                emptyElement.AddComponent<RectTransform>();
                emptyElement.transform.SetParent(elementsContainers[_elements.Count / 6]);
                _emptyElements.Add(emptyElement);
            }
            inputFieldCount.text = elementCount.ToString("F0");
        }
        else if (elementCount > currentCount)
        {
            foreach (GameObject emptyElement in _emptyElements)
            {
                UnityEngine.Object.Destroy(emptyElement);
            }
            _emptyElements.Clear();
            // The extra 24 bound caps creation even if elementCount was set higher directly.
            while (_elements.Count < elementCount && _elements.Count < 24)
            {
                InputField inputField = InstantiateNewElement();
                // Find with a plain name looks only at direct children, so the field's parent is
                // the element root.
                _elements.Add(inputField.transform.parent.gameObject);
                _inputFields.Add(inputField);
            }
            while ((elementCount + _emptyElements.Count) % 6 != 0)
            {
                GameObject emptyElement = new GameObject();
                emptyElement.AddComponent<RectTransform>();
                emptyElement.transform.SetParent(elementsContainers[_elements.Count / 6]);
                _emptyElements.Add(emptyElement);
            }
            inputFieldCount.text = elementCount.ToString("F0");
        }

        // The button goes after the last used row. With 10 elements, (10 - 1)/6 is 1 in integer
        // division, giving sibling index 2.
        RandomButton.SetSiblingIndex(1 + Mathf.RoundToInt((elementCount - 1) / 6));
    }

    public void SetMeasuresArray(List<float> angles)
    {
        elementCount = Mathf.Clamp(angles.Count, 4, 24);
        // Refresh runs at once so _inputFields already holds enough fields before they are
        // written. With fewer than 4 angles, the remaining fields keep their old text.
        Refresh();
        for (int i = 0; i < Mathf.Min(angles.Count, elementCount); i++)
        {
            _inputFields[i].text = angles[i].ToString("F1").Replace(',', '.');
        }
    }

    private InputField InstantiateNewElement()
    {
        GameObject element = UnityEngine.Object.Instantiate(template_element, elementsContainers[_elements.Count / 6]);
        // Labels are 1-based and taken from the count before the new element is added.
        element.transform.Find("Label").GetComponent<Text>().text = (_elements.Count + 1).ToString();
        return element.transform.Find("InputField").GetComponent<InputField>();
    }

    public void Add()
    {
        // Add and Remove step by two, keeping the count even within 4 to 24.
        elementCount = Mathf.Clamp(elementCount + 2, 4, 24);
    }

    public void Remove()
    {
        elementCount = Mathf.Clamp(elementCount - 2, 4, 24);
    }

    public void Set(int value)
    {
        elementCount = Mathf.Clamp(value, 4, 24);
    }

    public float[] GetMeasuresArray()
    {
        // A field whose text cannot be parsed reads as 0.
        return (from x in _inputFields
                select ParseFloat(x.text.Replace('.', ','), 0f)).ToArray();
    }

    public void OnEndEdit_InputFieldCount(InputField inputField)
    {
        if (inputField.text != elementCount.ToString("F0"))
        {
            try
            {
                // Rounds down to an even count within 4 to 24: "7" gives 6, "3" gives 2 and then
                // 4, and "30" gives 24. The value is read from inputFieldCount, not from the
                // argument.
                elementCount = Mathf.RoundToInt(Mathf.Clamp(Mathf.Floor(int.Parse(inputFieldCount.text) / 2f) * 2f, 4f, 24f));
            }
            catch (Exception)
            {
                elementCount = 24;
            }
            inputField.text = elementCount.ToString("F0");
            Set(elementCount);
        }
    }

    public void OnEndEdit_InputFieldMeasure(InputField inputField)
    {
        float value = ParseFloat(inputField.text.Replace('.', ','), 0f);
        Debug.Log("InputFieldMeasure : " + inputField.text + " -> " + value + " -> " + value.ToString("F1").Replace(',', '.'));
        // Rewrites the field in its normal one-decimal form, so "12" becomes "12.0" and unreadable
        // text becomes "0.0".
        inputField.text = value.ToString("F1").Replace(',', '.');
    }

    private float ParseFloat(string str, float defaultValue = 0f)
    {
        try
        {
            // The callers turn dots into commas, so a comma is the decimal separator whatever the
            // culture.
            return float.Parse(str, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," });
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public void SpecialRandom()
    {
        Debug.Log("Fill with Special Random angles");
        // With 10 fields, halfCount is 5: fields 0 to 4 get angles and fields 5 to 9 get their
        // negations. With an odd count, the last field stays empty.
        int halfCount = (int)Math.Floor((double)_inputFields.Count / 2.0);
        Debug.Log("Count = " + halfCount + " First values from 0 to " + (halfCount - 1) + " last values from " + halfCount + " to " + (_inputFields.Count - 1));
        Debug.Log("Clear inputFields");
        foreach (InputField inputField in _inputFields)
        {
            inputField.text = "";
        }
        // Eighteen candidates from -45 to 45 in steps of 5, with no zero.
        int[] angles = new int[18]
        {
            -45, -40, -35, -30, -25, -20, -15, -10, -5, 5,
            10, 15, 20, 25, 30, 35, 40, 45
        };
        bool[] assigned = new bool[18];
        for (int i = 0; i < assigned.Length; i++)
        {
            assigned[i] = false;
        }
        Debug.Log("Assigned values : {" + string.Join(";", from x in assigned.ToList() select x.ToString()) + "}");
        for (int j = 0; j < halfCount; j++)
        {
            // The pool resets at every 18th pick. halfCount is at most 12 when there are at most
            // 24 fields, so no angle repeats within one call.
            if (j % 18 == 0)
            {
                for (int k = 0; k < assigned.Length; k++)
                {
                    assigned[k] = false;
                }
            }
            int angleIndex = UnityEngine.Random.Range(0, assigned.Length);
            Debug.Log("Choosen random value : " + angleIndex);
            // A taken index moves forward to the next free one, wrapping past the end.
            while (assigned[angleIndex])
            {
                angleIndex = (angleIndex + 1) % assigned.Length;
                Debug.Log("Already assigned! New random value : " + angleIndex);
            }
            assigned[angleIndex] = true;
            Debug.Log("Assigned values : {" + string.Join(";", from x in assigned.ToList() select x.ToString()) + "}");
            int angle = angles[angleIndex];
            int oppositeIndex = UnityEngine.Random.Range(0, halfCount);
            // Picks a random empty slot in the second half. It avoids offset j so a value's
            // negation does not sit at the same position, except on the last pick, where the only
            // empty slot may be offset j. At step j, halfCount - j slots are still free, so the
            // loop always finds one.
            while (_inputFields[halfCount + oppositeIndex].text != "" || (oppositeIndex == j && j < halfCount - 1))
            {
                oppositeIndex = (oppositeIndex + 1) % halfCount;
            }
            _inputFields[j].text = angle.ToString("F1").Replace(",", ".");
            // The negation lands at offset oppositeIndex in the second half, so every angle and
            // its opposite appear once each.
            _inputFields[oppositeIndex + halfCount].text = (-angle).ToString("F1").Replace(",", ".");
            Debug.Log("Assign value " + angle + " to " + j);
            Debug.Log("Assign value " + -angle + " to " + (oppositeIndex + halfCount) + " (" + oppositeIndex + ")");
        }
    }
}
