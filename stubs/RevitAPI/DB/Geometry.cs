// Stand-in for the host API (Autodesk.Revit.DB): points, transforms, boxes, curves and simple
// solids (axis-aligned boxes), computed in memory. Lengths are in feet, as in the host.
namespace Autodesk.Revit.DB;

public class XYZ
{
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static XYZ Zero => new XYZ(0, 0, 0);
    public static XYZ BasisX => new XYZ(1, 0, 0);
    public static XYZ BasisY => new XYZ(0, 1, 0);
    public static XYZ BasisZ => new XYZ(0, 0, 1);
    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double DistanceTo(XYZ p) => (this - p).GetLength();
    public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
    public XYZ CrossProduct(XYZ p) => new XYZ(Y * p.Z - Z * p.Y, Z * p.X - X * p.Z, X * p.Y - Y * p.X);
    public XYZ Normalize() { double l = GetLength(); return l == 0 ? Zero : this / l; }
    public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
    public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
    public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
    public override string ToString() => $"({X}, {Y}, {Z})";
}

/// <summary>An affine transform: origin plus three basis vectors.</summary>
public class Transform
{
    private Transform() { }
    public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };
    public static Transform CreateTranslation(XYZ offset) { var t = Identity; t.Origin = offset; return t; }
    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }
    public bool IsIdentity => Same(Origin, XYZ.Zero) && Same(BasisX, XYZ.BasisX) && Same(BasisY, XYZ.BasisY) && Same(BasisZ, XYZ.BasisZ);
    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

    public Transform Inverse
    {
        get
        {
            // Inverse of the 3x3 basis matrix (columns BasisX, BasisY, BasisZ) by cofactors.
            XYZ a = BasisX, b = BasisY, c = BasisZ;
            XYZ r0 = b.CrossProduct(c), r1 = c.CrossProduct(a), r2 = a.CrossProduct(b);
            double det = a.DotProduct(r0);
            if (Math.Abs(det) < 1e-12) throw new InvalidOperationException("The transform cannot be inverted.");
            r0 /= det; r1 /= det; r2 /= det;
            var inv = new Transform
            {
                BasisX = new XYZ(r0.X, r1.X, r2.X),
                BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                BasisZ = new XYZ(r0.Z, r1.Z, r2.Z),
            };
            inv.Origin = -inv.OfVector(Origin);
            return inv;
        }
    }

    private static bool Same(XYZ a, XYZ b) => a.DistanceTo(b) < 1e-9;
}

public class BoundingBoxXYZ
{
    public XYZ Min { get; set; }
    public XYZ Max { get; set; }
    public Transform Transform { get; set; } = Transform.Identity;
}

public class Outline
{
    public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
    public XYZ MinimumPoint { get; set; }
    public XYZ MaximumPoint { get; set; }

    internal bool Intersects(XYZ min, XYZ max) =>
        min.X <= MaximumPoint.X && max.X >= MinimumPoint.X &&
        min.Y <= MaximumPoint.Y && max.Y >= MinimumPoint.Y &&
        min.Z <= MaximumPoint.Z && max.Z >= MinimumPoint.Z;
}

public abstract class GeometryObject { }

public abstract class Curve : GeometryObject
{
    /// <summary>The curve's parameter range; a bound line runs from 0 to its length.</summary>
    public abstract double GetEndParameter(int index);
    public XYZ GetEndPoint(int index) => Evaluate(GetEndParameter(index), false);
    public double Length => GetEndParameter(1) - GetEndParameter(0);

    /// <summary>The point at a raw parameter, or at a fraction of the curve when normalized.</summary>
    public XYZ Evaluate(double parameter, bool normalized)
    {
        double t = normalized ? GetEndParameter(0) + parameter * (GetEndParameter(1) - GetEndParameter(0)) : parameter;
        return PointAt(t);
    }

    protected abstract XYZ PointAt(double parameter);
}

public class Line : Curve
{
    private XYZ _start, _direction;
    private double _length;
    public static Line CreateBound(XYZ start, XYZ end) =>
        new Line { _start = start, _length = start.DistanceTo(end), _direction = (end - start).Normalize() };
    public override double GetEndParameter(int index) => index == 0 ? 0 : _length;
    protected override XYZ PointAt(double t) => _start + _direction * t;
}

/// <summary>An arc: the add-in only tells it from a line; the stand-in's models hold none.</summary>
public abstract class Arc : Curve { }

/// <summary>Geometry options; the stand-in's geometry does not depend on them.</summary>
public class Options { }

/// <summary>The geometry of an element: the objects the host gave it.</summary>
public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    private readonly List<GeometryObject> _objects;
    public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
    public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A placed copy of symbol geometry: the add-in walks into it; the stand-in's elements hold none.</summary>
public abstract class GeometryInstance : GeometryObject
{
    public abstract GeometryElement GetInstanceGeometry();
}

/// <summary>A solid box between two corners (axis-aligned), with its six faces and twelve edges.</summary>
public class Solid : GeometryObject
{
    public Solid(XYZ min, XYZ max) { Min = min; Max = max; }
    public XYZ Min { get; }
    public XYZ Max { get; }
    private double Dx => Max.X - Min.X;
    private double Dy => Max.Y - Min.Y;
    private double Dz => Max.Z - Min.Z;
    public double Volume => Dx * Dy * Dz;
    public double SurfaceArea => 2 * (Dx * Dy + Dy * Dz + Dx * Dz);
    public FaceArray Faces => new FaceArray(new[] { Dx * Dy, Dx * Dy, Dy * Dz, Dy * Dz, Dx * Dz, Dx * Dz }.Select(a => new Face(a)));
    public EdgeArray Edges => new EdgeArray(12);
    public BoundingBoxXYZ GetBoundingBox() => new BoundingBoxXYZ { Min = Min, Max = Max };
}

public class Face : GeometryObject
{
    internal Face(double area) { Area = area; }
    public double Area { get; }
}

public class FaceArray : IEnumerable<Face>
{
    private readonly List<Face> _faces;
    internal FaceArray(IEnumerable<Face> faces) { _faces = faces.ToList(); }
    public int Size => _faces.Count;
    public IEnumerator<Face> GetEnumerator() => _faces.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class EdgeArray
{
    internal EdgeArray(int size) { Size = size; }
    public int Size { get; }
}

public static class SolidUtils
{
    /// <summary>Moves the box's corners by the transform and returns the box around them.</summary>
    public static Solid CreateTransformed(Solid solid, Transform transform)
    {
        var corners = new[] { solid.Min, solid.Max }.SelectMany(a => new[] { solid.Min, solid.Max }.SelectMany(b => new[] { solid.Min, solid.Max }
            .Select(c => transform.OfPoint(new XYZ(a.X, b.Y, c.Z))))).ToList();
        return new Solid(new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)),
                         new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)));
    }
}
