/*
 * Describes a license state as JSON: email, plan, active flag, reason and purchase link. Plan
 * defaults to its own StringTable entry, and grace-until sits in a private nullable field behind
 * accessor methods.
 */
using App.Text;

namespace AlriLin.Licensing;

public sealed class LicenseStatus
{
    private long? _graceUntil;

    [System.Text.Json.Serialization.JsonPropertyName("email")] public string Email { get; set; } = StringTable.GetString35();
    [System.Text.Json.Serialization.JsonPropertyName("plan")]  public string Plan { get; set; } = StringTable.GetString42();
    [System.Text.Json.Serialization.JsonPropertyName("active")] public bool IsActive { get; set; }
    /// <summary>
    /// Has no default, so it stays null when unset, unlike the other strings.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("reason")] public string Reason { get; set; }
    public long? GetGraceUntil() => _graceUntil;
    public void SetGraceUntil(long? value) => _graceUntil = value;
    [System.Text.Json.Serialization.JsonPropertyName("buyUrl")]  public string BuyUrl { get; set; } = StringTable.GetString35();
}
