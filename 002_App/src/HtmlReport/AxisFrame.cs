/*
 * Holds a 3D origin, an offset and three axis rows, which default to the identity axes.
 */
namespace HtmlReport;

public sealed class AxisFrame
{
    public double[] Origin { get; init; } = new double[3];
    public double[] Offset { get; init; } = new double[3];
    public double[][] Axes { get; init; } = [[1, 0, 0], [0, 1, 0], [0, 0, 1]];
}
