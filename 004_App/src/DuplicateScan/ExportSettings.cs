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
	/// Plain export settings. The nested tally and its host families are on by default and the other flags off.
	/// GetCategoryNames returns the live list of ticked categories (empty stands for all).
	/// </summary>
	internal sealed class ExportSettings
	{
		private bool
		includeLinks;
		private bool
		includeAnnotationFamilies;
		private bool
		includeNestedTally = true;
		private bool
		includeFamiliesInUse;
		private bool
		includeHostFamilies = true;
		public List<string> GetCategoryNames()
		{
			return categoryNames;
		}

		public void SetCategoryNames(List<string> value)
		{
			categoryNames = value;
		}
		public bool GetIncludeLinks()
		{
			return includeLinks;
		}

		public void SetIncludeLinks(bool value)
		{
			includeLinks = value;
		}
		public bool GetIncludeAnnotationFamilies()
		{
			return includeAnnotationFamilies;
		}

		public void SetIncludeAnnotationFamilies(bool value)
		{
			includeAnnotationFamilies = value;
		}
		public bool GetIncludeNestedTally()
		{
			return includeNestedTally;
		}

		public void SetIncludeNestedTally(bool value)
		{
			includeNestedTally = value;
		}
		public bool GetIncludeFamiliesInUse()
		{
			return includeFamiliesInUse;
		}

		public void SetIncludeFamiliesInUse(bool value)
		{
			includeFamiliesInUse = value;
		}
		public bool GetIncludeHostFamilies()
		{
			return includeHostFamilies;
		}

		public void SetIncludeHostFamilies(bool value)
		{
			includeHostFamilies = value;
		}

		private List<string> categoryNames = new List<string>();
	}
}
