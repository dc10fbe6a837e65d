namespace Embedded;

internal static class Validator
{
    /// <summary>A value counts when it holds more than white space.</summary>
    public static bool IsValid(string value) => !string.IsNullOrWhiteSpace(value);
}
