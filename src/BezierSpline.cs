/*
 * A path of cubic Bezier curves joined end to end, built on Bezier. points holds 3n+1 control
 * points in this transform's local space: knots at indices 0, 3, 6, ... and two handles between
 * each pair of knots. Positions are read back in world space.
 *
 * A path position t runs from 0 to 1 along the path's length (arc length), read from a table of
 * samples that resampleCurve rebuilds; ignoreT = true instead takes t as the raw Bezier
 * parameter over all curves. A change to the control points resamples on the next read unless
 * pauseResampling was called; resampleCurve then brings the table up to date and resumes.
 * Lengths are in local units.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierSpline : MonoBehaviour
{
    public Vector3[] points =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(1f, 0f, 0f),
        new Vector3(2f, 0f, 0f),
        new Vector3(3f, 0f, 0f)
    };

    [Tooltip("Length samples per curve (accuracy of arc-length positions).")]
    public int samplesPerCurve = 50;

    [Tooltip("Evenly spaced points per curve returned by getUniformPoints (kept even).")]
    public int uniformPointsPerCurve = 10;

    private bool resamplingPaused;
    private bool sampled;
    private float[] sampleParams = new float[0];   // global Bezier parameter, 0..CurveCount
    private float[] sampleLengths = new float[0];  // length from the start, local units

    public int CurveCount
    {
        get { return (points.Length - 1) / 3; }
    }

    #region Control points

    /// <summary>
    /// Back to one straight curve of unit steps along x, from the local origin.
    /// </summary>
    public void Reset()
    {
        points = new Vector3[]
        {
            new Vector3(0f, 0f, 0f),
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f)
        };
        pointsChanged();
    }

    /// <summary>
    /// Appends a curve that carries on straight from the last knot, in the direction of its
    /// incoming handle, with the same spacing.
    /// </summary>
    public void AddCurve()
    {
        int last = points.Length - 1;
        Vector3 end = points[last];
        Vector3 step = last > 0 ? end - points[last - 1] : Vector3.right;
        if (step.sqrMagnitude < 1e-8f)
        {
            step = Vector3.right;
        }

        Vector3[] grown = new Vector3[points.Length + 3];
        System.Array.Copy(points, grown, points.Length);
        grown[last + 1] = end + step;
        grown[last + 2] = end + step * 2f;
        grown[last + 3] = end + step * 3f;
        points = grown;
        pointsChanged();
    }

    /// <summary>
    /// Removes the knot at index (rounded to a knot) with its two handles, joining the curves on
    /// either side; at the first or last knot the end curve goes. One curve always remains.
    /// </summary>
    public void DeleteSegment(int index)
    {
        if (CurveCount <= 1)
        {
            return;
        }

        int knot = Mathf.Clamp(Mathf.RoundToInt(index / 3f) * 3, 0, points.Length - 1);
        int removeFrom;
        if (knot == 0)
        {
            removeFrom = 0;
        }
        else if (knot == points.Length - 1)
        {
            removeFrom = knot - 2;
        }
        else
        {
            removeFrom = knot - 1;
        }

        List<Vector3> list = new List<Vector3>(points);
        list.RemoveRange(removeFrom, 3);
        points = list.ToArray();
        pointsChanged();
    }

    /// <summary>
    /// The control point in world space, or in local space when local is true.
    /// </summary>
    public Vector3 GetControlPoint(int index, bool local = false)
    {
        Vector3 p = points[index];
        return local ? p : transform.TransformPoint(p);
    }

    /// <summary>
    /// Sets a control point (local space). With mirrored, a knot carries its handles along, and a
    /// handle moves the handle on the other side of its knot to the mirror position, so the
    /// path stays smooth there.
    /// </summary>
    public void SetControlPoint(int index, Vector3 point, bool mirrored = false)
    {
        if (mirrored)
        {
            if (index % 3 == 0)
            {
                Vector3 delta = point - points[index];
                if (index > 0)
                {
                    points[index - 1] += delta;
                }
                if (index + 1 < points.Length)
                {
                    points[index + 1] += delta;
                }
            }
            else
            {
                int knot = (index % 3 == 1) ? index - 1 : index + 1;
                int other = (index % 3 == 1) ? index - 2 : index + 2;
                if (other >= 0 && other < points.Length)
                {
                    points[other] = points[knot] * 2f - point;
                }
            }
        }
        points[index] = point;
        pointsChanged();
    }

    #endregion

    #region Positions

    /// <summary>
    /// The world point at path position t (0..1 of the length), or at Bezier parameter t over all
    /// curves when ignoreT is set; local space when world is false.
    /// </summary>
    public Vector3 GetPoint(float t, bool world = true, bool ignoreT = false)
    {
        float u = ignoreT ? Mathf.Clamp01(t) * CurveCount : paramAtFraction(t);
        Vector3 p = localPoint(u);
        return world ? transform.TransformPoint(p) : p;
    }

    /// <summary>
    /// The world-space unit direction of travel at path position t (0..1 of the length).
    /// </summary>
    public Vector3 GetDirection(float t)
    {
        float u = paramAtFraction(t);
        return transform.TransformVector(localDerivative(u)).normalized;
    }

    /// <summary>
    /// The path position (0..1 of the length) nearest to a world point. Among equally near spots
    /// the one closest to the guess t wins.
    /// </summary>
    public float GetClosestPointOnPath(Vector3 worldPoint, float t)
    {
        ensureSampled();
        float total = totalSampledLength();
        if (total <= 0f)
        {
            return 0f;
        }

        Vector3 p = transform.InverseTransformPoint(worldPoint);
        float bestDist = float.MaxValue;
        float bestFraction = Mathf.Clamp01(t);
        Vector3 prev = localPoint(sampleParams[0]);
        for (int i = 1; i < sampleParams.Length; i++)
        {
            Vector3 next = localPoint(sampleParams[i]);
            Vector3 seg = next - prev;
            float segLenSqr = seg.sqrMagnitude;
            float along = segLenSqr > 0f ? Mathf.Clamp01(Vector3.Dot(p - prev, seg) / segLenSqr) : 0f;
            Vector3 closest = prev + seg * along;
            float dist = (p - closest).sqrMagnitude;
            float fraction = Mathf.Lerp(sampleLengths[i - 1], sampleLengths[i], along) / total;
            if (dist < bestDist - 1e-6f
                || (Mathf.Abs(dist - bestDist) <= 1e-6f && Mathf.Abs(fraction - t) < Mathf.Abs(bestFraction - t)))
            {
                bestDist = dist;
                bestFraction = fraction;
            }
            prev = next;
        }
        return bestFraction;
    }

    #endregion

    #region Lengths and sampling

    /// <summary>
    /// The path's length worked out afresh from the control points (local units).
    /// </summary>
    public float getLength()
    {
        int steps = Mathf.Max(1, samplesPerCurve) * Mathf.Max(1, CurveCount);
        float length = 0f;
        Vector3 prev = localPoint(0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = localPoint((float)i / steps * CurveCount);
            length += (next - prev).magnitude;
            prev = next;
        }
        return length;
    }

    /// <summary>
    /// The path's length from the sample table (local units), as of the last resampling.
    /// </summary>
    public float getSampledLength()
    {
        ensureSampled();
        return totalSampledLength();
    }

    /// <summary>
    /// Local points spaced evenly along the path, from its start to its end:
    /// uniformPointsPerCurve steps per curve, so an even number of steps.
    /// </summary>
    public Vector3[] getUniformPoints()
    {
        ensureSampled();
        int perCurve = Mathf.Max(2, uniformPointsPerCurve);
        if (perCurve % 2 != 0)
        {
            perCurve++;
        }
        int steps = perCurve * Mathf.Max(1, CurveCount);
        Vector3[] result = new Vector3[steps + 1];
        for (int i = 0; i <= steps; i++)
        {
            result[i] = localPoint(paramAtFraction((float)i / steps));
        }
        return result;
    }

    /// <summary>
    /// Holds off resampling while several control points change; resampleCurve resumes.
    /// </summary>
    public void pauseResampling()
    {
        resamplingPaused = true;
    }

    /// <summary>
    /// Rebuilds the arc-length table from the current control points and resumes resampling.
    /// </summary>
    public void resampleCurve()
    {
        resamplingPaused = false;
        buildTable();
    }

    private void buildTable()
    {
        int steps = Mathf.Max(1, samplesPerCurve) * Mathf.Max(1, CurveCount);
        sampleParams = new float[steps + 1];
        sampleLengths = new float[steps + 1];
        Vector3 prev = localPoint(0f);
        for (int i = 1; i <= steps; i++)
        {
            float u = (float)i / steps * CurveCount;
            Vector3 next = localPoint(u);
            sampleParams[i] = u;
            sampleLengths[i] = sampleLengths[i - 1] + (next - prev).magnitude;
            prev = next;
        }
        sampled = true;
    }

    /// <summary>
    /// Marks the table stale; it is rebuilt on the next read unless resampling is paused.
    /// </summary>
    private void pointsChanged()
    {
        sampled = false;
    }

    /// <summary>
    /// Builds the table when it is missing, or stale while resampling runs; while paused an
    /// existing table is used as it stands.
    /// </summary>
    private void ensureSampled()
    {
        if (sampleParams.Length == 0 || (!sampled && !resamplingPaused))
        {
            buildTable();
        }
    }

    private float totalSampledLength()
    {
        return sampleLengths.Length > 0 ? sampleLengths[sampleLengths.Length - 1] : 0f;
    }

    /// <summary>
    /// The global Bezier parameter (0..CurveCount) at a fraction of the sampled length.
    /// </summary>
    private float paramAtFraction(float t)
    {
        ensureSampled();
        float total = totalSampledLength();
        if (total <= 0f)
        {
            return Mathf.Clamp01(t) * CurveCount;
        }

        float target = Mathf.Clamp01(t) * total;
        int lo = 0;
        int hi = sampleLengths.Length - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (sampleLengths[mid] < target)
            {
                lo = mid;
            }
            else
            {
                hi = mid;
            }
        }
        float span = sampleLengths[hi] - sampleLengths[lo];
        float pct = span > 0f ? (target - sampleLengths[lo]) / span : 0f;
        return Mathf.Lerp(sampleParams[lo], sampleParams[hi], pct);
    }

    #endregion

    #region Curve maths

    private int curveAt(ref float u)
    {
        int count = Mathf.Max(1, CurveCount);
        int i = Mathf.Clamp(Mathf.FloorToInt(u), 0, count - 1);
        u = Mathf.Clamp01(u - i);
        return i * 3;
    }

    private Vector3 localPoint(float u)
    {
        int i = curveAt(ref u);
        return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], u);
    }

    private Vector3 localDerivative(float u)
    {
        int i = curveAt(ref u);
        return Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], u);
    }

    #endregion
}
