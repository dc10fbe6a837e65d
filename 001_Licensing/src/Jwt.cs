/*
 * Types around the server's session token: SessionClaims maps short JSON claim keys to properties,
 * LicenseException prefixes every message with a fixed StringTable string, and NonceGenerator
 * produces random request nonces.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.Text;

namespace AlriLin.Licensing;

/// <summary>Claims decodificadas de um token do worker (campos curtos).</summary>
public sealed class SessionClaims
{
    /// <summary>
    /// The grace-until value sits in a private nullable field reached through GetGraceUntil and
    /// SetGraceUntil, not through a JSON-mapped property.
    /// </summary>
    private long? _graceUntil;

    [System.Text.Json.Serialization.JsonPropertyName("v")]     public int Version { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("uid")]   public string UserId { get; set; } = StringTable.GetString35();
    [System.Text.Json.Serialization.JsonPropertyName("email")] public string Email { get; set; } = StringTable.GetString35();
    [System.Text.Json.Serialization.JsonPropertyName("plan")]  public string Plan { get; set; } = StringTable.GetString35();
    public long? GetGraceUntil() => _graceUntil;
    public void SetGraceUntil(long? value) => _graceUntil = value;
    [System.Text.Json.Serialization.JsonPropertyName("tool")]  public string Tool { get; set; } = StringTable.GetString35();
    [System.Text.Json.Serialization.JsonPropertyName("mid")]   public string MachineId { get; set; } = StringTable.GetString35();
    [System.Text.Json.Serialization.JsonPropertyName("nonce")] public string Nonce { get; set; } = StringTable.GetString35();
    /// <summary>
    /// "iat" and "exp" are the standard JWT issued-at and expiry claim names, held as 64-bit
    /// integers.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("iat")]   public long IssuedAt { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("exp")]   public long ExpiresAt { get; set; }
}

public sealed class LicenseException : Exception
{
    public LicenseException(string message) : base(StringTable.GetString87() + message) { }
}

public static class NonceGenerator
{
    private const long ClockSkewSeconds = 300;

    /// <summary>
    /// 24 bytes from a cryptographic RNG encode to exactly 32 base64 characters with no padding.
    /// Swapping '+' and '/' makes the nonce safe in URLs.
    /// </summary>
    public static string NewNonce()
        => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
