/*
 * Helpers for the nested-families command: they read an embedded resource into Base64 text,
 * rewrite a string through a regex pattern from the string table, and ask the user for a save
 * path. The methods are static and share no state.
 */
#nullable enable

using Application = Autodesk.Revit.ApplicationServices.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Strings;

namespace AlriLin.Revit.Families
{
	[Transaction(TransactionMode.Manual)]
	public partial class NestedFamilyCommand : IExternalCommand
	{
		public const string
		ToolId = "nested-families";
		private static string LogoBase64()
		{
			try
			{
				// A missing resource and a failed read both return the same fallback string.
				using (Stream? stream = typeof(NestedFamilyCommand).Assembly.GetManifestResourceStream(StringTable.GetString202()))
				{
					if (stream == null)
					{
						return StringTable.GetString113();
					}
					using MemoryStream memoryStream = new MemoryStream();
					stream.CopyTo(memoryStream);
					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
			catch
			{
				return StringTable.GetString113();
			}
		}

		private static string Safe(string s)
		{
			return System.Text.RegularExpressions.Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());
		}

		private static string? SavePath(IWin32Window? owner, string name, string filter)
		{
			using SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				FileName = name,
				Filter = filter,
				AddExtension = true
			};
			try
			{
				// If the Documents folder can't be resolved, the dialog keeps its default start
				// folder.
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}
			catch
			{
			}
			// Cancelling gives null, so callers must check before writing.
			return (saveFileDialog.ShowDialog(owner) == DialogResult.OK) ? saveFileDialog.FileName : null;
		}
	}
}
