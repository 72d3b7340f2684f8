using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Draws a rotated ellipse around dispersion points using principal axes of the convex hull.
/// </summary>
public class MinimumEnclosingEllipse
{
    /// <param name="pointRotation">
    /// 기준점 회전값 : 클럽이 3시 방향(90도)을 기준으로 회전했을 때를 대비한 보정값
    /// </param>
    public float pointRotation = 0;

    private VectorLine _line;

    public int segments = 60;

    public MinimumEnclosingEllipse(Texture lineTexture, GameObject mask)
    {
        List<Vector2> points = new List<Vector2>(segments * 2);
        _line = new VectorLine("Ellipse", points, lineTexture, 3f);
        _line.SetMask(mask);
        _line.texture = lineTexture;
        _line.rectTransform.localPosition = Vector3.zero;
        _line.rectTransform.anchoredPosition = Vector3.zero;
        _line.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        _line.rectTransform.anchorMax = new Vector2(0, 0.5f);
        _line.rectTransform.anchorMin = new Vector2(0, 0.5f);
        _line.rectTransform.localRotation = Quaternion.identity;
        _line.rectTransform.localScale = Vector3.one;
        _line.active = false;
    }

    public void DrawMinimumEnclosingEllipse(List<Vector2> points)
    {
        Ellipse ellipse = FindMinimumBoundingEllipse(points);
        float margin = 12.0f;
        // The 12 unit margin keeps the outline off the outermost points; the ellipse is built at
        // the origin then moved and rotated as a whole.
        _line.MakeEllipse(Vector2.zero, ellipse.width + margin, ellipse.height + margin, segments, 0f);
        _line.rectTransform.anchoredPosition = ellipse.center;
        _line.rectTransform.localEulerAngles = new Vector3(0, 0, ellipse.rotation);

        _line.active = true;
        _line.Draw();
    }

    public void Hide()
    {
        _line.active = false;
    }

    public struct Ellipse
    {
        public Vector2 center;
        public float width;
        public float height;
        public float rotation;
    }
    /// <summary>
    /// Finds the minimum bounding ellipse of a set of eight-way directional points.
    /// </summary>
    /// <param name="points">List of points in 8 directions (N, NE, E, SE, S, SW, W, NW).</param>
    /// <returns>Ellipse structure containing center, width, height, and rotation angle.</returns>
    public static Ellipse FindMinimumBoundingEllipse(List<Vector2> points)
    {
        if (points == null || points.Count < 2)
            throw new ArgumentException("Points list must contain at least two points.");
        // Only hull points are used, so interior points do not pull the center or axes.
        points = GetConvexHull(points);

        // Calculate the centroid (mean of all points)
        Vector2 center = Vector2.zero;
        foreach (var point in points)
        {
            center += point;
        }

        center /= points.Count;

        // Calculate the covariance matrix
        float sumXX = 0f, sumXY = 0f, sumYY = 0f;
        foreach (var point in points)
        {
            Vector2 diff = point - center;
            sumXX += diff.x * diff.x;
            sumXY += diff.x * diff.y;
            sumYY += diff.y * diff.y;
        }

        // Normalize by number of points
        sumXX /= points.Count;
        sumXY /= points.Count;
        sumYY /= points.Count;

        // Calculate eigenvalues to determine the orientation (principal axes) of the ellipse
        float trace = sumXX + sumYY;
        float determinant = sumXX * sumYY - sumXY * sumXY;

        // Solve for the eigenvalues using the characteristic equation
        float lambda1 = trace / 2 + Mathf.Sqrt(trace * trace / 4 - determinant);
        float lambda2 = trace / 2 - Mathf.Sqrt(trace * trace / 4 - determinant);

        // Calculate the eigenvectors corresponding to the eigenvalues (axes of the ellipse)
        Vector2 axis1 = new Vector2(sumXY, lambda1 - sumXX).normalized;
        Vector2 axis2 = new Vector2(sumXY, lambda2 - sumXX).normalized;

        // Ensure the axes are non-zero (to avoid NaN)
        if (axis1.sqrMagnitude < 0.001f) axis1 = new Vector2(1, 0);
        if (axis2.sqrMagnitude < 0.001f) axis2 = new Vector2(0, 1);

        // Calculate the extents along both axes (major and minor axis of the ellipse)
        float maxExtent1 = 0f, maxExtent2 = 0f;
        foreach (var point in points)
        {
            Vector2 diff = point - center;
            float extent1 = Mathf.Abs(Vector2.Dot(diff, axis1));
            float extent2 = Mathf.Abs(Vector2.Dot(diff, axis2));

            maxExtent1 = Mathf.Max(maxExtent1, extent1);
            maxExtent2 = Mathf.Max(maxExtent2, extent2);
        }

        // Return the ellipse with semi-axes and rotation angle
        return new Ellipse
        {
            center = center,
            width = Mathf.Max(maxExtent1, 15), // Major axis length
            height = Mathf.Max(maxExtent2, 15), // Minor axis length
            rotation = Mathf.Atan2(axis1.y, axis1.x) * Mathf.Rad2Deg // Rotation angle in degrees
        };
    }

    /// <summary>
    /// Monotone chain hull; fewer than three points are returned as they are.
    /// </summary>
    private static List<Vector2> GetConvexHull(List<Vector2> points)
    {
        if (points.Count < 3)
            return new List<Vector2>(points);

        // Sort points lexicographically (x, then y)
        points = points
            .OrderBy(p => p.x)
            .ThenBy(p => p.y)
            .ToList();

        var hull = new List<Vector2>();

        // Build lower hull
        foreach (var point in points)
        {
            // A cross product of zero or less drops collinear and clockwise turns, so collinear
            // points are left off the hull.
            while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0)
                hull.RemoveAt(hull.Count - 1);
            hull.Add(point);
        }

        // Build upper hull
        int lowerHullSize = hull.Count;
        for (int i = points.Count - 2; i >= 0; i--)
        {
            Vector2 point = points[i];
            while (hull.Count > lowerHullSize && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0)
                hull.RemoveAt(hull.Count - 1);
            hull.Add(point);
        }

        // The last point added repeats the first, since the upper pass ends at points[0].
        hull.RemoveAt(hull.Count - 1); // Remove duplicate start point
        return hull;
    }

    private static float Cross(Vector2 O, Vector2 A, Vector2 B)
    {
        return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
    }
}
