using UnityEngine;

public class Rotate : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Turns 100 degrees per second about the local forward axis, independent of frame rate.
        transform.Rotate(Vector3.forward, Time.deltaTime * -100);
    }
}
