/*
 * Geometry and platform helpers: building, growing, merging and mirroring rectangles,
 * RectTransform size extension methods, a ray-plane intersection and a check for whether the
 * platform can save. Rect is a struct, so each Rect helper returns a new value and leaves the
 * caller's Rect unchanged.
 */
using System;
using System.Collections.Generic;
using Netrunner;
using UnityEngine;


public static class UnityUtilities
{
    // since there's no such thing as a rectTrans, we have to manually compute it
    public static Rect GetQuadRect(Transform transform, float rotationInDegrees)
    {
        // Convert the rotation angle from degrees to radians
        var angleInRadians = rotationInDegrees * Mathf.Deg2Rad;

        // Get the transform's scale values
        var scaleX = transform.localScale.x;
        var scaleY = transform.localScale.y;

        // Calculate the width and height of the rotated quad's bounding box
        var rotatedWidth = Mathf.Abs(scaleX * Mathf.Cos(angleInRadians)) + Mathf.Abs(scaleY * Mathf.Sin(angleInRadians));
        // Example: scale 2 by 1 at 90 degrees gives cos 0 and sin 1, so the box is 1 wide and 2
        // tall; at 45 degrees both sides are (2+1)*0.707, about 2.12.
        var rotatedHeight = Mathf.Abs(scaleX * Mathf.Sin(angleInRadians)) + Mathf.Abs(scaleY * Mathf.Cos(angleInRadians));

        // Calculate the width and height as positive values
        var width = Mathf.Abs(rotatedWidth);
        var height = Mathf.Abs(rotatedHeight);

        // Get the position of the transform
        var x = transform.position.x;
        // The world position is used as the centre, so the rect extends half a side each way from
        // it, and z is dropped.
        var y = transform.position.y;

        var output = new Rect(x - width / 2, y - height / 2, width, height);

        return output;
    }

    public static Rect ScaleRectSides(Rect rect, float scale)
    {
        // The growth is split evenly across both sides so the centre stays put: width 10 with
        // scale 1.5 adds 5, moving each side out by 2.5 for a width of 15. A scale below 1 shrinks
        // the rect.
        var widthAddition = rect.width * (scale - 1);
        var heightAddition = rect.height * (scale - 1);

        // Setting xMin keeps xMax fixed, so the two side moves add up instead of shifting the
        // whole rect.
        rect.xMin = rect.xMin - (widthAddition * 0.5f);
        rect.xMax = rect.xMax + (widthAddition * 0.5f);

        rect.yMin = rect.yMin - (heightAddition * 0.5f);
        rect.yMax = rect.yMax + (heightAddition * 0.5f);

        return rect;
    }

    public static Rect OffsetRectSides(Rect rect, float offset)
    {
        // Each side moves out by offset, so width and height each grow by twice that amount; a
        // negative offset shrinks the rect.
        rect.xMin = rect.xMin - offset;
        rect.xMax = rect.xMax + offset;

        rect.yMin = rect.yMin - offset;
        rect.yMax = rect.yMax + offset;

        return rect;
    }

    public static Rect MirrorRectVerticallyInSpace(Rect a, Rect space)
    {
        var output = new Rect(a);

        var distFromTopEdge = a.yMax - space.y;
        var distFromBottomEdge = (space.height-distFromTopEdge);
        var distFromBottomEdgeToNewLocationForA = (space.y);
        output.y = space.height - a.yMax;
        return output;
    }

    /// <summary>
    /// SetSizeWithCurrentAnchors resizes along one axis relative to the current anchors and leaves
    /// the other axis alone.
    /// </summary>
    public static void SetWidth(this RectTransform transform, float width)
    {
        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }
    
    public static void SetHeight(this RectTransform transform, float height)
    {
        transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    /// <summary>
    /// Both overloads cast to IEnumerable so the call resolves to the loop version instead of
    /// calling themselves.
    /// </summary>
    public static Rect GetCombinedRect(List<Rect> rects)
    {
        return GetCombinedRect((IEnumerable<Rect>) rects);
    }

    public static Rect GetCombinedRect(params Rect[] rects)
    {
        return GetCombinedRect((IEnumerable<Rect>) rects);
    }
    
    public static Rect GetCombinedRect(IEnumerable<Rect> rects)
    {
        // The extremes start inverted so the first rect sets all four edges; with no rects they
        // stay inverted, and the result's max edges sit below its min edges.
        float xMin = Single.MaxValue;
        float yMin = Single.MaxValue;
        float xMax = Single.MinValue;
        float yMax = Single.MinValue;
        foreach (var rect in rects)
        {
            xMin = Mathf.Min(xMin, rect.xMin);
            yMin = Mathf.Min(yMin, rect.yMin);
            xMax = Mathf.Max(xMax, rect.xMax);
            yMax = Mathf.Max(yMax, rect.yMax);
        }

        var output = new Rect
        {
            xMin = xMin,
            yMin = yMin,
            xMax = xMax,
            yMax = yMax
        };
        return output;
    }
    
    public static bool PlatformSupportsSaving()
    {
        // Saving is reported unavailable on WebGL, iPhone and Android players and available on
        // every other platform, including the editor.
        return !Application.platform.Equals(RuntimePlatform.WebGLPlayer) &&
               !Application.platform.Equals(RuntimePlatform.IPhonePlayer) &&
               !Application.platform.Equals(RuntimePlatform.Android);
    }

    public static Vector3 RayPlaneIntersection(Ray ray, Vector3 planePoint, Vector3 planeNormal)
    {
        var a = Vector3.Dot(ray.direction, planeNormal);
        // A zero dot product means the ray is parallel to the plane, and the ray origin is
        // returned in place of an intersection point.
        if (a == 0)
        {
            return ray.origin;
        }

        // d counts steps of the direction vector, and a negative d gives a point behind the
        // origin. Example: origin (0,5,0), direction (0,-1,0) and a plane through the origin with
        // an upward normal give a = -1, d = 5 and the point (0,0,0).
        var d = Vector3.Dot(planePoint - ray.origin, planeNormal)/a;
        var output = ray.origin + ray.direction * d;
        return output;
    }
}
