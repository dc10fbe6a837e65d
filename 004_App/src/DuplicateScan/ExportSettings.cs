#nullable enable

using Application = Autodesk.Revit.ApplicationServices.Application;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DuplicateScan
{
	/// <summary>
	/// Plain export settings. Grids and hosted counts are on by default and the other flags off.
	/// GetExcludedNames returns the live list.
	/// </summary>
	internal sealed class ExportSettings
	{
		private bool
		includeLinks;
		private bool
		includeFamilies;
		private bool
		includeGrids = true;
		private bool
		includeLevels;
		private bool
		includeHosted = true;
		public List<string> GetExcludedNames()
		{
			return excludedNames;
		}

		public void SetExcludedNames(List<string> value)
		{
			excludedNames = value;
		}
		public bool GetIncludeLinks()
		{
			return includeLinks;
		}

		public void SetIncludeLinks(bool value)
		{
			includeLinks = value;
		}
		public bool GetIncludeFamilies()
		{
			return includeFamilies;
		}

		public void SetIncludeFamilies(bool value)
		{
			includeFamilies = value;
		}
		public bool GetIncludeGrids()
		{
			return includeGrids;
		}

		public void SetIncludeGrids(bool value)
		{
			includeGrids = value;
		}
		public bool GetIncludeLevels()
		{
			return includeLevels;
		}

		public void SetIncludeLevels(bool value)
		{
			includeLevels = value;
		}
		public bool GetIncludeHosted()
		{
			return includeHosted;
		}

		public void SetIncludeHosted(bool value)
		{
			includeHosted = value;
		}

		private List<string> excludedNames = new List<string>();
	}
}
