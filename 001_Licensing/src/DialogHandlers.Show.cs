using System.Windows.Forms;
using App.Text;

namespace AlriLin.Licensing;

public static partial class DialogHandlers
{
    /// <summary>
    /// Opens the account dialog of a signed-in user: the e-mail and plan, with buttons to sign out
    /// (the session is cleared even when the service refuses), open the buy page, and close.
    /// </summary>
    public static void Show(LicenseStatus status, SavedLogin savedLogin, IWin32Window owner = null)
    {
        using var form = new Form { Text = StringTable.GetString0(), StartPosition = FormStartPosition.CenterScreen };
        var theme = new FormTheme(form);
        form.ClientSize = new System.Drawing.Size(theme.Scale(380), theme.Scale(190));
        WindowStyler.ApplyDarkTitleBar(form);

        var events = new DialogEvents { dialog = form, status = status, savedLogin = savedLogin };
        var signOut = theme.CreateButton("Sign out", true);
        var buy = theme.CreateButton("Buy");
        var close = theme.CreateButton("Close");
        signOut.Click += events.OnSaveClick;
        buy.Click += events.OnOpenClick;
        close.Click += events.OnCloseClick;
        form.AcceptButton = signOut;
        form.CancelButton = close;

        var email = new Label { Text = status.Email, AutoSize = true, Font = FormTheme.CreateFont(11, true) };
        var plan = new Label { Text = status.Plan, AutoSize = true, ForeColor = FormTheme.MutedColor };
        form.Controls.Add(theme.CreateFlowPanel(WindowStyler.CreateLogoBox(theme.Scale(32)), email, plan));
        form.Controls.Add(theme.CreateButtonRow(signOut, buy, close));
        form.ShowDialog(owner);
    }
}
