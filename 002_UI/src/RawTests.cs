/*
 * When initialization fires, clears the timestamp, static_x and static_y result columns. It also
 * builds a 90 Hz Resampler whose callback writes each resampled Vector2 and its time into those
 * three results, then appends them as one row.
 */
using System;
using UnityEngine;

public class RawTests : MonoBehaviour
{
    [SerializeField]
    private bool record;

    private float initialTime;
    private float previousTime;
    private float time;
    private float recordTime;
    private float deltaTime;

    private Vector2 cop;

    private const float FIXED_HZ_RATE = 1f / 90.0f;
    private Resampler<Vector2> resampler;

    void Awake()
    {
        Solvira.PatientManager.Communication.OnInitialization.AddListener(() => {
            Debug.Log("INITIALIZED");
            // The exception is logged rather than thrown, so a failed clear does not propagate out
            // of the initialization listener.
            try {
                Solvira.PatientManager.Communication.ClearResults("timestamp", "static_x", "static_y");
            } catch (Exception e) {
                Debug.Log(e);
            }
        });

        resampler = new Resampler<Vector2>(90, (timestamp, sample)
            => {
                Solvira.PatientManager.GPv3.SetResult("timestamp", timestamp);
                Solvira.PatientManager.GPv3.SetResult("static_x", sample.x);
                Solvira.PatientManager.GPv3.SetResult("static_y", sample.y);
                // All three results are set before the append, so each appended row carries the
                // values of this sample.
                Solvira.PatientManager.Communication.AppendResults("timestamp", "static_x", "static_y");
            });
    }

    void Update() {
    }

    void LateUpdate() {
    }
    private bool resetRecord = true;
}
