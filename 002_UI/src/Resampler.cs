/*
 * Turns irregularly timed samples into a fixed-rate stream. Every tick time samplerTick /
 * samplerHz that falls between the previous and the current timestamp produces one callback, with
 * a value linearly interpolated between the two samples. Pause suppresses callbacks, but ticks
 * keep advancing, so paused spans leave gaps instead of shifting later times.
 */
using UnityEngine;

public class Resampler<T>
{
    public delegate void OnResample(float timestamp, T sample);
    public bool paused { get; private set; }

    public readonly float samplerHz = 90.0f;
    public float deltaTimeSample = 1.0f / 90.0f;
    public int samplerTick = 0;

    public T lastSample;
    public float lastTimestamp = 0;

    protected OnResample callbackResample;

    public Resampler(float samplerHz, OnResample onResample)
    {
        // A zero or negative rate would give a division by zero or negative tick times, so it is
        // rejected with an exception.
        if (samplerHz <= 0.0f) {
            throw new System.IO.InvalidDataException();
        }

        this.samplerHz = samplerHz;
        this.deltaTimeSample = (1.0f / samplerHz);
        this.callbackResample = onResample;
    }

    public void Reset()
    {
        lastTimestamp = 0;
        samplerTick = 0;
    }

    public void Pause()
    {
        paused = true;
    }

    public void Play()
    {
        paused = false;
    }

    public void Append(T sample, float timestamp)
    {
        // At 90 Hz, after samples at 0 and 0.025 s, ticks 1 (0.0111 s, t≈0.44) and 2 (0.0222 s,
        // t≈0.89) are emitted. Tick 3 (0.0333 s) waits for the next sample.
        while ((samplerTick * deltaTimeSample) >= lastTimestamp && (samplerTick * deltaTimeSample) <= timestamp) {
            float t = Mathf.InverseLerp(lastTimestamp, timestamp, samplerTick * deltaTimeSample);
            if (!paused && this.callbackResample != null) { 
                if (samplerTick == 0) {
                    this.callbackResample(0.0f, sample);
                } else {
                    this.callbackResample(samplerTick * deltaTimeSample, Lerp(lastSample, sample, t));
                }
            }
            samplerTick++;
        }

        lastTimestamp = timestamp;
        lastSample = sample;
    }

    /// <summary>
    /// Uses runtime operators, so T must support addition, subtraction and multiplication by a
    /// float, as Vector2 does.
    /// </summary>
    protected static T Lerp(T a, T b, float t) {
        return (dynamic)a + ((dynamic)b - (dynamic)a) * t;
    }
}
