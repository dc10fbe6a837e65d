namespace Embedded;

/// <summary>What happens to an element's height when its level changes.</summary>
internal enum ElevationRuleKind
{
    Keep,
    Match,
    Offset
}
