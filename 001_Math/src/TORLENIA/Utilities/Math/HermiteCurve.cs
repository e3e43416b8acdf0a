/*
 * Samples a cubic Hermite curve between a start point and an end point into a fixed list of
 * positions at construction, and then answers every query from that list. The three constructors
 * differ only in where the endpoints and tangents come from. Each one expands the Hermite basis
 * into polynomial coefficients, samples it evenly in the curve parameter, and caches the polyline
 * length. Evaluate interpolates by curve parameter, EvaluateDistance by distance travelled along
 * the polyline, and GetLength, GetPoints and DrawGizmos read the same cached samples.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace TORLENIA.Utilities.Math
{
    public class HermiteCurve
    {
        /// <summary>
        /// Number of samples; Evaluate maps t onto sample indices 0 to count-1 with it.
        /// </summary>
        int _stepsCount;

        List<Vector3> _preloadedPath = new List<Vector3>();
        /// <summary>
        /// -1 marks the length as not yet computed; GetLength returns any other value as the cached
        /// result.
        /// </summary>
        float _length = -1;

        /// <summary>
        /// Create a new simple curve, with the different steps and with one direction Vector
        /// </summary>
        public HermiteCurve(Transform Start, float StartCoefficient, Transform End, float EndCoefficient, int stepsCount = 100)
        {
            _preloadedPath.Clear();
            _stepsCount = stepsCount;
            var P0 = Start.position;
            // Start tangent: the start's forward axis scaled by the coefficient, so a larger
            // coefficient makes the curve hold its initial direction longer.
            var M0 = Start.forward * StartCoefficient;

            var P1 = End.position;
            // The end direction is negated, so the curve arrives moving opposite to End.forward.
            var M1 = -End.forward * EndCoefficient;

            // A to D are the Hermite basis expanded into powers of t. For example, the t³ term of
            // (2t³-3t²+1)P0+(t³-2t²+t)M0+(-2t³+3t²)P1+(t³-t²)M1 is 2P0+M0-2P1+M1, and the result
            // is P0 at t=0 and P1 at t=1.
            var A = 2 * P0 - 2 * P1 + M0 + M1;
            var B = -3 * P0 + 3 * P1 - 2 * M0 - M1;
            var C = M0;
            var D = P0;

            for (int i = 0; i < stepsCount; i++)
            {
                // Dividing by stepsCount-1 makes the first sample t=0 and the last t=1; 100 steps
                // give t = 0, 1/99, …, 1.
                _preloadedPath.Add(GetHermiteCurve(A, B, C, D, i / (stepsCount - 1f)));
            }

            // Computed after all samples exist, while _length is still -1, so GetLength sums the
            // segments instead of returning a cached value.
            _length = GetLength();
        }

        public HermiteCurve(Transform Start, float StartCoefficient, Vector3 EndPosition, Vector3 EndDirection, float EndCoefficient, int stepsCount = 100)
        {
            _preloadedPath.Clear();
            _stepsCount = stepsCount;
            var P0 = Start.position;
            var M0 = Start.forward * StartCoefficient;

            var P1 = EndPosition;
            // Unlike the Transform start, the supplied direction is normalized first, so only the
            // coefficient sets the tangent length.
            var M1 = -EndDirection.normalized * EndCoefficient;

            var A = 2 * P0 - 2 * P1 + M0 + M1;
            var B = -3 * P0 + 3 * P1 - 2 * M0 - M1;
            var C = M0;
            var D = P0;

            for (int i = 0; i < stepsCount; i++)
            {
                _preloadedPath.Add(GetHermiteCurve(A, B, C, D, i / (stepsCount - 1f)));
            }

            _length = GetLength();
        }

        public HermiteCurve(Vector3 StartPosition, Vector3 StartDirection, float StartCoefficient, Vector3 EndPosition, Vector3 EndDirection, float EndCoefficient, int stepsCount = 100)
        {
            _preloadedPath.Clear();
            _stepsCount = stepsCount;
            var P0 = StartPosition;
            var M0 = StartDirection.normalized * StartCoefficient;

            var P1 = EndPosition;
            var M1 = -EndDirection.normalized * EndCoefficient;

            var A = 2 * P0 - 2 * P1 + M0 + M1;
            var B = -3 * P0 + 3 * P1 - 2 * M0 - M1;
            var C = M0;
            var D = P0;

            for (int i = 0; i < stepsCount; i++)
            {
                _preloadedPath.Add(GetHermiteCurve(A, B, C, D, i / (stepsCount - 1f)));
            }

            _length = GetLength();
        }

        /// <summary>
        /// Evaluate the position on the curve, between 0 and 1
        /// </summary>
        public Vector3 Evaluate(float t)
        {
            // Puts t into sample-index space. With 100 steps, t=0.5 gives 49.5, so left is 49 and
            // right is 50, leftT=49/99, rightT=50/99, and remappedT=0.5.
            int leftIndex = Mathf.FloorToInt(t * (_stepsCount - 1));
            int rightIndex = Mathf.CeilToInt(t * (_stepsCount - 1));

            float leftT = leftIndex / (_stepsCount - 1f);
            float rightT = rightIndex / (_stepsCount - 1f);

            // When t lands exactly on a sample both indices match, and the zero guard avoids
            // dividing by zero.
            float remappedT = (rightT - leftT == 0) ? 0 : (t - leftT) / (rightT - leftT);


            // Clamping comes after remappedT, so a t outside 0..1 resolves to the first or last
            // sample; Vector3.Lerp also clamps its factor to 0..1.
            if (leftIndex < 0) leftIndex = 0;
            if (leftIndex >= _stepsCount) leftIndex = _stepsCount - 1;

            if (rightIndex < 0) rightIndex = 0;
            if (rightIndex >= _stepsCount) rightIndex = _stepsCount - 1;

            return Vector3.Lerp(_preloadedPath[leftIndex], _preloadedPath[rightIndex], remappedT);
        }

        /// <summary>
        /// Walks the polyline from its first sample to find the point at the given arc-length
        /// distance, so the cost grows with the sample count.
        /// </summary>
        public Vector3 EvaluateDistance(float distance)
        {
            (int, float) GetFirstBound(float testDistance)
            {
                // Returns the index of the segment that contains testDistance and the distance
                // covered before that segment. For segments of length 1, 2 and 3, a testDistance
                // of 2.5 returns (1, 1).
                float currentDistance = 0;
                for (int i = 1; i < _preloadedPath.Count; i++)
                {
                    var segmentDistance = Vector3.Distance(_preloadedPath[i - 1], _preloadedPath[i]);
                    if (currentDistance + segmentDistance > testDistance)
                    {
                        return (i - 1, currentDistance);
                    }

                    currentDistance += segmentDistance;
                }

                // Reached only when no segment ends beyond testDistance; the last index makes iL
                // equal iR below, which returns the last sample.
                return (_preloadedPath.Count - 1, _length);
            }

            if (_preloadedPath.Count == 0)
            {
                return Vector3.zero;
            }
            else if (distance <= 0)
            {
                return _preloadedPath.First();
            }
            else
            {
                if (_length <= 0)
                    _length = GetLength();

                if (distance >= _length)
                {
                    return _preloadedPath.Last();
                }
            }

            var (iL, currentDistance) = GetFirstBound(distance);
            var iR = Mathf.Clamp(iL + 1, 0, _preloadedPath.Count - 1);

            if (iL == iR)
            {
                return _preloadedPath[iL];
            }
            else
            {
                // Continuing the example, (2.5 - 1) / 2 = 0.75 of the way along the second
                // segment. The chosen segment satisfies covered ≤ distance < covered + segment, so
                // it has positive length and the ratio stays in [0, 1).
                var ratio = (distance - currentDistance) / Vector3.Distance(_preloadedPath[iL], _preloadedPath[iR]);
                return Vector3.Lerp(_preloadedPath[iL], _preloadedPath[iR], ratio);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so edits made by a caller change what Evaluate and
        /// EvaluateDistance return.
        /// </summary>
        public List<Vector3> GetPoints()
        {
            return _preloadedPath;
        }

        public float GetLength()
        {
            if (_length != -1)
                return _length;

            float length = 0;
            for (int i = 0; i < _preloadedPath.Count - 1; i++)
            {
                length += Vector3.Distance(_preloadedPath[i], _preloadedPath[i + 1]);
            }

            return length;
        }

        Vector3 GetHermiteCurve(Vector3 A, Vector3 B, Vector3 C, Vector3 D, float delta)
        {
            // Evaluates At³ + Bt² + Ct + D, where delta is the curve parameter in 0..1.
            return A * delta * delta * delta + B * delta * delta + C * delta + D;
        }

        public void DrawGizmos()
        {
            if (_preloadedPath != null)
            {
                // Draws the sampled polyline; Gizmos calls only draw from Unity's gizmo callbacks
                // such as OnDrawGizmos.
                for (int i = 0; i < _preloadedPath.Count - 1; i++)
                {
                    Gizmos.DrawLine(_preloadedPath[i], _preloadedPath[i + 1]);
                }
            }
        }
    }
}
