/*
 * Turns the mouse position into a world point through the main camera, with the height pinned to
 * 0.21 so it sits just above the cards.
 */
using UnityEngine;

public class NetrunnerCameraController : MonoBehaviour
{
    public bool Perspective = false;
    public float PerspectiveHeight;
    public float PerspectiveDistance;
    public float PerspectiveOffset;

    public Vector3 GetWorldPosFromMouse()
    {
        var mousePos = Input.mousePosition;

        var mousePoint = Camera.main.ScreenToWorldPoint(mousePos);
        mousePoint.y = 0.21f; //Card height + something
        return mousePoint;
    }

    void Update()
    {
    }
}
