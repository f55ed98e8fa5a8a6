/*
 * Holds Z or X for a number of frames on a bare CursorMarker in a reset engine. Three frames of Z
 * turn it from 0 to 357 degrees; five more of X turn it to 362, which reads as 2.
 */
using UnityEngine;
using VirtualGreenPlanner;
using Xunit;

public class CursorMarkerTests
{
    [Fact]
    public void ZAndXTurnTheMarkerOneDegreeAFrameAboutTheUpAxis()
    {
        Engine.Reset();
        Transform marker = new GameObject("CursorMarker").AddComponent<CursorMarker>().transform;

        Input.SetKey(KeyCode.Z, true);
        Engine.Frames(3);
        Assert.Equal(357, marker.eulerAngles.y, 2);

        Input.SetKey(KeyCode.Z, false);
        Input.SetKey(KeyCode.X, true);
        Engine.Frames(5);
        Assert.Equal(2, marker.eulerAngles.y, 2);
        Assert.Equal(0, marker.eulerAngles.x, 2);
        Input.SetKey(KeyCode.X, false);
    }
}
