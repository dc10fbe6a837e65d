/*
 * Describes mail delivery: SmtpSettings holds the SMTP connection and sender fields, and
 * SendResult records one attempt's recipient, coordinator, success flag and error. Both are JSON
 * shapes whose properties map to short keys through JsonPropertyName. Each property is backed by a
 * private field with a default, so a key absent from the JSON keeps that default.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting;

/// <summary>
/// SMTP settings for outgoing mail.
/// </summary>
public sealed class SmtpSettings
{
    [JsonPropertyName("host")] public string Host { get => _host; set => _host = value; }
    [JsonPropertyName("port")] public int Port { get => _port; set => _port = value; }
    [JsonPropertyName("ssl")] public bool UseSsl { get => _useSsl; set => _useSsl = value; }
    [JsonPropertyName("user")] public string User { get => _user; set => _user = value; }

    [JsonPropertyName("from")] public string FromAddress { get => _fromAddress; set => _fromAddress = value; }
    [JsonPropertyName("from_name")] public string FromName { get => _fromName; set => _fromName = value; }
    [JsonPropertyName("cc")] public string CarbonCopy { get => _carbonCopy; set => _carbonCopy = value; }

    /// Address used when no other recipient is known.
    [JsonPropertyName("fallback")] public string FallbackAddress { get => _fallbackAddress; set => _fallbackAddress = value; }

    /// <summary>
    /// JsonIgnore keeps this derived flag out of the JSON. It needs a non-empty Host and at least
    /// one of FromAddress or User, so a Host of "smtp" with FromAddress and User both empty gives
    /// false. A null string that the check reaches makes the Length call throw.
    /// </summary>
    [JsonIgnore] public bool IsConfigured => Host.Length > 0 && (FromAddress.Length > 0 || User.Length > 0);

    private string _host = StringDecoder.GetString18();
    /// <summary>
    /// Defaults to 587, the usual SMTP submission port, with SSL on.
    /// </summary>
    private int _port = 587;
    private bool _useSsl = true;
    private string _user = StringDecoder.GetString18();
    private string _fromAddress = StringDecoder.GetString18();
    private string _fromName = StringDecoder.GetString18();
    private string _carbonCopy = StringDecoder.GetString18();
    private string _fallbackAddress = StringDecoder.GetString18();
}

/// <summary>Outcome of one delivery attempt.</summary>
public sealed class SendResult
{
    [JsonPropertyName("to")] public string Recipient { get => _recipient; set => _recipient = value; }
    [JsonPropertyName("coordinator")] public string Coordinator { get => _coordinator; set => _coordinator = value; }
    [JsonPropertyName("sent")] public bool Sent { get => _sent; set => _sent = value; }
    [JsonPropertyName("error")] public string Error { get => _error; set => _error = value; }

    private bool _sent;
    private string _recipient = StringDecoder.GetString18();
    private string _coordinator = StringDecoder.GetString18();
    private string _error = StringDecoder.GetString18();
}
