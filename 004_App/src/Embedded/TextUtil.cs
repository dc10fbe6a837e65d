namespace Embedded;

/// <summary>Text helpers of the link dialog.</summary>
internal static class TextUtil
{
    public static bool IsBlank(string text) => string.IsNullOrWhiteSpace(text);

    public static string NormalizePath(string path) => Reporting2.PathUtil.NormalizePath(path);
}
