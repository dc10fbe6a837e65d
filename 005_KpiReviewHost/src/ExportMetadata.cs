namespace SpreadsheetModel
{
    /// <summary>Export options and metadata kept beside the settings and export results; nothing sets any yet.</summary>
    public sealed class ExportMetadata
    {
    }
}
