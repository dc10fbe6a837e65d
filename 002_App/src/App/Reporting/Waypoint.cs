namespace App.Reporting
{
    /// <summary>
    /// One of the two waypoints a GeoRecord creates; no member reads or sets its content yet.
    /// </summary>
    public sealed class Waypoint
    {
    }
}
