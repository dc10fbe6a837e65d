/*
 * Holds one process-wide progress status: title, step, detail, progress, start time, running flag
 * and an event list. Every access takes `_lock`, so threads can update it concurrently.
 * StartStatus resets every value and starts a run, UpdateProgress and SetDetail change it during
 * the run, and StopStatus ends it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using App.Strings;

namespace App.Speech;

internal static class StatusState
{
    private static readonly object _lock = new object();

    private static string _title = StringTable.GetString113();

    private static string _step = StringTable.GetString113();

    private static string _detail = StringTable.GetString113();

    private static double _progress;

    private static DateTime _startedAt;

    private static bool _running;

    private static readonly List<JsonObject> _events = new List<JsonObject>();

    public static void StartStatus(string title)
    {
        lock (_lock)
        {
            _title = title;
            _step = StringTable.GetString113();
            _detail = StringTable.GetString113();
            _progress = 0.0;
            _startedAt = DateTime.Now;
            _running = true;
            // Events from the previous run are discarded.
            _events.Clear();
        }
    }

    public static void UpdateProgress(string step, double progress)
    {
        lock (_lock)
        {
            _step = step;
            _progress = progress;
            // Clears the detail, so text set for the previous step is not shown under the new one.
            _detail = StringTable.GetString113();
        }
    }

    public static void SetDetail(string detail)
    {
        lock (_lock)
        {
            _detail = detail;
        }
    }

    public static void StopStatus()
    {
        lock (_lock)
        {
            // Only clears the running flag. Title, step, detail and progress keep their last
            // values.
            _running = false;
        }
    }
}
