// Stand-in for the Interpolate helper's NewCatmullRom: a uniform Catmull-Rom spline through the points.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    // Each span between neighbouring points is cut into `slices` pieces; the curve passes through every point.
    // The end points serve as their own outer neighbours; with loop the last point joins back to the first.
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] points, int slices, bool loop)
    {
        int n = points.Length;
        int spans = loop ? n : n - 1;
        for (int i = 0; i < spans; i++)
        {
            Vector3 p0 = At(points, i - 1, loop), p1 = points[i], p2 = At(points, i + 1, loop), p3 = At(points, i + 2, loop);
            for (int s = 0; s < slices; s++)
            {
                float t = (float)s / slices;
                yield return new Vector3(Point(p0.x, p1.x, p2.x, p3.x, t), Point(p0.y, p1.y, p2.y, p3.y, t), Point(p0.z, p1.z, p2.z, p3.z, t));
            }
        }
        if (n > 0)
            yield return points[loop ? 0 : n - 1];
    }

    static Vector3 At(Vector3[] points, int i, bool loop)
    {
        int n = points.Length;
        return loop ? points[(i % n + n) % n] : points[i < 0 ? 0 : i >= n ? n - 1 : i];
    }

    // The cubic through p1 (t = 0) and p2 (t = 1) whose tangents there are (p2 - p0) / 2 and (p3 - p1) / 2.
    static float Point(float p0, float p1, float p2, float p3, float t)
    {
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + (3f * p1 - p0 - 3f * p2 + p3) * t * t * t);
    }
}
