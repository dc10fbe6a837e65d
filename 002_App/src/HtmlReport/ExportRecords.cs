/*
 * Two plain mutable records live here: one holds report header values and one describes a column.
 * Each exposes its fields only through Get/Set method pairs with no checks, so every value is
 * stored exactly as passed. Both classes start their string fields from the same
 * Resources.StringDecoder.GetString18 call and leave their numeric fields at zero, except the
 * column weight.
 */
namespace HtmlReport {
public sealed class ReportHeader
{
    /// <summary>
    /// These Get/Set pairs take the place of properties, and each setter copies its argument
    /// straight into the field with no range or null check.
    /// </summary>
    public long GetTimestamp() => timestamp; public void SetTimestamp(long value) => timestamp = value;
    public string GetTitle() => title; public void SetTitle(string value) => title = value;
    public string GetSubtitle() => subtitle; public void SetSubtitle(string value) => subtitle = value;
    public int GetPageCount() => pageCount; public void SetPageCount(int value) => pageCount = value;
    public long GetByteCount() => byteCount; public void SetByteCount(long value) => byteCount = value;
    public string GetAuthor() => author; public void SetAuthor(string value) => author = value;
    public string GetFooter() => footer; public void SetFooter(string value) => footer = value;
    public int GetLevel() => level; public void SetLevel(int value) => level = value;
    public double GetWidth() => width; public void SetWidth(double value) => width = value;
    public double GetHeight() => height; public void SetHeight(double value) => height = value;
    public double GetTop() => top; public void SetTop(double value) => top = value;
    public double GetLeft() => left; public void SetLeft(double value) => left = value;
    public double GetOpacity() => opacity; public void SetOpacity(double value) => opacity = value;
    public long GetRevision() => revision; public void SetRevision(long value) => revision = value;
    public string GetNotes() => notes; public void SetNotes(string value) => notes = value;

    /// <summary>
    /// Each of these five initializers runs its own decoder call, so every new header makes five
    /// calls. A setter can later replace any of these strings with another value, including null.
    /// </summary>
    string title = Resources.StringDecoder.GetString18(); string subtitle = Resources.StringDecoder.GetString18(); string author = Resources.StringDecoder.GetString18(); string footer = Resources.StringDecoder.GetString18(); string notes = Resources.StringDecoder.GetString18();
    /// <summary>
    /// These numeric fields keep the C# default of zero until they are set. Nothing here ties
    /// width, height, top, left or opacity to one another or to a range.
    /// </summary>
    long timestamp; int pageCount; long byteCount; int level; double width, height, top, left, opacity; long revision;
}

public sealed class ColumnSpec
{
    public long GetKey() => key; public void SetKey(long value) => key = value;
    public string GetLabel() => label; public void SetLabel(string value) => label = value;
    public string GetDescription() => description; public void SetDescription(string value) => description = value;
    public int GetCount() => count; public void SetCount(int value) => count = value;
    public double GetWeight() => weight; public void SetWeight(double value) => weight = value;

    /// <summary>
    /// The weight starts at -1 instead of 0, so a spec that was never given a weight reads back -1
    /// and not zero.
    /// </summary>
    string label = Resources.StringDecoder.GetString18(); string description = Resources.StringDecoder.GetString18(); double weight = -1;
    /// <summary>
    /// The key and count have no initializers, so both read 0 until SetKey or SetCount is called.
    /// </summary>
    long key; int count;
}
}
