namespace App.Speech;

/// <summary>
/// The type of CallbackHost's Handler, named as Ooa.auo.awf.cs names it; nothing reads a member of it.
/// </summary>
internal sealed class __nfee3752ce848d561fd572a45
{
}
