/*
 * Checks how classes from other exercises behave when the test host drives them: Flow's mirrored
 * scrolling, GameObjectFader with a material added after start, MeasuresBlock reading angles under
 * the invariant culture, and OldVariables ending its wait without angle lists. Each test calls
 * TestHost.StartScene first and builds the objects it needs by hand. It then advances the engine
 * with EngineHost.Step or TestHost.Steps so that Start and Update run before it asserts. Tests
 * that change shared state, the current culture or the listeners of
 * Communication.OnInitialization, restore it in a finally block so that later tests find it as
 * before.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The classes of other exercises that 002_UI brings into the build: the flow prototype's
    /// scrolling, the material fader, the angle editor and the old SVV settings.
    /// </summary>
    public class OtherExerciseTests
    {
        [Fact]
        public void FlowScrolling_MirroredSpawnerScrollsTheOtherWay()
        {
            TestHost.StartScene();
            var flow = new GameObject("Flow").AddComponent<Flow>();
            var scrolling = new GameObject("FlowScrolling").AddComponent<FlowScrolling>();
            scrolling.Spawner = new GameObject("Spawner").transform;
            scrolling.ChunkPrefabs = new[] { new GameObject("Chunk") };
            scrolling.ChunksLoadingDistance = 30;
            scrolling.ChunksDestructionDistance = 40;
            // Passing true selects the mirrored case that the assertion below checks.
            flow.StartScrolling(true);
            // One step lets both components start and spawn a first chunk. GetChild(0) then takes
            // the oldest chunk, and its z becomes the baseline.
            EngineHost.Step();
            Transform oldest = scrolling.Spawner.GetChild(0);
            float start = oldest.position.z;
            // Nine more steps give the strip time to move. Only the sign of the z change is
            // checked, not a speed.
            TestHost.Steps(9);
            // New chunks come in at +z under the mirrored spawner, so the strip moves towards -z.
            Assert.True(oldest.position.z < start);
        }

        [Fact]
        public void GameObjectFader_CustomMaterialAddedAfterStartKeepsItsColour()
        {
            TestHost.StartScene();
            var fader = new GameObject("Fader").AddComponent<GameObjectFader>();
            // A display duration of zero is what lets the Hide and Show below be checked after a
            // single step each.
            fader.displayDuration = 0;
            var own = new Material { color = Color.red };
            var renderer = new GameObject("Mesh").AddComponent<MeshRenderer>();
            renderer.transform.SetParent(fader.transform, false);
            renderer.sharedMaterial = own;
            // This step runs the fader's start while only the red material is under it. The green
            // one is added afterwards, which is the case the test name describes.
            EngineHost.Step();
            var custom = new Material { color = Color.green };
            fader.AddCustomFadeElement(custom);
            // A full Hide then Show cycle. Afterwards each material must be back at its own
            // colour, so neither may be left faded or take the other's colour.
            fader.Hide();
            EngineHost.Step();
            fader.Show();
            EngineHost.Step();
            Assert.Equal((Color.green, Color.red), (custom.color, own.color));
        }

        [Fact]
        public void MeasuresBlock_ReadsDotDecimalAnglesOnADotCulture()
        {
            TestHost.StartScene();
            var block = new GameObject("Measures", typeof(RectTransform)).AddComponent<MeasuresBlock>();
            block.template_element = new GameObject("Element", typeof(RectTransform));
            new GameObject("Label", typeof(RectTransform)).AddComponent<Text>().transform.SetParent(block.template_element.transform, false);
            new GameObject("InputField", typeof(RectTransform)).AddComponent<InputField>().transform.SetParent(block.template_element.transform, false);
            block.inputFieldCount = new GameObject("Count", typeof(RectTransform)).AddComponent<InputField>();
            block.RandomButton = new GameObject("Random", typeof(RectTransform)).GetComponent<RectTransform>();
            block.RandomButton.SetParent(block.transform, false);
            block.elementsContainers = new Transform[4];
            for (int i = 0; i < 4; i++)
                block.elementsContainers[i] = new GameObject("Row", typeof(RectTransform)).transform;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The invariant culture uses '.' as its decimal separator, so "12.5" must read as 12.5
            // and not 125. The previous culture is kept so the finally block can restore it.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Four values fill the four containers. The round trip must keep fractions and
                // signs.
                block.SetMeasuresArray(new List<float> { 12.5f, -7.5f, 5, 10 });
                Assert.Equal(new[] { 12.5f, -7.5f, 5, 10 }, block.GetMeasuresArray());

                // A field outside the block is enough, because OnEndEdit_InputFieldMeasure
                // receives the field directly. Its text must come back unchanged.
                var field = new GameObject("Edited", typeof(RectTransform)).AddComponent<InputField>();
                field.text = "12.5";
                block.OnEndEdit_InputFieldMeasure(field);
                Assert.Equal("12.5", field.text);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OldVariables_MissingAngleListsStillEndTheWait()
        {
            TestHost.StartScene();
            EngineHost.Step();
            // m_Listeners is UnityEventBase's private list of listeners added at run time. Its
            // count before OldVariables registers lets the finally block remove exactly what this
            // test added.
            var listeners = (List<Delegate>)typeof(UnityEventBase).GetField("m_Listeners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Communication.OnInitialization);
            int count = listeners.Count;
            var panel = new GameObject("WaitingPanel");
            var variables = new GameObject("OldVariables").AddComponent<OldVariables>();
            // WaitingPanel is a private field. It is set by reflection so the test can watch the
            // panel that OldVariables should hide.
            typeof(OldVariables).GetField("WaitingPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(variables, panel);
            try
            {
                // This program's parameters have no "angles" nor "headAngles".
                Communication.OnInitialization.Invoke();
                EngineHost.Step();
                Assert.False(panel.activeSelf);
            }
            finally
            {
                // Drops every listener appended after the recorded count, so that later
                // invocations in other tests no longer reach this test's OldVariables.
                listeners.RemoveRange(count, listeners.Count - count);
            }
        }
    }
}
