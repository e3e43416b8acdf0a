using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Operator editor for the list of trial angles: keeps between 4 and 24 input fields, six per row
/// container.
/// </summary>
public class MeasuresBlock : MonoBehaviour
{
    private List<GameObject> _elements = new List<GameObject>();

    private List<InputField> _inputFields = new List<InputField>();

    private List<GameObject> _emptyElements = new List<GameObject>();

    private int elementCount = 4;

    public GameObject template_element;

    public InputField inputFieldCount;

    public Button button_Remove;

    public Button button_Add;

    public RectTransform RandomButton;

    public Transform[] elementsContainers;

    private void Start()
    {
        // Seeds from the clock so SpecialRandom gives a different order each session.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
        try
        {
            elementCount = int.Parse(inputFieldCount.text);
        }
        catch (Exception)
        {
            // An unreadable count falls back to the maximum of 24 fields.
            elementCount = 24;
        }
        Refresh();
    }

    /// <summary>
    /// Refresh runs every frame, so Add, Remove and Set only change elementCount and the layout
    /// follows on the next frame.
    /// </summary>
    private void Update()
    {
        Refresh();
        button_Remove.interactable = elementCount > 4;
        button_Add.interactable = elementCount < 24;
    }

    private void Refresh()
    {
        int num = _elements.Count;
        if (elementCount < num)
        {
            foreach (GameObject item in _emptyElements)
            {
                UnityEngine.Object.Destroy(item);
            }
            _emptyElements.Clear();
            // Removes from the end so labels 1..n stay in order and _elements and _inputFields
            // stay index-aligned.
            while (_elements.Count > elementCount && _elements.Count > 0)
            {
                UnityEngine.Object.Destroy(_elements[_elements.Count - 1].gameObject);
                _elements.RemoveAt(_elements.Count - 1);
                _inputFields.RemoveAt(_inputFields.Count - 1);
            }
            // Empty placeholders pad the last row to a multiple of six, e.g. 10 fields get 2
            // fillers.
            while ((elementCount + _emptyElements.Count) % 6 != 0)
            {
                GameObject gameObject = new GameObject();
                gameObject.AddComponent<RectTransform>();
                gameObject.transform.SetParent(elementsContainers[_elements.Count / 6]);
                _emptyElements.Add(gameObject);
            }
            inputFieldCount.text = elementCount.ToString("F0");
        }
        else if (elementCount > num)
        {
            foreach (GameObject item2 in _emptyElements)
            {
                UnityEngine.Object.Destroy(item2);
            }
            _emptyElements.Clear();
            // Also capped at 24, the number of slots the six-per-row containers can hold.
            while (_elements.Count < elementCount && _elements.Count < 24)
            {
                InputField item = InstantiateNewElement();
                _elements.Add(item.transform.parent.gameObject);
                _inputFields.Add(item);
            }
            while ((elementCount + _emptyElements.Count) % 6 != 0)
            {
                GameObject gameObject2 = new GameObject();
                gameObject2.AddComponent<RectTransform>();
                gameObject2.transform.SetParent(elementsContainers[_elements.Count / 6]);
                _emptyElements.Add(gameObject2);
            }
            inputFieldCount.text = elementCount.ToString("F0");
        }

        // Places the random button just after the last row in use: 7..12 fields put it at index 2.
        RandomButton.SetSiblingIndex(1 + Mathf.RoundToInt((elementCount - 1) / 6));
    }

    public void SetMeasuresArray(List<float> angles)
    {
        elementCount = Mathf.Clamp(angles.Count, 4, 24);
        Refresh();
        // Angles beyond the clamped count of 24 are dropped.
        for (int i = 0; i < Mathf.Min(angles.Count, elementCount); i++)
        {
            // Written with a dot whatever the current culture, matching the rest of the editor.
            _inputFields[i].text = angles[i].ToString("F1").Replace(',', '.');
        }
    }

    private InputField InstantiateNewElement()
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(template_element, elementsContainers[_elements.Count / 6]);
        gameObject.transform.Find("Label").GetComponent<Text>().text = (_elements.Count + 1).ToString();
        return gameObject.transform.Find("InputField").GetComponent<InputField>();
    }

    public void Add()
    {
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
        // Turns dots back to commas before parsing; anything that fails to parse becomes 0.
        return (from x in _inputFields
                select ParseFloat(x.text.Replace('.', ','), 0f)).ToArray();
    }

    public void OnEndEdit_InputFieldCount(InputField inputField)
    {
        if (inputField.text != elementCount.ToString("F0"))
        {
            try
            {
                // Rounds down to an even count, then clamps, e.g. 7 becomes 6 and 30 becomes 24.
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
        float num = ParseFloat(inputField.text.Replace('.', ','), 0f);
        Debug.Log("InputFieldMeasure : " + inputField.text + " -> " + num + " -> " + num.ToString("F1").Replace(',', '.'));
        inputField.text = num.ToString("F1").Replace(',', '.');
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
        // The first half of the fields gets random angles and the second half gets their opposites
        // in shuffled order, so every angle appears with both signs.
        int num = (int)Math.Floor((double)_inputFields.Count / 2.0);
        Debug.Log("Count = " + num + " First values from 0 to " + (num - 1) + " last values from " + num + " to " + (_inputFields.Count - 1));
        Debug.Log("Clear inputFields");
        foreach (InputField inputField in _inputFields)
        {
            inputField.text = "";
        }
        int[] array = new int[18]
        {
            -45, -40, -35, -30, -25, -20, -15, -10, -5, 5,
            10, 15, 20, 25, 30, 35, 40, 45
        };
        bool[] array2 = new bool[18];
        for (int i = 0; i < array2.Length; i++)
        {
            array2[i] = false;
        }
        Debug.Log("Assigned values : {" + string.Join(";", from x in array2.ToList() select x.ToString()) + "}");
        for (int j = 0; j < num; j++)
        {
            // Each of the 18 magnitudes is used once before any repeats.
            if (j % 18 == 0)
            {
                for (int k = 0; k < array2.Length; k++)
                {
                    array2[k] = false;
                }
            }
            int num2 = UnityEngine.Random.Range(0, array2.Length);
            Debug.Log("Choosen random value : " + num2);
            while (array2[num2])
            {
                num2 = (num2 + 1) % array2.Length;
                Debug.Log("Already assigned! New random value : " + num2);
            }
            array2[num2] = true;
            Debug.Log("Assigned values : {" + string.Join(";", from x in array2.ToList() select x.ToString()) + "}");
            int num3 = array[num2];
            int num4 = j;
            int num5 = UnityEngine.Random.Range(0, num);
            // Probes for a free slot in the second half and avoids putting the opposite at the
            // same position as its source, except for the last pair.
            while (_inputFields[num + num5].text != "" || (num5 == num4 && j < num - 1))
            {
                num5 = (num5 + 1) % num;
            }
            _inputFields[num4].text = num3.ToString("F1").Replace(",", ".");
            _inputFields[num5 + num].text = (-num3).ToString("F1").Replace(",", ".");
            Debug.Log("Assign value " + num3 + " to " + num4);
            Debug.Log("Assign value " + -num3 + " to " + (num5 + num) + " (" + num5 + ")");
        }
    }
}
