namespace Embedded;

/// <summary>What is done to a linked model: load it or unload it.</summary>
internal enum StreamVerb
{
    Load,
    Unload
}
