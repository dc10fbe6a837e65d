/*
 * Plain mutable data holder for one element: text fields, start and end offsets, integer counters,
 * flags, a tag list and a tolerance, with no validation of any value.
 */
using System;
using System.Collections.Generic;

namespace Reporting2;

public sealed class ElementRecord
{
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Category { get; set; }
    public string FamilyName { get; set; }
    public string Description { get; set; }
    public string Comment { get; set; }
    public string Status { get; set; }

    public double StartOffset { get; set; }
    public double EndOffset { get; set; }
    /// <summary>
    /// Computed on every read, so it follows later offset changes; start 2.5 and end 7.0 give 4.5,
    /// and an end before the start gives a negative length.
    /// </summary>
    public double Length => EndOffset - StartOffset;

    public int Index { get; set; }
    public int Ordinal { get; set; }
    public int Depth { get; set; }
    public int Rank { get; set; }
    public int Quantity { get; set; }
    public int Priority { get; set; }
    public int Revision { get; set; }
    public int Sequence { get; set; }

    public bool IsHidden { get; set; }
    public List<string> Tags { get; set; }
    public bool IsLocked { get; set; }
    public bool IsSelected { get; set; }

    public int Batch { get; set; }
    public double Tolerance { get; set; }
}
