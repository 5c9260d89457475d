/*
 * Runs scene behaviours frame by frame: the encounter frame's colour pulse, Rotate's spin, the
 * camera's mouse-to-table mapping and the spawn-card UI's keyboard handling. Ui is imported
 * statically, so Child and Private are called without a prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Ui;

public class WorldTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EncounterFlapsPulseGreenWhenSafeElseRed(bool safe)
    {
        var scene = new Scene();
        var frame = scene.Add<EncounterFrame>();
        frame.IsSafe = safe;
        // Time is reset so that a single frame lands on a known phase of the pulse.
        Time.time = 0;
        // At pi/4 seconds the pulse is at its brightest, 0.7.
        scene.Frame(MathF.PI / 4);
        Color color = Child<MeshRenderer>(frame, "Flaps").material.color;
        // Safe lights only the green channel, and unsafe lights only red. Blue stays 0 and alpha
        // stays 1.
        Assert.Equal(safe ? 0 : 0.7f, color.r, 4);
        Assert.Equal(safe ? 0.7f : 0, color.g, 4);
        Assert.Equal((0f, 1f), (color.b, color.a));
    }

    [Fact]
    public void RotateTurnsAHundredDegreesASecondAboutForward()
    {
        var scene = new Scene();
        var rotate = scene.Add<Rotate>();
        // Two quarter-second frames at 100 degrees a second make 50 degrees, which shows up as -50
        // about forward.
        scene.Frame(0.25f);
        scene.Frame(0.25f);
        Quaternion expected = Quaternion.AngleAxis(-50, Vector3.forward);
        Quaternion rotation = rotate.transform.rotation;
        Assert.Equal(new[] { expected.x, expected.y, expected.z, expected.w },
            new[] { rotation.x, rotation.y, rotation.z, rotation.w }, (a, b) => Math.Abs(a - b) < 1e-5);
    }

    [Fact]
    public void CameraControllerMapsTheMouseOntoTheTable()
    {
        var controller = new Scene().Add<NetrunnerCameraController>();
        // The mouse is placed at the screen's top-right corner.
        Input.mousePosition = new Vector3(Screen.width, Screen.height, 0);
        Vector3 point = controller.GetWorldPosFromMouse();
        // The scene's camera looks down from above the origin, showing 5 units each way vertically.
        Assert.Equal(5f * Screen.width / Screen.height, point.x, 4);
        Assert.Equal(0.21f, point.y);
        // z matches the 5 units of vertical half-height, and x scales that by the aspect ratio.
        Assert.Equal(5, point.z, 4);
    }

    [Fact]
    public void SpawnCardUiOpensWithSFiltersTheCardTitlesMovesWithinTheListAndClosesWithEscape()
    {
        var scene = new Scene();
        var ui = scene.Add<TempSpawnCardUI>();
        scene.Start();
        Event Key(KeyCode key) => new Event { type = EventType.KeyDown, keyCode = key };
        Event Typed(char c) => new Event { type = EventType.KeyDown, character = c };

        // Arrow keys do nothing while the list is hidden.
        scene.Frame(0.1f, Key(KeyCode.DownArrow));
        Assert.False(Private<bool>(ui, "mVisible"));
        // Releasing S opens the list, which then shows every supported card.
        Input.keysUp.Add(KeyCode.S);
        scene.Frame(0.1f);
        Assert.Equal(new CardDatabase().GetSupportedCards().Count, Private<List<string>>(ui, "mFilteredList").Count);

        foreach (char c in "wall")
        {
            scene.Frame(0.1f, Typed(c));
        }
        // With three matches the index goes 0, 1, 2, stays at 2, then goes back up to 1, so it
        // stops at the ends rather than wrapping.
        foreach (KeyCode key in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.UpArrow })
        {
            scene.Frame(0.1f, Key(key));
        }
        scene.Frame(0.1f);
        Assert.Equal(new[] { "Ice Wall", "Wall of Static", "Hadrian's Wall" }, Private<List<string>>(ui, "mFilteredList"));
        Assert.Equal(1, Private<int>(ui, "mIndex"));

        // "wall " with a space matches only Wall of Static, and the index drops back to 0 in the
        // one-item list.
        scene.Frame(0.1f, Typed(' '));
        scene.Frame(0.1f);
        Assert.Equal(new[] { "Wall of Static" }, Private<List<string>>(ui, "mFilteredList"));
        Assert.Equal(0, Private<int>(ui, "mIndex"));

        scene.Frame(0.1f, Key(KeyCode.Escape));
        scene.Frame(0.1f);
        Assert.False(Private<bool>(ui, "mVisible"));
    }
}
