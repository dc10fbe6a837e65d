/*
 * Decides once, from the project and survey base points, whether a document's total location
 * transform or its inverse maps internal positions onto shared ones. The answer is cached in
 * static state. GetTransform and InverseElevation then use that cached direction when converting a
 * shared elevation back to internal.
 */
using Autodesk.Revit.DB;

namespace App.Speech;

/// <summary>
/// Shared-coordinate utilities: works out which direction of the project
/// location transform matches the base points, and converts elevations with it.
/// </summary>
internal static class SharedCoordinateHelper
{
    private const double MmPerFoot = 304.8;

    private static bool? _forwardFits;

    public static void DetectDominant(IEnumerable<Document> docs)
    {
        // Once a direction is found, later calls return at once. If no document separated the two
        // errors, the field stays null and the next call tries again.
        if (_forwardFits is not null) return;
        foreach (Document doc in docs)
        {
            try
            {
                Transform xform = doc.ActiveProjectLocation!.GetTotalTransform();
                double forwardError = 0, inverseError = 0;
                foreach (BasePoint bp in new[]
                {
                    BasePoint.GetProjectBasePoint(doc),
                    BasePoint.GetSurveyPoint(doc),
                })
                {
                    // A missing base point adds nothing to either error sum.
                    if (bp is null) continue;
                    XYZ shared = bp.SharedPosition, internalV = bp.Position;
                    forwardError += xform.OfPoint(internalV).DistanceTo(shared);
                    inverseError += xform.Inverse.OfPoint(internalV).DistanceTo(shared);
                }
                // The first document whose errors differ by more than 1e-6 decides. For example,
                // forward 0.0 and inverse 12.5 store true. Equal errors move on to the next
                // document, and a document that throws is skipped.
                if (Math.Abs(forwardError - inverseError) > 1e-6) { _forwardFits = forwardError < inverseError; return; }
            }
            catch { }
        }
    }

    private static Transform GetTransform(ProjectLocation loc)
    {
        Transform xform = loc.GetTotalTransform();
        // Both null (undetermined) and true yield the forward transform.
        return _forwardFits is false ? xform.Inverse : xform;
    }

    public static double InverseElevation(Document doc, double zFeetShared)
    {
        try
        {
            ProjectLocation loc = doc.ActiveProjectLocation!;
            Transform xform = GetTransform(loc).Inverse;
            var p = new XYZ(0, 0, zFeetShared);
            // X and Y start at 0 and only Z is returned. If any step throws, the input elevation
            // comes back unchanged.
            return xform.OfPoint(p).Z;
        }
        catch { return zFeetShared; }
    }

    private static readonly XYZ[] ProbeCorners =
    {
        XYZ.Zero,                                   // (0,0,0)
        new XYZ(100.0 / 0.3048, 0, 0),              // (+100m, 0, 0)
        new XYZ(0, 100.0 / 0.3048, 0),              // (0, +100m, 0)
        new XYZ(0, 0, 30.0 / 0.3048),               // (0, 0, +30m)
    };
}
