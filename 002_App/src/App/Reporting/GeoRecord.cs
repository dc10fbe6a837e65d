/*
 * Describes a named geographic record whose constructor gives every property except Size a
 * starting value and creates two private waypoints.
 */
namespace App.Reporting
{
    using Resources;

    public sealed class GeoRecord
    {
        public string Name { get; set; }

        public string Location { get; set; }

        public string Owner { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public string Category { get; set; }

        public string Reference { get; set; }

        public long Size { get; set; }

        public string Signature { get; set; }

        public string Hash { get; set; }

        public GeoRecord()
        {
            this.Name = StringDecoder.GetDefaultName();
            this.Location = StringDecoder.GetDefaultLocation();
            this.Owner = StringDecoder.GetString18();
            // Each record gets its own new Waypoint objects, held only in private fields.
            this.firstWaypoint = new Waypoint();
            this.secondWaypoint = new Waypoint();
            // NaN marks coordinates not yet set; tests must use double.IsNaN, since NaN never
            // equals itself.
            this.Latitude = double.NaN;
            this.Longitude = double.NaN;
            this.Altitude = double.NaN;
            // Owner, Category, Reference, Signature and Hash all start from the same
            // StringDecoder.GetString18 value, while Size stays 0.
            this.Category = StringDecoder.GetString18();
            this.Reference = StringDecoder.GetString18();
            this.Signature = StringDecoder.GetString18();
            this.Hash = StringDecoder.GetString18();
        }

        private Waypoint firstWaypoint;
        private Waypoint secondWaypoint;
    }
}
