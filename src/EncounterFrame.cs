/*
 * Pulses the flaps' colour every frame between 0.5 and 0.7 intensity: green when IsSafe is set,
 * red otherwise.
 */
using UnityEngine;

public class EncounterFrame : MonoBehaviour
{
    [SerializeField] private GameObject Border;
    [SerializeField] private GameObject Flaps;


    public bool IsSafe;

    void Update()
    {
        // Sine remapped to 0..1; the factor 2 gives a period of about 3.14 seconds.
        var pulse = Mathf.Sin(Time.time * 2) * 0.5f + 0.5f;

        var baseColor = 0.5f;
        var amplitude = 0.2f;

        var value = baseColor + pulse * amplitude;

        var c = new Color
        {
            r = IsSafe ? 0 : value,
            g = IsSafe ? value : 0,
            b = 0,
            a = 1
        };
        Flaps.GetComponent<MeshRenderer>().material.color = c;
    }
}
