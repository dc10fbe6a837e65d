/*
 * Wraps the licensing server's JSON HTTP API for synchronous callers. Each public call builds a
 * named request body and hands it to Send with an endpoint path and an optional token (null for
 * calls like requesting a login code). It then reads the field it needs off the raw ApiResponse.
 * LicenseApiException pairs an HTTP status with an error code string.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using App.Text;

namespace AlriLin.Licensing;

/// <summary>Exceção com código HTTP e erro do Worker.</summary>
public sealed class LicenseApiException : Exception
{
    private readonly int _httpStatus;
    private readonly string _errorCode;

    public LicenseApiException(int httpStatus, string errorCode, string message) : base(message)
    {
        _httpStatus = httpStatus;
        _errorCode = errorCode;
    }

    public int GetStatusCode() => _httpStatus;
    /// <summary>
    /// Returns the error code string, not the readable text; that is in the base Message.
    /// </summary>
    public string GetDetail() => _errorCode;
}

public static partial class LicenseApiClient
{
    /// <summary>
    /// One HttpClient is shared by every request, and a call still running after 20 seconds is
    /// cancelled by HttpClient.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>
    /// Starting SendAsync through Task.Run keeps its continuations off the caller's synchronization
    /// context, such as a WinForms UI thread, so blocking here cannot wait on itself.
    /// GetAwaiter().GetResult() rethrows the original exception instead of an AggregateException.
    /// </summary>
    private static ApiResponse Send(HttpMethod method, string path, object body, string token)
        => Task.Run(() => SendAsync(method, path, body, token)).GetAwaiter().GetResult();

    /// <summary>Register/resend code. Returns devCode.</summary>
    public static string RequestLoginCode(string email) => Send(HttpMethod.Post, StringTable.GetString43(), new EmailRequest { Email = email }, null).DevCode;

    /// <summary>Revoke the current session on the Worker.</summary>
    public static void Logout(string token) => Send(HttpMethod.Post, StringTable.GetString48(), new LogoutRequest(), token);

    /// <summary>Resposta crua do Worker.</summary>
    private sealed class ApiResponse
    {
        /// <summary>
        /// Holds the union of fields any endpoint may return; fields a response does not carry are
        /// left null.
        /// </summary>
        [JsonPropertyName("error")]   public string Error { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
        [JsonPropertyName("token")]   public string Token { get; set; }
        [JsonPropertyName("ticket")]  public string Ticket { get; set; }
        [JsonPropertyName("sig")]     public string Signature { get; set; }
        [JsonPropertyName("devCode")] public string DevCode { get; set; }
    }

    // Body objects — tipos nomeados para evitar tipos anônimos serializados.
    private sealed class LogoutRequest
    {
    }

    private sealed class EmailRequest
    {
        /// <summary>
        /// Defaults come from a shared StringTable entry rather than null, like the other request
        /// DTOs.
        /// </summary>
        [JsonPropertyName("email")] public string Email { get; set; } = StringTable.GetString35();
    }

    private sealed class ActivationRequest
    {
        [JsonPropertyName("email")]      public string Email { get; set; } = StringTable.GetString35();
        [JsonPropertyName("code")]       public string Code { get; set; } = StringTable.GetString35();
        [JsonPropertyName("machineId")]  public string MachineId { get; set; } = StringTable.GetString35();
        /// <summary>
        /// Defaults to an empty array, so "hw" is sent as [] when no identifiers are set.
        /// </summary>
        [JsonPropertyName("hw")]         public string[] Hardware { get; set; } = Array.Empty<string>();
        [JsonPropertyName("deviceName")] public string DeviceName { get; set; } = StringTable.GetString35();
    }

    private sealed class ValidationRequest
    {
        [JsonPropertyName("tool")]       public string Tool { get; set; } = StringTable.GetString35();
        [JsonPropertyName("machineId")]  public string MachineId { get; set; } = StringTable.GetString35();
        [JsonPropertyName("nonce")]      public string Nonce { get; set; } = StringTable.GetString35();
        [JsonPropertyName("appVersion")] public string AppVersion { get; set; } = StringTable.GetString35();
        [JsonPropertyName("revit")]      public string RevitVersion { get; set; } = StringTable.GetString35();
    }
}
