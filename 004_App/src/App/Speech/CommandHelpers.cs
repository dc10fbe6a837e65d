/*
 * Shared helpers for the speech commands. They return the active Revit document or throw, create
 * and return an output folder under My Documents, apply a regex replacement to names, read an
 * embedded logo as base64, list pickable categories through RoomElementsCommand, and read the
 * Revit build string. Helpers that read optional data fall back to StringTable.GetString113()
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using AlriLin.Core;

namespace App.Speech;

internal static class CommandHelpers
{
    private const int TimeoutSeconds = 60;

    private const bool Verbose = false;

    private static readonly string[] KnownCommands = new string[7]
    {
        StringTable.fwg(),
        StringTable.fwh(),
        StringTable.fwi(),
        StringTable.fwj(),
        StringTable.fwk(),
        StringTable.fwl(),
        StringTable.fwm()
    };

    private const int SampleLimit = 12;

    private static Document GetDocument(UIApplication uiApp)
    {
        // ActiveUIDocument is null when no document is open. The null-conditional turns that case
        // into an InvalidOperationException with a readable message.
        Document document = uiApp.ActiveUIDocument?.Document;
        if (document == null)
        {
            throw new InvalidOperationException(StringTable.frt());
        }

        return document;
    }

    private static string OutputFolder()
    {
        string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringTable.GetString0(), StringTable.fru());
        // CreateDirectory does nothing when the folder exists, so every call safely returns the
        // same path.
        Directory.CreateDirectory(text);
        return text;
    }

    private static string CleanName(string text)
    {
        // Every match of the StringTable.GetString203() pattern is replaced by
        // StringTable.GetString204().
        return System.Text.RegularExpressions.Regex.Replace(text, StringTable.GetString203(), StringTable.GetString204());
    }

    private static string LoadLogoBase64()
    {
        try
        {
            using Stream stream = typeof(CommandHelpers).Assembly.GetManifestResourceStream(StringTable.GetString202());
            // A missing resource gives a null stream; it returns the fallback string, just as a
            // read failure does.
            if (stream == null)
            {
                return StringTable.GetString113();
            }

            using MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return Convert.ToBase64String(memoryStream.ToArray());
        }
        catch
        {
            return StringTable.GetString113();
        }
    }

    private static List<Category> PickableCategories(Document document)
    {
        return AlriLin.Revit.RoomElements.RoomElementsCommand.PickableCategories(document);
    }

    private static string RevitBuild(UIApplication uiApp)
    {
        try
        {
            // A null VersionBuild and any exception both yield the fallback string.
            return uiApp.Application.VersionBuild ?? StringTable.GetString113();
        }
        catch
        {
            return StringTable.GetString113();
        }
    }
}
