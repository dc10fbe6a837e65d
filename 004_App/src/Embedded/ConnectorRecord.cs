/*
 * Stores one connector's fields in private fields behind paired get and set methods that simply
 * assign and return.
 */
namespace Embedded;

/// <summary>An open connector: category, owning element, level and position in millimetres.</summary>
internal sealed class ConnectorRecord
{
    private string _categoryName;
    /// <summary>
    /// Zero, and the two strings null, until the matching setter runs.
    /// </summary>
    private long _elementId;
    private string _levelName;
    private double _x;
    private double _y;
    private double _z;

    public void SetCategoryName(string value) => _categoryName = value;

    public string GetCategoryName() => _categoryName;

    public void SetElementId(long value) => _elementId = value;

    public long GetElementId() => _elementId;

    public void SetLevelName(string value) => _levelName = value;

    public string GetLevelName() => _levelName;

    public void SetX(double value) => _x = value;

    public double GetX() => _x;

    public void SetY(double value) => _y = value;

    public double GetY() => _y;

    public void SetZ(double value) => _z = value;

    public double GetZ() => _z;
}
