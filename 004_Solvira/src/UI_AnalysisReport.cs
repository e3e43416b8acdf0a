/*
 * Runs in both edit and play mode. Each Update registers the current entry with Analysis and
 * reruns the analysis roughly every 0.1 s. It then fills the report: a subtitle with app name,
 * version and current time, numeric results with units, and the ellipse, statokinesigram and
 * log-frequency FFT graphs. The FFT axes are rebuilt from templates every frame.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Policy;
using Newtonsoft.Json;
using Solvira.PatientManager.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Time = UnityEngine.Time;
using Solvira;
using Solvira.Tools;
using Solvira.PatientManager;

[ExecuteAlways]
public class UI_AnalysisReport : MonoBehaviour
{
    public Text subtitle;
    
    [Header("FFT")]
    public UILineRenderer fft_lineRenderer;
    public Transform vertical_axis_container;
    public Transform vertical_axis_template;
    public Transform horizontal_axis_container;
    public Transform horizontal_axis_template;
    public Transform vertical_lines_container;
    public Transform vertical_lines_template;
    /// <summary>
    /// Tick frequencies for the log-scale FFT axis. The first and last entries set its 0.1–10 Hz
    /// range, so values must stay positive and ascending. The show flag controls whether a tick
    /// gets a label.
    /// </summary>
    private List<(float value, bool show)> fft_horizontalValues = new()
    {
        ( 0.1f, true ),
        ( 0.2f, true ),
        ( 0.3f, false ),
        ( 0.4f, false ),
        ( 0.5f, true ),
        ( 0.6f, false ),
        ( 0.7f, false ),
        ( 0.8f, false ),
        ( 0.9f, false ),
        (   1f, true ),
        (   2f, true ),
        (   3f, true ),
        (   4f, false ),
        (   5f, true ),
        (   6f, false ),
        (   7f, false ),
        (   8f, false ),
        (  10f, true ),
    };
    
    [Header("Statokinesigram")]
    public UILineRenderer stato_lineRenderer;
    public UILineRenderer ellipse_lineRenderer;
    
    [Header("Data")]
    public Text data_duration;
    public Text data_sampling;
    public Text data_cop_avg_x;
    public Text data_cop_avg_y;
    public Text data_cop_speed;
    public Text data_cop_angular_speed;
    public Text data_cop_frequency;
    public Text data_ellipse_surface;
    public Text data_ellipse_amplitude_x;
    public Text data_ellipse_amplitude_y;

    private float _timerRefresh = 0f;
    
    private void Update()
    {
        Analysis.RegisterCurrentEntry();

        _timerRefresh += Time.deltaTime;
        // The timer resets to zero rather than subtracting, so reruns come slightly more than 0.1
        // s apart.
        if (_timerRefresh > 0.1f)
        {
            Analysis.RunAnalysis(true);
            _timerRefresh = 0f;            
        }

        // A missing project gives an empty name and version. An unlisted date format throws, which
        // stops the rest of this Update.
        string appName = Projects.GetProject()?.buildData.applicationName ?? string.Empty,
               appVersion = Projects.GetProject()?.buildData.Version ?? string.Empty,
               dateFormat = CommonSettings.GetDateFormat() switch
               {
                   DateFormat.DMY => "dd/MM/yyyy HH:mm:ss",
                   DateFormat.MDY => "MM/dd/yyyy hh:mm:ss tt",
                   DateFormat.YMD => "yyyy/MM/dd hh:mm:ss tt",
                   _ => throw new ArgumentOutOfRangeException()
               };

        subtitle.text = $"{appName} - v{appVersion} - {DateTime.Now.ToString(dateFormat)}";
        // Seconds are converted to ticks at 10,000,000 per second; 12.5 s prints as
        // 00:00:12.5000000.
        data_duration.text = new TimeSpan((long)(Analysis.analysisResult.duration * 10_000_000)).ToString();
        data_sampling.text = $"{Analysis.analysisResult.sampling} Hz";
        data_cop_avg_x.text = $"{Analysis.analysisResult.cop_avg_x:F0} mm";
        data_cop_avg_y.text = $"{Analysis.analysisResult.cop_avg_y:F0} mm";
        data_cop_speed.text= $"{Analysis.analysisResult.cop_speed:F0} mm/s";
        data_cop_angular_speed.text= $"{Analysis.analysisResult.cop_angularSpeed:F1} °/s";
        data_cop_frequency.text = $"{Analysis.analysisResult.cop_frequency:F2} Hz";
        data_ellipse_surface.text = $"{Analysis.analysisResult.ellipse_surface:F0} mm²";
        data_ellipse_amplitude_x.text = $"{Analysis.analysisResult.ellipse_amplitude_x:F0} mm";
        data_ellipse_amplitude_y.text = $"{Analysis.analysisResult.ellipse_amplitude_y:F0} mm";
        
        GenerateEllipse();
        GenerateStatokinesigram();
        GenerateFFTGraph(Analysis.analysisResult.fft_results);
    }

    private void GenerateFFTGraph(FFTResult[] fftPoints)
    {
        // The top is 10% above the largest amplitude, or 1 when there are no points.
        float y_min = 0,
              y_max = fftPoints == null ? 1 : Mathf.Max(fftPoints.Select(p => p.amplitude * 1.1f).Max(), y_min);

        // When nothing rises above zero, the previous axes and line are left as they were.
        if (y_max <= y_min)
            return;

        int steps = 8;
        // Rounds up to a multiple of 8. A peak of 20 gives 22 and then 24.
        y_max = Mathf.Ceil(y_max / steps) * steps;
        
        // DestroyImmediate removes the old children at once, before new ones are added, and also
        // works in edit mode.
        for (int i = vertical_axis_container.childCount - 1; i >= 0; i--)
            DestroyImmediate(vertical_axis_container.GetChild(i).gameObject);

        for (int i = horizontal_axis_container.childCount - 1; i >= 0; i--)
            DestroyImmediate(horizontal_axis_container.GetChild(i).gameObject);
        
        for (int i = vertical_lines_container.childCount - 1; i >= 0; i--)
            DestroyImmediate(vertical_lines_container.GetChild(i).gameObject);
        
        float x_min = Mathf.Log10(fft_horizontalValues.First().value),
              x_max = Mathf.Log10(fft_horizontalValues.Last().value);
        
        foreach ((float value, bool show) in fft_horizontalValues)
        {
            // Normalised log position. The range is -1 to 1, so 1 Hz maps to 0.5 and 2 Hz to about
            // 0.65.
            float delta = (Mathf.Log10(value) - x_min) / (x_max - x_min);

            Transform line = Instantiate(horizontal_axis_template, horizontal_axis_container);
            RectTransform rect = line.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(delta, 0);
            rect.anchorMax = new Vector2(delta, 1);
            line.GetComponentInChildren<Text>().text = show ? value.ToString() : "";
        }
        
        for (int i = 0; i < steps; i++)
        {
            // Eight ticks from 0 to 1 in sevenths. With y_max 24 the labels read 0, 3, 7 … 24.
            float delta = i / (float)(steps - 1);

            Transform line = Instantiate(vertical_axis_template, vertical_axis_container);
            RectTransform rect = line.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, delta);
            rect.anchorMax = new Vector2(1, delta);
            line.GetComponentInChildren<Text>().text = Mathf.Lerp(y_min, y_max, delta).ToString("F0");
            
            // No grid line is drawn at the bottom tick.
            if (i != 0)
            {
                Transform vertical = Instantiate(vertical_lines_template, vertical_lines_container);
                RectTransform vrect = vertical.GetComponent<RectTransform>();
                vrect.anchorMin = new Vector2(0, delta);
                vrect.anchorMax = new Vector2(1, delta);
            }
        }

        if (fftPoints != null)
        {
            // Frequencies outside 0.1–10 Hz are dropped, including 0, whose log is negative
            // infinity. X is log10 of frequency, and y is amplitude divided by y_max so the top
            // tick maps to 1.
            fft_lineRenderer.Points = fftPoints
                .Where(pt => Mathf.Log10(pt.frequency) >= x_min && Mathf.Log10(pt.frequency) <= x_max)
                .Select(pt => new Vector2(Mathf.Log10(pt.frequency), pt.amplitude / y_max))
                .ToArray();
        }
        else
        {
            fft_lineRenderer.Points = new Vector2[0];
        }
    }

    private void GenerateEllipse()
    {
        var points = new List<Vector2>();
        
        // delta runs from 0 to 1 inclusive, so the first and last of the 64 points both sit at
        // angle 0 and close the loop.
        const int steps = 64;
        for (int i = 0; i < steps; i++)
        {
            float delta = i / (float) (steps - 1);
            float angle = 2 * Mathf.PI * delta;
        
            float x = Mathf.Cos(angle) * Analysis.analysisResult.ellipse_relative_a,
                  y = Mathf.Sin(angle) * Analysis.analysisResult.ellipse_relative_b;
            
            // AngleAxis takes degrees and rotates about z. The point is then offset by the center
            // and mapped from -1..1 to 0..1; with zero center, (1,0) becomes (1,0.5).
            var point = Quaternion.AngleAxis(Analysis.analysisResult.ellipse_relative_angle, Vector3.forward) * new Vector3(x, y, 0);
            points.Add((new Vector2(point.x, point.y) + Analysis.analysisResult.ellipse_relative_center) * 0.5f + new Vector2(0.5f, 0.5f));
        }

        ellipse_lineRenderer.Points = points.ToArray();
    }
    
    private void GenerateStatokinesigram()
    {
        // After results are computed, the precomputed trace is used. Before that, raw
        // centre-of-pressure samples are shown, mapped from -1..1 to 0..1.
        if (Analysis.resultsComputed)
        {
            stato_lineRenderer.Points = Analysis.analysisResult.stato_results;
            return;
        }
        
        stato_lineRenderer.Points = Analysis._datasets
            .Select(ds => new Vector2(ds.cop_x, ds.cop_y) * 0.5f + Vector2.one * 0.5f)
            .ToArray();
    }
}
