namespace HostTypes;

/// <summary>A report's element filter and layout settings; nothing reads a member of it yet.</summary>
internal sealed class ElementFilter2
{
}
