/*
 * Carries the worksets dialog's choices; Execute copies the filter fields into FilterOptions and
 * applies IsLocked and IsVisible itself.
 */
namespace App.Speech;

internal sealed class ExportSettings
{
    public ViewProxies.FilterMode Mode { get; set; }

    public string Title { get; set; }

    public System.Collections.Generic.List<string> Names { get; set; }

    public string Category { get; set; }

    public string Path { get; set; }

    public bool IsEnabled { get; set; }

    public ViewProxies.LayerMode Layer { get; set; }

    /// <summary>
    /// Id of the target workset, looked up among GetWorksetPairs ids.
    /// </summary>
    public int? Index { get; set; }

    public bool IsHidden { get; set; }

    public bool IsLocked { get; set; }

    public bool IsVisible { get; set; }
}
