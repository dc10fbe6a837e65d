/*
 * Identifies the cable-length tool and supplies a shared helper that finds the cable parameter by
 * name and builds its display text as group name, then a separator, then label.
 */
using System;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.Cables;

[Transaction(TransactionMode.ReadOnly)]
public partial class CableLengthCommand : IExternalCommand
{
    public const string ToolId = "cable-length";

    [Serializable]
    private sealed class ParameterLookup
    {
        public static readonly ParameterLookup Instance = new();

        /// <summary>
        /// Uses an exact, case-sensitive string comparison.
        /// </summary>
        internal bool IsMatchingParameter(RevitSchema.SchemaParameter parameter) =>
            parameter.GetName() == StringTable.CableParameterName();

        internal string FormatParameterName(RevitSchema.SchemaParameter parameter) =>
            string.Concat(parameter.GetGroupName(), StringTable.GetString254(), parameter.GetLabel());
    }
}
