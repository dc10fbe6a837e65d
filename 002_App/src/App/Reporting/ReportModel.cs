/*
 * Mutable record of one report's text, flags, measurements and counters, exposed through paired
 * Get and Set methods that do no validation. Setters accept null, negative and NaN values exactly
 * as given. Fields not yet set keep their defaults of false, zero or null. The four count methods
 * each hand a different severity key from StringDecoder to CountBySeverity.
 */
using System.Collections.Generic;
using Resources;

namespace App.Reporting;

public sealed partial class ReportModel
{
    private bool _isVerified;
    private bool _isPublic;
    private double _score;
    private double _weight;
    private double _height;
    private double _depth;
    private int _priority;
    private long _size;
    private int _retries;
    private int _total;
    private int _offset;

    public string? GetTitle()
    {
        return _title;
    }

    public void SetTitle(string? value)
    {
        _title = value;
    }

    public string? GetSubtitle()
    {
        return _subtitle;
    }

    public void SetSubtitle(string? value)
    {
        _subtitle = value;
    }

    public string? GetVerdict()
    {
        return _verdict;
    }

    public void SetVerdict(string? value)
    {
        _verdict = value;
    }

    public string? GetAddress()
    {
        return _address;
    }

    public void SetAddress(string? value)
    {
        _address = value;
    }

    public bool GetIsVerified()
    {
        return _isVerified;
    }

    public void SetIsVerified(bool value)
    {
        _isVerified = value;
    }

    public bool GetIsPublic()
    {
        return _isPublic;
    }

    public void SetIsPublic(bool value)
    {
        _isPublic = value;
    }

    public double GetScore()
    {
        return _score;
    }

    /// <summary>
    /// Any double, including NaN or infinity, is stored unchanged; FormatNumber and FormatCompact
    /// each have their own NaN branch for display.
    /// </summary>
    public void SetScore(double value)
    {
        _score = value;
    }

    public double GetWeight()
    {
        return _weight;
    }

    public void SetWeight(double value)
    {
        _weight = value;
    }

    public double GetHeight()
    {
        return _height;
    }

    public void SetHeight(double value)
    {
        _height = value;
    }

    public double GetDepth()
    {
        return _depth;
    }

    public void SetDepth(double value)
    {
        _depth = value;
    }

    public string? GetSummary()
    {
        return _summary;
    }

    public void SetSummary(string? value)
    {
        _summary = value;
    }

    public int GetPriority()
    {
        return _priority;
    }

    public void SetPriority(int value)
    {
        _priority = value;
    }

    public long GetSize()
    {
        return _size;
    }

    /// <summary>
    /// Size is a long while the other counts are int, so values past int.MaxValue fit only here.
    /// </summary>
    public void SetSize(long value)
    {
        _size = value;
    }

    public int GetRetries()
    {
        return _retries;
    }

    public void SetRetries(int value)
    {
        _retries = value;
    }

    public string? GetAuthor()
    {
        return _author;
    }

    public void SetAuthor(string? value)
    {
        _author = value;
    }

    public int GetTotal()
    {
        return _total;
    }

    public void SetTotal(int value)
    {
        _total = value;
    }

    public int GetOffset()
    {
        return _offset;
    }

    public void SetOffset(int value)
    {
        _offset = value;
    }

    /// <summary>
    /// Returns the stored list itself, so a caller that adds or removes entries changes this
    /// model's tags.
    /// </summary>
    public List<string>? GetTags()
    {
        return _tags;
    }

    /// <summary>
    /// Keeps the caller's list reference rather than a copy, so later edits to that list show
    /// through GetTags. Null clears the tags.
    /// </summary>
    public void SetTags(List<string>? value)
    {
        _tags = value;
    }

    public string? GetStatus()
    {
        return _status;
    }

    public void SetStatus(string? value)
    {
        _status = value;
    }

    /// <summary>
    /// Like GetTags, this hands out the stored dictionary itself, so edits made through it alter
    /// the model.
    /// </summary>
    public Dictionary<string, int>? GetCounters()
    {
        return _counters;
    }

    /// <summary>
    /// Stores the given dictionary without copying it. Null is allowed and comes back as null from
    /// GetCounters.
    /// </summary>
    public void SetCounters(Dictionary<string, int>? value)
    {
        _counters = value;
    }

    public int CriticalCount()
    {
        // The four count methods differ only in the StringDecoder key they pass, so each result
        // depends on how CountBySeverity matches that key.
        return CountBySeverity(StringDecoder.mjz());
    }

    public int HighCount()
    {
        return CountBySeverity(StringDecoder.mka());
    }

    public int MediumCount()
    {
        return CountBySeverity(StringDecoder.mkb());
    }

    public int LowCount()
    {
        return CountBySeverity(StringDecoder.mkc());
    }

    private string? _title;
    private string? _subtitle;
    private string? _verdict;
    private string? _address;
    private string? _summary;
    private string? _author;
    private List<string>? _tags;
    private string? _status;
    private Dictionary<string, int>? _counters;
}
