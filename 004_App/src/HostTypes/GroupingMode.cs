namespace HostTypes;

/// <summary>How found elements are grouped: by category only, or by category, family and type.</summary>
internal enum GroupingMode
{
    ByCategory,
    ByType
}
