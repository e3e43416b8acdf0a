/*
 * Stores measurement results in GPv3 results as four flat arrays: angle, start angle, head angle
 * and target head angle. Each RecordData reads every array back, sets one slot and writes it
 * again. It also keeps a jagged array under "angleResult", shaped by inclination mode.
 */
using Solvira;
using UnityEngine;
public static class Results
{
    private static int ArrayLength
    {
        // With 12 angles and 3 inclination head angles this is 36; outside inclination mode it is
        // just the angle count.
        get { return Variables.Angles.Length * (Variables.InclinaisonMode ? Variables.InclinaisonHeadAngles.Length : 1); }
    }
    private static float[] Measures
    {
        // A missing result, or one that is not a float[], reads as a fresh zero array of
        // ArrayLength.
        get { return TryParseFloatArray("result_measures", new float[ArrayLength]); }
        set { PatientManager.GPv3.TrySetResult<object>("result_measures", value); }
    }
    private static float[] MeasuresFrom
    {
        get { return TryParseFloatArray("result_from", new float[ArrayLength]); }
        set { PatientManager.GPv3.TrySetResult<object>("result_from", value); }
    }
    private static float[] HeadAngles
    {
        get { return TryParseFloatArray("result_head_angles", new float[ArrayLength]); }
        set { PatientManager.GPv3.TrySetResult<object>("result_head_angles", value); }
    }
    private static float[] Inclinaisons
    {
        get { return TryParseFloatArray("result_inclinaison", new float[ArrayLength]);  }
        set { PatientManager.GPv3.TrySetResult<object>("result_inclinaison", value); }
    }

    private static float[][] _legacyResultArray;

    public static void RecordData(int measureIndex, int inclinaisonIndex, float angle, float angleFrom,float headAngle, float targetHeadAngle)
    {
        // Slots are grouped by inclination: with 12 angles, measure 4 at inclination 2 goes to
        // slot 2 × 12 + 4 = 28.
        int index = inclinaisonIndex * Variables.Angles.Length + measureIndex;
        Measures = FillArray(Measures, index, angle);
        MeasuresFrom = FillArray(MeasuresFrom, index, angleFrom);
        HeadAngles = FillArray(HeadAngles, index, headAngle);
        Inclinaisons = FillArray(Inclinaisons, index, targetHeadAngle);


        if (Variables.InclinaisonMode)
        {
            // Allocated on the first record and reused afterwards, so its shape follows the mode
            // and counts at that first call.
            if (_legacyResultArray == null)
            {
                _legacyResultArray = new float[Variables.InclinaisonHeadAngles.Length][];
                for (int i = 0; i < _legacyResultArray.Length; i++)
                {
                    _legacyResultArray[i] = new float[Variables.Angles.Length];
                }
            }
            _legacyResultArray[inclinaisonIndex][measureIndex] = angle;
        }
        else
        {
            if (_legacyResultArray == null)
            {
                _legacyResultArray = new float[Variables.Angles.Length][];
                for (int i = 0; i < _legacyResultArray.Length; i++)
                {
                    _legacyResultArray[i] = new float[2]; ;
                }
            }
            // Outside inclination mode each angle keeps an [angle, headAngle] pair.
            _legacyResultArray[measureIndex][0] = angle;
            _legacyResultArray[measureIndex][1] = headAngle;
        }

        PatientManager.GPv3.TrySetResult<object>("angleResult", _legacyResultArray);
    }
    private static float[] FillArray(float[] array, int index, float value)
    {
        // An index outside the array leaves it unchanged, and the array is still written back.
        if(index >= 0 && index < array.Length)
        {
            array[index] = value;
        }
        return array;
    }

    private static float[] TryParseFloatArray(string key, float[] defaultValue)
    {
        try
        {
            // The as cast yields null for any other stored type, which falls back to the default.
            float[] array = PatientManager.GPv3.GetResult<object>(key) as float[];
            if (array == null) return defaultValue;
            else return array;
        }
        catch
        {
            return defaultValue;
        }
    }
}
