/*
 * Holds the choices returned from the links dialog: scope, positioning, filter, the file names to
 * link and the long ids of links to unload. LinksCommand copies these into
 * LinkScanner.LinkOptions, turning each id into an ElementId and passing Names to Apply as the
 * file list.
 */
using System.Collections.Generic;
using App.Strings;
using Embedded;

namespace App.Speech
{
	internal sealed class LinkSettings
	{
		private bool isEnabled;

		private string filter;

		private List<string> names;

		private List<long> ids;

		private bool autoOpen;

		private bool showDialog;

		public StreamVerb Scope
		{
			get;
			set;
		}

		public LinkPositioning Positioning
		{
			get;
			set;
		}

		public SiteMatchMode Placement
		{
			get;
			set;
		}

		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				this.isEnabled = value;
			}
		}

		public bool IsAvailable
		{
			get
			{
				return true;
			}
		}

		public string Filter
		{
			get
			{
				return this.filter;
			}
			set
			{
				this.filter = value;
			}
		}

		public List<string> Names
		{
			get
			{
				return this.names;
			}
			set
			{
				this.names = value;
			}
		}

		public List<long> Ids
		{
			get
			{
				return this.ids;
			}
			set
			{
				this.ids = value;
			}
		}

		public bool AutoOpen
		{
			get
			{
				return this.autoOpen;
			}
			set
			{
				this.autoOpen = value;
			}
		}

		public bool ShowDialog
		{
			get
			{
				return this.showDialog;
			}
			set
			{
				this.showDialog = value;
			}
		}

		/// <summary>
		/// Starts at ProjectBasePoint with empty lists, so Names and Ids can be iterated without
		/// null checks; AutoOpen and ShowDialog start true.
		/// </summary>
		public LinkSettings()
		{
			this.Positioning = LinkPositioning.ProjectBasePoint;
			this.filter = StringTable.GetString113();
			this.names = new List<string>();
			this.ids = new List<long>();
			this.autoOpen = true;
			this.showDialog = true;
		}
	}
}
