/*
 * Holds a view state and a dirty flag behind get/set pairs; the flag changes only when SetIsDirty
 * is called.
 */
namespace App.Speech;

internal sealed partial class StateHolder
{
    private bool _isDirty;

    private ViewProxies.ViewState _state;

    public ViewProxies.ViewState GetState() => _state;
    public void SetState(ViewProxies.ViewState value) => _state = value;

    public bool GetIsDirty() => _isDirty;
    public void SetIsDirty(bool value) => _isDirty = value;
}
