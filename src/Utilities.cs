/*
 * Small stateless helpers for bit fields, comma-separated int lists, clamping, power sets, logging
 * and line splitting. The Asserts class logs each failure to the Unity console and then throws, so
 * the calling code stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Utilities
{
    public static List<int> GetIntsFromBitField(int bitfield)
    {
        var output = new List<int>();
        for (int i = 0; i < 32; i++)
        {
            // Bit i is read as (bitfield >> i) & 1, because >> binds tighter than &; 5 gives [0,
            // 2], and a negative value includes 31.
            if ((1 & bitfield >> i) == 1)
            {
                output.Add(i);
            }
        }

        return output;
    }
    public static List<int> GetIntArrayFromString(string str)
    {
        // Empty pieces are dropped, so "1,,2," gives [1, 2]; int.Parse throws on any remaining
        // piece that is not a number.
        string[] splits = str.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);

        var output = new List<int>();
        foreach(string s in splits)
        {
            output.Add(int.Parse(s));
        }

        return output;
    }

    public static string GetStringFromIntArray(List<int> ints)
    {
        var strs = new List<string>();
        foreach (var i in ints)
        {
            strs.Add(i.ToString());
        }
        // The reverse of GetIntArrayFromString: [1, 2] gives "1,2", and an empty list gives an
        // empty string.
        return string.Join(",", strs.ToArray());
    }
    /// <summary>
    /// If low is greater than high, values below low return low and all other values return high.
    /// </summary>
    public static int Clamp(int x, int low, int high)
    {
        if(x < low)
        {
            return low;
        }
        else if(x > high)
        {
            return high;
        }

        return x;
    }

    public static void ClampZero(ref int val)
    {
        if (val < 0)
        {
            val = 0;
        }
    }

    public static T[][] GetPowerSet<T>(T[] seq)
    {
        // Holds 2^n subsets, so n must stay below 31 for the shift to be valid.
        T[][] powerSet = new T[1 << seq.Length][];
        powerSet[0] = new T[0]; // starting only with empty set
        for (int i = 0; i < seq.Length; i++)
        {
            T cur = seq[i];
            int count = 1 << i; // doubling list each time
            // Each pass copies the first count subsets and appends cur to each copy: for [a, b]
            // this yields [] and [a], then [b] and [a, b].
            for (int j = 0; j < count; j++)
            {
                T[] source = powerSet[j];
                T[] destination = powerSet[count + j] = new T[source.Length + 1];
                for (int q = 0; q < source.Length; q++)
                    destination[q] = source[q];
                destination[source.Length] = cur;
            }
        }
        return powerSet;
    }
    
    public static void Log(string s)
    {
        Debug.Log(s);
        // The message goes to both the Unity log and standard output.
        Console.WriteLine(s);
    }

    public static void LogUnityError(string s)
    {
        Debug.LogError(s);
    }

    public static string[] SplitTextIntoLines_NoBlanks(string text)
    {
        // Empty lines are removed but lines of only spaces are kept, so "a\r\n\r\nb" gives ["a",
        // "b"].
        return text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
    }
}

public static class Asserts
{
    public static void True(bool condition, string s)
    {
        if (!condition)
        {
            Fail(s);
        }
    }

    public static void True(bool condition)
    {
        if (!condition)
        {
            Fail("Assertion condition not met");
        }
    }

    /// <summary>
    /// Logs first so the message shows in the Unity console, then throws, so every failed check
    /// ends the call.
    /// </summary>
    public static void Fail(string s)
    {
        Debug.LogError(s);
        throw new Exception(s);
    }

    public static void Unreachable()
    {
        Fail("This code should not be reachable");
    }

    public static void NotNull(object obj)
    {
        True(obj != null, "Value should never be null");
    }
}
