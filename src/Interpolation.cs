/*
 * Easing curves that map progress t from 0..1 to eased 0..1 without clamping; the in-out cubic
 * joins its two halves at t = 0.5, where both give 0.5.
 */
using Netrunner;
using UnityEngine;

public static class Interpolation
{
    public static float EaseInOutCubic(float t)
    {
        return t < 0.5f
            ? 4 * t * t * t
            : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
    }
    
    public static float EaseOutCubic(float t)
    {
        return 1 - Mathf.Pow(1 - t, 3);
    }
    
    public static float EaseOutQuintic(float t)
    {
        return 1 - Mathf.Pow(1 - t, 5);
    }

}
