/*
 * Holds export settings as get/set pairs over private fields. Titles, revisions and the legend are
 * on by default; hidden items, links and sorting by name are off. The selected names start as an
 * empty list.
 */
namespace App.Speech;

internal sealed class ExportOptions2
{
    private bool _includeHidden;
    private bool _includeLinks;
    private List<string> _selectedNames = new List<string>();
    private bool _includeTitles = true;
    private bool _includeRevisions = true;
    private bool _sortByName;
    private bool _showLegend = true;

    public bool GetIncludeHidden() => _includeHidden;
    public void SetIncludeHidden(bool value) => _includeHidden = value;

    public bool GetIncludeLinks() => _includeLinks;
    public void SetIncludeLinks(bool value) => _includeLinks = value;

    /// <summary>
    /// Returns the stored list itself, so the caller's changes to it change these options.
    /// </summary>
    public List<string> GetSelectedNames() => _selectedNames;
    /// <summary>
    /// Stores the given reference as it is, without copying it.
    /// </summary>
    public void SetSelectedNames(List<string> value) => _selectedNames = value;

    public bool GetIncludeTitles() => _includeTitles;
    public void SetIncludeTitles(bool value) => _includeTitles = value;

    public bool GetIncludeRevisions() => _includeRevisions;
    public void SetIncludeRevisions(bool value) => _includeRevisions = value;

    public bool GetSortByName() => _sortByName;
    public void SetSortByName(bool value) => _sortByName = value;

    public bool GetShowLegend() => _showLegend;
    public void SetShowLegend(bool value) => _showLegend = value;
}
