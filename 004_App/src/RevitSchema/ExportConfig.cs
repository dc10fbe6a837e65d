namespace RevitSchema;

/// <summary>The export configuration an MEP export carries; nothing reads a member of it yet.</summary>
internal sealed class ExportConfig
{
}
