/*
 * Turns raw export names and email addresses into company display names. StripCompanySuffix trims
 * the text and removes at most one trailing suffix, and NameFromEmail title-cases the first label
 * of the email domain.
 */
namespace App.Reporting;

public static class CompanyNameHelper
{
    /// <summary>
    /// The first matching suffix wins, so order matters: for "Foo_ARQ - Publicado" the "_ARQ -
    /// Publicado" entry gives "Foo", whereas matching " - Publicado" first would leave "Foo_ARQ".
    /// </summary>
    private static readonly string[] ExportSuffixes =
    [
        "_ESTRUCTURA - Publicado",
        "_ARQ - Publicado",
        "_MEPF - Publicado",
        "Estructura_EST - Publicado",
        " - Publicado",
        " Modelo Metrico $visible=true",
        " Modelo Metrico",
        ".rvt",
        " UE",
        " BIM 360 2278332"
    ];

    public static string StripCompanySuffix(string? value)
    {
        var text = (value ?? "Unknown").Trim();
        foreach (var suffix in ExportSuffixes)
        {
            if (text.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return text[..^suffix.Length].Trim();
        }
        return text;
    }

    public static string NameFromEmail(string? email)
    {
        if (string.IsNullOrEmpty(email) || !email.Contains('@'))
            return "Unknown";
        // Takes the text after the first '@' up to its first dot, so "user@acme-build.com" yields
        // "acme build" and then "Acme Build".
        var domain = email.Split('@')[1].Split('.')[0].Replace('-', ' ').Replace('_', ' ');
        return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(domain);
    }
}
