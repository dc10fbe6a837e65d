namespace HtmlReport;

public static partial class GridHelpers
{
    /// <summary>
    /// Nearest first: the home cell, then the 6 face, 12 edge and 8 corner neighbours, each group
    /// in x, y, z order.
    /// </summary>
    private static int CompareOffsets((int x, int y, int z) a, (int x, int y, int z) b)
    {
        int byDistance = (a.x * a.x + a.y * a.y + a.z * a.z).CompareTo(b.x * b.x + b.y * b.y + b.z * b.z);
        return byDistance != 0 ? byDistance : a.CompareTo(b);
    }
}
