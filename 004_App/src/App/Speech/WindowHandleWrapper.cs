/*
 * Wraps a raw window handle as an IWin32Window, the owner type Windows Forms dialogs accept.
 */
namespace App.Speech;

internal sealed class WindowHandleWrapper : System.Windows.Forms.IWin32Window
{
    private readonly nint _handle;

    public WindowHandleWrapper(nint handle)
    {
        _handle = handle;
    }

    public nint Handle => _handle;
}
