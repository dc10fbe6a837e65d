/*
 * Mutable holder for one report entry, exposed through Get and Set method pairs instead of
 * properties. GetEntries returns the stored list itself, so changes made through it alter the
 * entry. SetEntries swaps in the caller's list by reference. The list starts new and empty, and
 * the strings start from GetString18.
 */
using System.Collections.Generic;
using Resources;

namespace Reporting;

/// <summary>One report entry: size, label, kind, source, listed entries and a note.</summary>
public sealed class ReportEntry2
{
    private long _size;
    private string _label = StringDecoder.GetString18();
    private string _kind = StringDecoder.GetString18();
    private string _source = StringDecoder.GetString18();
    private List<string> _entries = new();
    private string _note = StringDecoder.GetString18();

    public long GetSize() => _size;

    public void SetSize(long value) => _size = value;

    public string GetLabel() => _label;

    public void SetLabel(string value) => _label = value;

    public string GetKind() => _kind;

    public void SetKind(string value) => _kind = value;

    public string GetSource() => _source;

    public void SetSource(string value) => _source = value;

    public List<string> GetEntries() => _entries;

    public void SetEntries(List<string> value) => _entries = value;

    public string GetNote() => _note;

    public void SetNote(string value) => _note = value;
}
