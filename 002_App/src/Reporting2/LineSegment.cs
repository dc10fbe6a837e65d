namespace Reporting2;

/// <summary>
/// A straight segment in plan with its element, width and review state, plus the measures
/// taken off it: midpoint, length, direction and distance to a point.
/// </summary>
public sealed class LineSegment {
	/// <summary>
	/// The default name comes from the shared string table, so a new segment never has a null Name.
	/// </summary>
	public string Name { get; set; } = Resources.StringDecoder.GetString18();
	public long ElementId { get; set; }
	public double Width { get; set; }
	public double StartX { get; set; }
	public double StartY { get; set; }
	public double EndX { get; set; }
	public double EndY { get; set; }
	public bool IsFlagged { get; set; }
	public bool IsVisible { get; set; }
	public int Index { get; set; }

	public double MidX {
		get { return (StartX + EndX) / 2d; }
	}
	public double MidY {
		get { return (StartY + EndY) / 2d; }
	}
	/// <summary>
	/// This is the Euclidean length of the segment. For example, (0,0) to (3,4) gives 5.
	/// </summary>
	public double Length {
		get {
			return System.Math.Sqrt((EndX - StartX) *
			(EndX - StartX) + (EndY - StartY) * (EndY - StartY));
		}
	}
	/// <summary>
	/// Distance from the point to the segment's line; to the start point when the segment is degenerate.
	/// </summary>
	public double DistanceToPoint(double a, double b) {
		double dx = EndX - StartX;
		double dy = EndY - StartY;
		double length = System.Math.Sqrt(dx * dx + dy * dy);
		// Below this length the direction is meaningless, so the straight-line distance to the
		// start point is used instead of dividing by a near-zero length.
		if (length < 1e-09) {
			return System.Math.Sqrt((a - StartX) * (a - StartX) + (b - StartY) * (b - StartY));
		}

		// The cross product divided by the length is the perpendicular distance to the infinite
		// line, not clamped to the segment's ends.
		return System.Math.Abs((a - StartX) * dy - (b - StartY) * dx) / length;
	}
	/// <summary>
	/// Vector from the point to its projection on the segment's line; to the start point when the segment is degenerate.
	/// </summary>
	public System.ValueTuple<double, double> ProjectionOffset(double a, double b) {
		double dx = EndX - StartX;
		double dy = EndY - StartY;
		double lengthSquared = dx * dx + dy * dy;
		// The squared threshold 1e-18 matches the 1e-9 length cutoff used in DistanceToPoint.
		if (lengthSquared < 1e-18) {
			return new System.ValueTuple<double, double>(StartX - a, StartY - b);
		}

		// t is not clamped to [0,1], so the foot of the perpendicular may lie beyond either end.
		// For example, a segment from (0,0) to (2,0) and the point (3,1) give t = 1.5 and an
		// offset of (0,-1).
		double t = ((a - StartX) * dx + (b - StartY) * dy) / lengthSquared;
		return new System.ValueTuple<double, double>(StartX + t * dx - a, StartY + t * dy - b);
	}
	/// <summary>Travel direction folded into [0,180): a wall has no up end, and a wrap bug is a tag that flips 180 degrees.</summary>
	public double Angle {
		get {
			double angle = System.Math.Atan2(EndY - StartY, EndX - StartX) * 180.0 / System.Math.PI;
			// Atan2 returns values in (-180,180], so adding or subtracting 180 folds the direction
			// into [0,180). For example, -90 becomes 90 and 180 becomes 0.
			while (angle < 0.0){
				angle += 180.0;
			}
			while (angle >= 180.0){
				angle -= 180.0;
			}
			return angle;
		}
	}
}
