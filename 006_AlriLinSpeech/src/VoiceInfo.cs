namespace AlriLin.Speech;

/// <summary>
/// One voice of the speech engine: its identifier, the name shown for it and its accent.
/// </summary>
internal sealed record VoiceInfo(string Id, string Name, string Accent);
