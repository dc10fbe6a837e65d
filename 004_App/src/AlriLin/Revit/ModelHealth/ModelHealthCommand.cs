using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.ModelHealth;

[Transaction(TransactionMode.Manual)]
public partial class ModelHealthCommand : IExternalCommand
{
    public const string ToolId = "model-health";

    /// <summary>
    /// Returns the embedded logo as Base64, or an empty string when the resource is absent or
    /// reading it throws, so callers never receive null.
    /// </summary>
    private static string LogoBase64()
    {
        try
        {
            using var stream = typeof(ModelHealthCommand).Assembly.GetManifestResourceStream("AlriLin.Revit.Resources.logo.png");
            // GetManifestResourceStream yields null when no resource matches this exact name.
            if (stream == null) return "";
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch
        {
            return "";
        }
    }
}
