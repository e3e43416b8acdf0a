/*
 * Collects centre-of-pressure samples into a shared static list and, when asked, turns them into
 * posture statistics: duration, mean position, path speed, an angular speed scaled by patient
 * height, a dominant sway frequency, and two confidence ellipses. RegisterCurrentEntry is called
 * once per sample during a recording, and RunAnalysis then reads every sample gathered so far;
 * nothing in this code clears the list. The spectrum path resamples the unevenly timed magnitude
 * signal to a fixed rate, runs an FFT on a power-of-two prefix, then filters and resamples the
 * spectrum to a fixed number of points. Every run writes into one shared AnalysisResult and sets
 * two status flags around the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Solvira;
using Solvira.Device.External;
using System.Threading.Tasks;
using AForge.Math;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Solvira.PatientManager;

/// <summary>
/// One timestamped sample. cop_x/cop_y come from StaticVR.GetCoP and the cop_real_* pair from
/// GetRealCoP, while cop_magnitude is the length of the real vector, not of cop_x/cop_y.
/// </summary>
[Serializable]
public class AnalysisDataset
{
    public long utc_time_ticks = 0;
    public float cop_magnitude = 0;
    public float cop_x = 0;
    public float cop_y = 0;
    public float cop_real_x = 0;
    public float cop_real_y = 0;

    public AnalysisDataset() {}

    /// <summary>
    /// Copies all six fields, so the copy shares no state with the source.
    /// </summary>
    public AnalysisDataset(AnalysisDataset other):this()
    {
        this.utc_time_ticks = other.utc_time_ticks;
        this.cop_magnitude = other.cop_magnitude;
        this.cop_x = other.cop_x;
        this.cop_y = other.cop_y;
        this.cop_real_x = other.cop_real_x;
        this.cop_real_y = other.cop_real_y;
    }

    public static AnalysisDataset GenerateFromCurrentEntry()
    {
        return new AnalysisDataset()
        {
            utc_time_ticks = DateTime.UtcNow.Ticks,
            cop_magnitude = StaticVR.GetRealCoP().magnitude,
            cop_x = StaticVR.GetCoP().x,
            cop_y = StaticVR.GetCoP().y,
            cop_real_x = StaticVR.GetRealCoP().x,
            cop_real_y = StaticVR.GetRealCoP().y,
        };
    }

    /// <summary>
    /// The tick field clamps dt to 0..1 explicitly, and Mathf.Lerp clamps the same way, so dt
    /// outside that range gives an endpoint. Example: ticks 0 and 1000 with dt 0.25 give 250.
    /// </summary>
    public static AnalysisDataset Lerp(AnalysisDataset analysisDataset1, AnalysisDataset analysisDataset2, float dt)
    {
        return new AnalysisDataset()
        {
            utc_time_ticks = analysisDataset1.utc_time_ticks + (long) Math.Round((analysisDataset2.utc_time_ticks - analysisDataset1.utc_time_ticks) * (double) Mathf.Clamp01(dt)),
            cop_magnitude = Mathf.Lerp(analysisDataset1.cop_magnitude, analysisDataset2.cop_magnitude, dt),
            cop_x = Mathf.Lerp(analysisDataset1.cop_x, analysisDataset2.cop_x, dt),
            cop_y = Mathf.Lerp(analysisDataset1.cop_y, analysisDataset2.cop_y, dt),
            cop_real_x = Mathf.Lerp(analysisDataset1.cop_real_x, analysisDataset2.cop_real_x, dt),
            cop_real_y = Mathf.Lerp(analysisDataset1.cop_real_y, analysisDataset2.cop_real_y, dt)
        };
    }
}

/// <summary>
/// Filled in place by RunAnalysis. fft_results and cop_frequency are only written when the FFT step
/// runs, so after a fast run they keep whatever an earlier run left.
/// </summary>
[Serializable]
public class AnalysisResult
{
    public float duration = 0;
    public int sampling = 0;
    public float cop_avg_x = 0;
    public float cop_avg_y = 0;
    public float cop_speed = 0;
    public float cop_angularSpeed = 0;
    public float cop_frequency = 0;
    public float ellipse_surface = 0;
    public float ellipse_amplitude_x;
    public float ellipse_amplitude_y;
    public Vector2 ellipse_relative_center;
    public float ellipse_relative_angle;
    public float ellipse_relative_a;
    public float ellipse_relative_b;
    public FFTResult[] fft_results;

    public Vector2[] stato_results;
}

[Serializable]
public class FFTResult
{
    public float frequency;
    public float amplitude;
}

public static class Analysis
{
    /// <summary>
    /// Public and shared: RunAnalysis reads every entry, and sample order is assumed to be time
    /// order.
    /// </summary>
    public static List<AnalysisDataset> _datasets = new List<AnalysisDataset>();

    /// <summary>
    /// A single instance reused by each run, so every returned result is this same object and a new
    /// run overwrites it.
    /// </summary>
    public static AnalysisResult analysisResult = new AnalysisResult();
    public static bool resultsComputed = false;
    public static bool resultsComputing = false;

    public static void RegisterCurrentEntry()
    {
        _datasets.Add(AnalysisDataset.GenerateFromCurrentEntry());
    }

    /// <summary>
    /// The "factor" is the x axis used for resampling (seconds or hertz). A parsing delegate
    /// rebuilds an element from a factor and an interpolated value.
    /// </summary>
    private delegate float ElementFactor<T>(T element);
    private delegate T ElementParsing<T>(float factor, float value);
    private delegate float ElementValue<T>(T element);

    /// <summary>
    /// Builds a seconds axis relative to the first sample, resamples the magnitude to `sampling`
    /// Hz, and transforms that. With maxPoints null the full half-spectrum is returned and
    /// minFreq/maxFreq are ignored; otherwise the bins in that band are resampled to maxPoints
    /// entries.
    /// </summary>
    static async Task<FFTResult[]> GenerateFFT(int sampling = 90, float minFreq = 0.1f, float maxFreq = 8f, int? maxPoints = 512)
    {
        // x * 10,000,000 turns seconds back into ticks, and the reverse division gives seconds.
        // The rebuilt elements carry only time and magnitude.
        FFTResult[] results = await ComputeFFT(Resample_Frequency(_datasets.ToArray(), sampling, (float x, float y) => new AnalysisDataset(){ utc_time_ticks = _datasets[0].utc_time_ticks + (long) (x * 10000000), cop_magnitude = y }, v => (v.utc_time_ticks - _datasets[0].utc_time_ticks) / 10000000f, v => v.cop_magnitude).Select(v => v.cop_magnitude).ToArray(), sampling);

        if(maxPoints != null) {
            results = results.ToList().FindAll(x => x.frequency >= minFreq && x.frequency <= maxFreq).ToArray();

            return Resample_Length(results, (int) maxPoints, (float factor, float value) => new FFTResult(){ frequency = factor, amplitude = value }, r => r.frequency, r => r.amplitude);
        }

        return results;
    }

    /// <summary>
    /// Linear resampling at finalLength evenly spaced factors from the first sample's factor to the
    /// last one's, so samples must be sorted by factor. Example: factors 0,1,2 with finalLength 5
    /// give targets 0, 0.5, 1, 1.5, 2. At 0.5 the samples at 0 and 1 are blended, and at 2 no later
    /// sample exists, so the last value is taken as it is.
    /// </summary>
    private static T[] Resample_Length<T>(T[] samples, int finalLength, ElementParsing<T> parse, ElementFactor<T> getFactor, ElementValue<T> getValue)
    {
        T[] resampled = new T[finalLength];
        float minFactor = getFactor(samples.First());
        float maxFactor = getFactor(samples.Last());

        for(int i = 0; i < finalLength; i++)
        {
            float t = (float) i / (float) (finalLength-1);
            float targetFactor = Mathf.Lerp(minFactor, maxFactor, t);

            // These are the last sample at or below the target and the first strictly above it.
            // Each output point scans the list twice, so the cost grows with finalLength times the
            // sample count.
            int previousSampleIndex = samples.ToList().FindLastIndex(x => getFactor(x) <= targetFactor);
            int nextSampleIndex = samples.ToList().FindIndex(x => getFactor(x) > targetFactor);

            if(previousSampleIndex >= 0 && nextSampleIndex >= 0 && previousSampleIndex != nextSampleIndex)
            {
                float transition = Mathf.InverseLerp(getFactor(samples[previousSampleIndex]), getFactor(samples[nextSampleIndex]), targetFactor);

                resampled[i] = parse(
                    targetFactor,
                    Mathf.Lerp(
                        getValue(samples[previousSampleIndex]),
                        getValue(samples[nextSampleIndex]),
                        transition
                    )
                );
            }

            else if(previousSampleIndex >= 0)
            {
                resampled[i] = parse(
                    targetFactor,
                    getValue(samples[previousSampleIndex])
                );
            }

            else if(nextSampleIndex >= 0)
            {
                resampled[i] = parse(
                    targetFactor,
                    getValue(samples[nextSampleIndex])
                );
            }

            else
            {
                // Used only when no sample lies on either side of the target; the value is 0.
                resampled[i] = parse(
                    targetFactor,
                    0
                );
            }
        }

        return resampled;
    }

    /// <summary>
    /// Returns null for a zero or negative time span. Example: 10.5 s at 90 Hz gives floor(945) =
    /// 945 points spread over the span in 944 steps, so the spacing is span/(length-1) rather than
    /// exactly 1/sampling.
    /// </summary>
    private static T[] Resample_Frequency<T>(T[] samples, int sampling, ElementParsing<T> parse, ElementFactor<T> getTime, ElementValue<T> getValue)
    {
        float startTime = getTime(samples.First());
        float realDuration = getTime(samples.Last()) - startTime;
        if(realDuration <= 0) return null;
        int length = Mathf.FloorToInt(realDuration * sampling);

        return Resample_Length(samples, length, parse, getTime, getValue);
    }

    /// <summary>
    /// Returns the first half of the bins, the ones below the Nyquist limit. Bin i sits at
    /// i·sampling/length Hz, so 1024 samples at 90 Hz give a step of about 0.088 Hz and 512 bins.
    /// </summary>
    private static async Task<FFTResult[]> ComputeFFT(float[] samples, int sampling = 90)
    {
        int length = samples.Length;
        // AForge's FFT only accepts power-of-two lengths up to 16384, so the signal is cut to the
        // largest such power of two not above its length and the tail samples are dropped. For
        // example, 4095 samples are cut to 2048.
        int powerOfTwoLength = (int) Math.Pow(2, Math.Min(14, Math.Floor(Math.Log(length)/Math.Log(2))));

        if(powerOfTwoLength != length)
        {
            Array.Resize(ref samples, powerOfTwoLength);

            length = powerOfTwoLength;
        }

        Complex[] complexSignal = samples.Select(sample => new Complex(sample, 0)).ToArray();

        // The transform runs in place on complexSignal on a pool thread, and the caller resumes
        // after it completes.
        await Task.Run(() => FourierTransform.FFT(complexSignal, FourierTransform.Direction.Forward));

        int resultLength = length / 2;

        FFTResult[] points = new FFTResult[resultLength];

        float freqStep = (float) sampling / length;

        for (int i = 0; i < resultLength; i++)
        {
            points[i] = new FFTResult
            { 
                frequency = (i * freqStep),
                amplitude = (float) complexSignal[i].Magnitude
            };
        }

        return points;
    }

    /// <summary>
    /// Returns a height in millimetres. It falls back to 1650 when no listed name exists or the
    /// first match is neither int nor float.
    /// </summary>
    static int PatientHeight()
    {
        List<string> names = new List<string>() {
            "PATIENT_HEIGHT",
            "PatientHeight",
            "patientHeight",
            "patient_height",
            "Taille du patient",
            "Taille patient"
        };

        // The first name that exists as a parameter wins, and its declared type decides how it is
        // read; a height in metres is turned into millimetres.
        foreach(var name in names)
        {
            if(GPv3.ExistsAsParameter(name))
            {
                var constraint = GPv3.GetParameterConstraint(name);
                if(constraint.type == "int") return GPv3.TryGetParameter(name, 1650);
                // A float in metres is scaled by 1000 and any other unit is passed through; the
                // cast truncates, so 1.7255 m gives 1725.
                if(constraint.type == "float") return (int) (GPv3.TryGetParameter(name, 1650f) * (constraint.GetUnit() == Solvira.PatientManager.Settings.Units.m ? 1000 : 1));
            }
        }

        return 1650;
    }

    /// <summary>
    /// p is the mean point. The main direction uses the mean of the slopes from p to each sample,
    /// with samples level with p in x counted as slope 0. It returns (extent along that direction,
    /// extent across it, centre, angle in degrees). Extents are maximum distances from the axis
    /// lines, first over all samples and then over the retained fraction.
    /// </summary>
    static (float, float, Vector2, float) GetConfidenceEllipsis(Vector2[] samples, float coeff = 0.9f)
    {
        Vector2 p = samples.Aggregate((sum, next) => sum + next) / samples.Length;

        float take_m(Vector2 sample) {
            return (sample - p).x == 0 ? 0 : (sample - p).y / (sample - p).x;
        }

        float a = samples.Select(take_m).Average();

        var dir_a = new Vector2(1, a).normalized;
        // dir_a always has a positive x, so the angle stays between -90 and 90 degrees.
        float angle_a = Vector2.SignedAngle(Vector2.right, dir_a);
        float take_d(Vector2 sample) {
            return DistanceToLine(sample, dir_a, p);
        }

        float amplitude_a = samples.Select(take_d).Max();

        var dir_b = new Vector2(a, -1).normalized;
        float take_d_b(Vector2 sample) {
            return DistanceToLine(sample, dir_b, p);
        }

        float amplitude_b = samples.Select(take_d_b).Max();

        float take_relative_amplitude(Vector2 point)
        {
            // Rotates the offset into the ellipse frame, then multiplies its components by
            // amplitude_a and amplitude_b. This product is only a sort key.
            return (Quaternion.AngleAxis(-angle_a, Vector3.forward) * (point - p) * new Vector2(amplitude_a, amplitude_b)).magnitude;
        }

        List<Vector2> sorted = new List<Vector2>(samples);
        sorted.Sort((x, y) => take_relative_amplitude(x).CompareTo(take_relative_amplitude(y)));
        // Keeps the coeff fraction of samples with the smallest scaled amplitude, for example 900
        // of 1000 at 0.9. At least one sample is kept, so that Max has something to read.
        sorted = sorted.GetRange(0, Mathf.Max(1, Mathf.FloorToInt(sorted.Count * coeff)));

        float take_d_a(Vector2 sample)
        {
            return DistanceToLine(sample, dir_a, p);
        }

        float take_d_b_2(Vector2 sample)
        {
            return DistanceToLine(sample, dir_b, p);
        }

        amplitude_a = sorted.Select(take_d_a).Max();
        amplitude_b = sorted.Select(take_d_b_2).Max();

        // amplitude_b is the distance from the dir_b line, which is the spread along dir_a, so it
        // comes first as the extent along the main axis.
        return (amplitude_b, amplitude_a, p, angle_a);
    }

    /// <summary>
    /// The direction is normalised, so its length does not matter.
    /// </summary>
    internal static Vector2 ProjectPointToLine(Vector2 point, Vector2 lineDirection, Vector2 linePoint)
    {
        return linePoint + Vector2.Dot(point - linePoint, lineDirection.normalized) * lineDirection.normalized;
    }

    internal static float DistanceToLine(Vector2 point, Vector2 lineDirection, Vector2 linePoint)
    {
        return Vector2.Distance(point, ProjectPointToLine(point, lineDirection, linePoint));
    }

    /// <summary>
    /// With fast set, the FFT and dominant frequency are skipped. While the application is playing,
    /// the raw samples are also saved as JSON to tmp.txt in the working directory.
    /// </summary>
    public static async Task<AnalysisResult> RunAnalysis(bool fast=false)
    {
        if(_datasets.Count > 0)
        {
            if(Application.isPlaying)
                File.WriteAllText("./tmp.txt", JsonConvert.SerializeObject(_datasets));
        }
        // Nothing is registered yet, so there is nothing to analyse.
        else return analysisResult;

        resultsComputing = true;
        resultsComputed = false;

        // Ticks are 100 ns, so dividing by 10,000,000 gives seconds.
        analysisResult.duration = ((_datasets.Last()?.utc_time_ticks ?? 0) - (_datasets.First()?.utc_time_ticks ?? 0)) / 10000000f;
        analysisResult.sampling = 90;

        // avg

        analysisResult.cop_avg_x = _datasets.Select(x => x.cop_real_x).Average();
        analysisResult.cop_avg_y = _datasets.Select(x => x.cop_real_y).Average();

        // speed

        float distances_sum = 0;

        for(int i=1; i<_datasets.Count; i++)
        {
            distances_sum += Vector2.Distance(
                new Vector2(_datasets[i-1].cop_real_x, _datasets[i-1].cop_real_y),
                new Vector2(_datasets[i].cop_real_x, _datasets[i].cop_real_y)
            );
        }

        // With a single sample, both path length and duration are 0, so the speed is NaN.
        analysisResult.cop_speed = distances_sum / analysisResult.duration;

        // angular speed

        analysisResult.cop_angularSpeed = Mathf.Asin(analysisResult.cop_speed / PatientHeight()) * 57.29578f;

        // A recording without a time span has no spectrum.
        if(!fast && analysisResult.duration > 0) { 
            // FFT

            analysisResult.fft_results = await GenerateFFT(analysisResult.sampling, 0, 0, null);

            // The maxIndex == 0 test makes bin 1 the first candidate, so bin 0 can never win.
            int maxIndex = 0;

            for(int i=1; i<analysisResult.fft_results.Length; i++)
            {
                // Using >= means a tie picks the later, higher-frequency bin. The search covers
                // every bin but 0 Hz (the mean of the always positive magnitude), before the
                // 0.1–8 Hz filter below.
                if(maxIndex == 0 || analysisResult.fft_results[i].amplitude >= analysisResult.fft_results[maxIndex].amplitude)
                {
                    maxIndex = i;
                }
            }

            analysisResult.cop_frequency = analysisResult.fft_results[maxIndex].frequency;

            // After the peak is taken, the stored spectrum is limited to 0.1–8 Hz. It is then
            // resampled to 512 points between the lowest and highest kept frequencies.
            analysisResult.fft_results = analysisResult.fft_results.ToList().FindAll(x => x.frequency >= 0.1f && x.frequency <= 8f).ToArray();

            analysisResult.fft_results = Resample_Length(analysisResult.fft_results, 512, (float factor, float value) => new FFTResult(){ frequency = factor, amplitude = value }, r => r.frequency, r => r.amplitude);
        }

        // confidence ellipsis

        var (a, b, _, _) = GetConfidenceEllipsis(_datasets.Select(dataset => new Vector2(dataset.cop_real_x, dataset.cop_real_y)).ToArray());
        // The area uses the two half-extents of the ellipse on real coordinates. For example, 2
        // and 1 give 2π ≈ 6.28.
        analysisResult.ellipse_surface = Mathf.PI * a * b;

        // These are full min-to-max ranges over all samples, not ellipse extents.
        analysisResult.ellipse_amplitude_x = _datasets.Select(dataset => dataset.cop_real_x).Max()
                                           - _datasets.Select(dataset => dataset.cop_real_x).Min();

        analysisResult.ellipse_amplitude_y = _datasets.Select(dataset => dataset.cop_real_y).Max()
                                           - _datasets.Select(dataset => dataset.cop_real_y).Min();

        var samples = _datasets.Select(dataset => new Vector2(dataset.cop_x, dataset.cop_y)).ToArray();
        // A second ellipse on cop_x/cop_y that keeps its centre and angle, unlike the first.
        var (amplitude_relative_a, amplitude_relative_b, center_relative, angle_relative) = GetConfidenceEllipsis(samples);

        analysisResult.ellipse_relative_center = center_relative;
        analysisResult.ellipse_relative_angle = angle_relative;
        analysisResult.ellipse_relative_a = amplitude_relative_a;
        analysisResult.ellipse_relative_b = amplitude_relative_b;

        // Maps each point v to v·0.5 + 0.5, so -1..1 becomes 0..1; for example, (-1, 1) becomes
        // (0, 1).
        analysisResult.stato_results = samples.Select(cop => cop*0.5f + new Vector2(0.5f, 0.5f)).ToArray();

        // The flags flip only when the whole run finishes. If anything throws first,
        // resultsComputing stays true and resultsComputed stays false.
        resultsComputed = true;
        resultsComputing = false;
        return analysisResult;
    }
}
