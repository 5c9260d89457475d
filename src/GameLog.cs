/*
 * Appends text lines to one log file named from the prefix and the current time, and OpenLogFile
 * must run before WriteLine, which otherwise has no writer to use.
 */
using System;
using Netrunner;
using System.IO;
using UnityEngine;


public class GameLog
{
    private static StreamWriter mLogFileWriter;

    public static void OpenLogFile(string path, string prefix)
    {
        DateTime dateTime = DateTime.Now;
        // The time uses a 12-hour clock with an AM/PM designator and stops at minutes, so the name
        // carries no seconds.
        var dateTimeFileNameString = prefix + " -- " + dateTime.ToString("yyyy-MM-dd -- hh.mmtt") + ".txt";

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        mLogFileWriter = new StreamWriter(Path.Combine(path, dateTimeFileNameString));
        // Each line reaches the file as soon as it is written, and no Close call is needed for it
        // to appear.
        mLogFileWriter.AutoFlush = true;
    }

    public static void WriteLine(string line)
    {
        mLogFileWriter.WriteLine(line);
    }
}
