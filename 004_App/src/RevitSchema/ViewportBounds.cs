/*
 * Holds a viewport box as four plain values set and read through paired accessors; no setter
 * checks them, so zero or negative sizes pass through unchanged.
 */
namespace RevitSchema;

/// <summary>A viewport's box on its sheet, in millimetres.</summary>
internal sealed class ViewportBounds
{
    private double _left, _bottom, _width, _height;

    public void SetLeft(double value) => _left = value;

    public void SetBottom(double value) => _bottom = value;

    public void SetWidth(double value) => _width = value;

    public void SetHeight(double value) => _height = value;

    public double GetLeft() => _left;

    public double GetBottom() => _bottom;

    public double GetWidth() => _width;

    public double GetHeight() => _height;
}
