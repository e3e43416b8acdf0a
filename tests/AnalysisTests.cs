using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Solvira.Device.External;
using Solvira.Device.External.Platform;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using Solvira.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue E's report: the posturography analysis of the force plate's centre of pressure, with
    /// the plate run by the hardware-server stand-in (started as DeviceTests starts it).
    /// </summary>
    public class AnalysisTests
    {
        [Fact]
        public void Report_ShowsTheSwayOfThePlateLoad()
        {
            TestHost.StartScene();
            PackageData data = Projects.GetProject().packageData;
            Usage plate = data.forceMesurementPlatform_usage;
            string dateFormat = CommonSettings.Singleton.localization.dateFormat, folder = Directory.GetCurrentDirectory();
            using var server = new DeviceTests.HardwareServerProcess();
            try
            {
                // The analysis writes tmp.txt into the working folder.
                Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(TestHost.DataHome, "analysis")).FullName);
                CommonSettings.Singleton.localization.dateFormat = "YMD";
                data.forceMesurementPlatform_usage = Usage.Required;
                server.Input("load 70 40 -60");
                GPv3.Initialize(); // as Communication does at start: patient_height (m) is known
                UnityEngine.Object.Instantiate(SolviraPackage.Resources.template_DeviceManager);
                Assert.True(TestHost.StepUntil(() => StaticVR.IsStarted() && StaticVR.GetRealCoP() == new Vector2(40, -60), 15), "The plate starts.");

                Analysis._datasets.Clear();
                UI_AnalysisReport report = Report();
                var clock = Stopwatch.StartNew();
                Frames(45);
                Assert.Equal(("40 mm", "-60 mm", "0 mm/s", "0 mm"), (report.data_cop_avg_x.text, report.data_cop_avg_y.text, report.data_cop_speed.text, report.data_ellipse_amplitude_x.text));

                // One step of 50 mm, from (40, -60) to (80, -30).
                server.Input("load 70 80 -30");
                Assert.True(TestHost.StepUntil(() => StaticVR.GetRealCoP() == new Vector2(80, -30), 15), "The load moves.");
                Frames(60);
                EngineHost.Step(0.2f); // long enough for the report to rerun the analysis now
                double elapsed = clock.Elapsed.TotalSeconds, duration = TimeSpan.Parse(report.data_duration.text, CultureInfo.InvariantCulture).TotalSeconds;
                Assert.InRange(duration, elapsed - 0.25, elapsed);
                Assert.Equal(50 / duration, Number(report.data_cop_speed.text), 0.5);
                Assert.Equal(Math.Asin(50 / duration / (GPv3.GetParameter<float>("patient_height") * 1000)) * 180 / Math.PI, Number(report.data_cop_angular_speed.text), 0.05);
                Assert.Equal(("40 mm", "30 mm", "0 mm²"), (report.data_ellipse_amplitude_x.text, report.data_ellipse_amplitude_y.text, report.data_ellipse_surface.text));
                Assert.StartsWith($"VR Ball Exercise - v1.0.0 - {DateTime.Now:yyyy/MM/dd} ", report.subtitle.text);

                // Plotted on 0..1: the plate's ±(200, 300) mm. The 90 % ellipse of a load on two
                // points is flat, on the line through them, and at least as long as their distance.
                Vector2 from = new Vector2(0.6f, 0.4f), to = new Vector2(0.7f, 0.45f);
                Vector2[] stato = report.stato_lineRenderer.Points, ellipse = report.ellipse_lineRenderer.Points;
                Assert.True(Near(stato[0], from) && Near(stato[^1], to) && stato.All(p => Near(p, from) || Near(p, to)), "The statokinesigram.");
                Assert.All(ellipse, p => Assert.Equal(0, (p.x - from.x) * (to.y - from.y) - (p.y - from.y) * (to.x - from.x), 4));
                Assert.True(ellipse.Max(p => (p - ellipse[0]).magnitude) > (to - from).magnitude - 1e-4f, "The ellipse's length.");
            }
            finally
            {
                Application.Quit();
                EngineHost.Step();
                Directory.SetCurrentDirectory(folder);
                CommonSettings.Singleton.localization.dateFormat = dateFormat;
                data.forceMesurementPlatform_usage = plate;
                Analysis._datasets.Clear();
                Analysis.analysisResult = new AnalysisResult();
                Analysis.resultsComputed = false;
            }
        }

        [Fact]
        public void Analysis_BeforeAndAtTheFirstSample()
        {
            // Nothing registered yet: nothing to analyse.
            Assert.Equal(0, Run(true).duration);

            // One sample: no time span, so no spectrum, and an ellipse of no size.
            AnalysisResult result = Run(false, Sample(DateTime.UtcNow.Ticks, 40, -60));
            Assert.Null(result.fft_results);
            Assert.Equal(0, result.ellipse_surface);
        }

        [Fact]
        public void FullAnalysis_FindsTheSwayFrequency()
        {
            // Seven minutes (more than the FFT's 16384 points at 90 Hz), a sample every 0.1 s, the load
            // swaying 10 mm about 100 mm at 0.5 Hz.
            long start = DateTime.UtcNow.Ticks;
            AnalysisResult result = Run(false, Enumerable.Range(0, 4200).Select(i => Sample(start + i * 1_000_000L, 100 + 10 * MathF.Sin(MathF.PI * i / 10), 0)).ToArray());
            Assert.Equal(0.5, result.cop_frequency, 0.01);
        }

        [Fact]
        public void Ellipse_LeavesOutTheSampleFarthestFromTheCentre()
        {
            // Ten samples about (100, 100) mm; the one at (-30, -10) from the centre lies outside
            // the others' ±9 × ±5.5 mm in both directions, so the 90 % ellipse leaves it out.
            var offsets = new[] { (-30f, -10f), (3f, -1f), (9f, 0f), (9f, 0f), (9f, 0f), (0f, 5.5f), (0f, 5.5f), (0f, 0f), (0f, 0f), (0f, 0f) };
            AnalysisResult result = Run(true, offsets.Select((o, i) => Sample(i * 111_111L, 100 + o.Item1, 100 + o.Item2)).ToArray());
            Assert.Equal(Math.PI * 9 * 5.5, result.ellipse_surface, 0.01);
        }

        /// <summary>Runs the analysis on these samples alone, in a working folder of its own (it writes tmp.txt).</summary>
        static AnalysisResult Run(bool fast, params AnalysisDataset[] samples)
        {
            TestHost.StartScene();
            string folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(TestHost.DataHome, "analysis")).FullName);
            Analysis._datasets.Clear();
            Analysis._datasets.AddRange(samples);
            Analysis.analysisResult = new AnalysisResult();
            try
            {
                // Its awaits go on on the main thread, as the engine's frames run them.
                var analysis = Analysis.RunAnalysis(fast);
                Assert.True(TestHost.StepUntil(() => analysis.IsCompleted, 30), "The analysis ends.");
                return analysis.GetAwaiter().GetResult();
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
                Analysis._datasets.Clear();
                Analysis.analysisResult = new AnalysisResult();
            }
        }

        /// <summary>A sample of the plate's centre of pressure at (x, y) mm.</summary>
        static AnalysisDataset Sample(long ticks, float x, float y) => new AnalysisDataset
        {
            utc_time_ticks = ticks, cop_magnitude = new Vector2(x, y).magnitude, cop_x = x / 200, cop_y = y / 300, cop_real_x = x, cop_real_y = y
        };

        /// <summary>The report with a view of its fields: texts, line renderers, axis containers and templates.</summary>
        static UI_AnalysisReport Report()
        {
            var report = new GameObject("AnalysisReport", typeof(RectTransform)).AddComponent<UI_AnalysisReport>();
            foreach (FieldInfo field in typeof(UI_AnalysisReport).GetFields())
            {
                var part = new GameObject(field.Name, typeof(RectTransform));
                part.transform.SetParent(report.transform);
                field.SetValue(report, field.FieldType == typeof(Transform) ? part.transform : part.AddComponent(field.FieldType));
                if (field.Name.EndsWith("_template"))
                    new GameObject("Label", typeof(RectTransform), typeof(Text)).transform.SetParent(part.transform);
            }
            return report;
        }

        /// <summary>Frames at about the engine's pace, as the samples are timed by the clock.</summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Step();
                Thread.Sleep(11);
            }
        }

        static float Number(string text) => float.Parse(text.Split(' ')[0], CultureInfo.InvariantCulture);

        static bool Near(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-4f;
    }
}
