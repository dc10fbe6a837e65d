/*
 * Holds the licensing service constants. GetApiBaseUrl prefers a non-empty environment variable
 * over a StringTable default and strips trailing slashes, so endpoint paths can be appended
 * directly.
 */
using App.Text;

namespace AlriLin.Licensing;

public static class ApiConfig
{
    private const string DefaultApiBase = "https://api.licensing.example";
    public const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEddt6VypnNNleTb6q6s1TnY8Kaboi0vI4D5pydJb0zIkJPMAvKdPYSfu7GcU65893w1SdQhXKYhbI002Z+mX4lw==";
    public const string SupportEmail = "contact@support.example";
    public const bool IsDevelopmentBuild = false;

    public static string GetApiBaseUrl()
    {
        var env = Environment.GetEnvironmentVariable(StringTable.GetString50());
        return (env is { Length: > 0 } ? env : StringTable.GetString51()).TrimEnd('/');
    }
}
