/*
 * Draws a trail of the watched RectTransform's anchorMin. Each frame in play mode it appends a
 * timestamped sample and drops samples older than 250 ms from the front. The remaining positions,
 * oldest first, become the line's Points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI.Extensions;
using UnityEngine;

public class UITrailRenderer : UILineRenderer
{
    public RectTransform watchObject;
    
    private List<Tuple<DateTime, Vector2>> values = new List<Tuple<DateTime, Vector2>>();

    private void Update()
    {
        if (Application.isPlaying)
        {
            values.Add(new Tuple<DateTime, Vector2>(DateTime.Now, watchObject.anchorMin));

            while (values.Count > 0 && (DateTime.Now - values[0].Item1).TotalMilliseconds > 250)
            {
                values.RemoveAt(0);
            }

            Points = values.Select(x => x.Item2).ToArray();
        }
    }
}
