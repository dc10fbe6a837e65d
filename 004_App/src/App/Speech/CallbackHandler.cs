namespace App.Speech;

/// <summary>
/// The type of CallbackHost's Handler; nothing reads a member of it.
/// </summary>
internal sealed class CallbackHandler
{
}
