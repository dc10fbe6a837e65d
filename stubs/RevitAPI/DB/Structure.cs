// Stand-in for the host API (Autodesk.Revit.DB.Structure): the add-in imports this namespace but
// uses none of it, so it holds one enumeration.
namespace Autodesk.Revit.DB.Structure;

public enum StructuralType { NonStructural }
