/*
 * Checks Utilities, UnityUtilities, Interpolation, Asserts and GameLog against worked values.
 * Static state such as Application.platform is put back after a test changes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilitiesTests
{
    [Fact]
    public void BitFieldsAndIntListsConvert()
    {
        // 5 is binary 101, so bits 0 and 2 are set.
        Assert.Equal(new[] { 0, 2 }, Utilities.GetIntsFromBitField(5));
        // int.MinValue has only the sign bit, bit 31, set.
        Assert.Equal(new[] { 31 }, Utilities.GetIntsFromBitField(int.MinValue));
        // The empty entry between the commas is skipped, but a non-number throws.
        Assert.Equal(new[] { 1, 2 }, Utilities.GetIntArrayFromString("1,,2"));
        Assert.Throws<FormatException>(() => Utilities.GetIntArrayFromString("1,x"));
        Assert.Equal("1,2", Utilities.GetStringFromIntArray(new List<int> { 1, 2 }));
    }

    [Fact]
    public void ClampPowerSetAndLines()
    {
        // -2 is raised to 1, 2 stays as it is, and 5 is lowered to 3.
        Assert.Equal(new[] { 1, 2, 3 }, new[] { -2, 2, 5 }.Select(x => Utilities.Clamp(x, 1, 3)));
        int value = -4;
        Utilities.ClampZero(ref value);
        Assert.Equal(0, value);
        // Subsets come in bitmask order: none, a, b, then both.
        Assert.Equal(new[] { "", "a", "b", "ab" }, Utilities.GetPowerSet(new[] { 'a', 'b' }).Select(s => new string(s)));
        // "\r\n", "\n" and "\r" each end a line. Empty lines are dropped, but the line holding a
        // single space is kept.
        Assert.Equal(new[] { "a", " ", "b" }, Utilities.SplitTextIntoLines_NoBlanks("a\r\n\n \rb"));
    }

    [Fact]
    public void AssertsThrowWithTheirMessage()
    {
        Asserts.True(true);
        Asserts.NotNull(1);
        Assert.Equal("bad", Assert.Throws<Exception>(() => Asserts.True(false, "bad")).Message);
        Assert.Equal("Value should never be null", Assert.Throws<Exception>(() => Asserts.NotNull(null)).Message);
        // Unreachable throws with no condition.
        Assert.Throws<Exception>(Asserts.Unreachable);
    }

    [Fact]
    public void RectsGrowShrinkMirrorAndCombine()
    {
        var rect = new Rect(0, 0, 10, 20);
        // Scaling by 1.5 about the centre (5, 10) gives width 15, so x runs from -2.5 to 12.5, and
        // height 30, so y runs from -5 to 25.
        Assert.Equal((-2.5f, 12.5f, -5f, 25f), Edges(UnityUtilities.ScaleRectSides(rect, 1.5f)));
        // Each side moves outward by 1.
        Assert.Equal((-1f, 11f, -1f, 21f), Edges(UnityUtilities.OffsetRectSides(rect, 1)));
        Rect mirrored = UnityUtilities.MirrorRectVerticallyInSpace(new Rect(5, 10, 4, 20), new Rect(0, 0, 100, 100));
        // Inside a space of height 100, y 10 to 30 becomes 100 - 30 = 70 to 100 - 10 = 90. x is
        // unchanged.
        Assert.Equal((5f, 9f, 70f, 90f), Edges(mirrored));
        // The bounds cover both rects: x from 0 to 3 and y from 0 to 4.
        Assert.Equal((0f, 3f, 0f, 4f), Edges(UnityUtilities.GetCombinedRect(new Rect(0, 0, 1, 1), new Rect(2, 3, 1, 1))));
        Assert.Equal(Edges(rect), Edges(UnityUtilities.GetCombinedRect(new List<Rect> { rect })));
    }

    private static (float, float, float, float) Edges(Rect r) => (r.xMin, r.xMax, r.yMin, r.yMax);

    [Fact]
    public void QuadRectCentresOnThePositionAndTurnsWithTheAngle()
    {
        Transform quad = new GameObject("quad").transform;
        quad.position = new Vector3(10, 20, 0);
        quad.localScale = new Vector3(4, 2, 1);
        // Turning by 90 swaps the 4 by 2 scale into width 2 and height 4, centred on (10, 20), so
        // the corner is at (9, 18).
        Rect rect = UnityUtilities.GetQuadRect(quad, 90);
        Assert.Equal(new[] { 9f, 18f, 2f, 4f }, new[] { rect.x, rect.y, rect.width, rect.height },
            (a, b) => Math.Abs(a - b) < 1e-4);
    }

    [Fact]
    public void SizesPlatformsAndRayPlaneHits()
    {
        var panel = new GameObject("panel", typeof(RectTransform)).GetComponent<RectTransform>();
        panel.SetWidth(30);
        panel.SetHeight(40);
        Assert.Equal(new Vector2(30, 40), panel.sizeDelta);

        Assert.True(UnityUtilities.PlatformSupportsSaving());
        // The platform is static, so it is set back to Linux afterwards for the tests that follow.
        Application.platform = RuntimePlatform.WebGLPlayer;
        Assert.False(UnityUtilities.PlatformSupportsSaving());
        Application.platform = RuntimePlatform.LinuxPlayer;

        var origin = new Vector3(0, 10, 0);
        var up = new Vector3(0, 1, 0);
        // The ray drops 10 units in y while it moves 10 in x, so it meets the plane y = 0 at (10,
        // 0, 0).
        Vector3 hit = UnityUtilities.RayPlaneIntersection(new Ray(origin, new Vector3(1, -1, 0)), new Vector3(0, 0, 0), up);
        Assert.Equal(new[] { 10f, 0f, 0f }, new[] { hit.x, hit.y, hit.z }, (a, b) => Math.Abs(a - b) < 1e-4);
        // A ray parallel to the plane gives back its own origin.
        Assert.Equal(origin, UnityUtilities.RayPlaneIntersection(new Ray(origin, new Vector3(1, 0, 0)), new Vector3(0, 0, 0), up));
    }

    [Fact]
    public void EasingsRunFromZeroToOne()
    {
        // For t below 0.5 the curve is 4t³, so 0.25 gives 0.0625. 0.75 is the mirror of that
        // point, giving 0.9375.
        Assert.Equal(new[] { 0, 0.0625f, 0.5f, 0.9375f, 1 },
            new[] { 0, 0.25f, 0.5f, 0.75f, 1 }.Select(Interpolation.EaseInOutCubic));
        // 1 - (1 - 0.5)³ = 0.875, and the quintic gives 1 - 0.5⁵.
        Assert.Equal(0.875f, Interpolation.EaseOutCubic(0.5f));
        Assert.Equal(1 - 1 / 32f, Interpolation.EaseOutQuintic(0.5f));
    }

    [Fact]
    public void OpenLogFileNamesTheFileFromPrefixAndTime()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The expected name uses a 12-hour clock with AM or PM.
        string Name(DateTime time) => "Game -- " + time.ToString("yyyy-MM-dd -- hh.mmtt") + ".txt";
        // The time is taken before and after the call, so a minute change in between still matches
        // one of the two names.
        DateTime before = DateTime.Now;
        GameLog.OpenLogFile(folder, "Game");
        DateTime after = DateTime.Now;
        string file = Path.GetFileName(Assert.Single(Directory.GetFiles(folder)));
        Assert.Contains(file, new[] { Name(before), Name(after) });
        Directory.Delete(folder, true);
    }
}
