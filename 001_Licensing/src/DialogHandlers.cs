/*
 * Event handlers for a license dialog that share one form, license status and saved login. They
 * close the dialog, open the status's buy link, or log out and close.
 */
using System;
using System.Windows.Forms;

namespace AlriLin.Licensing;

public static partial class DialogHandlers
{
    private sealed partial class DialogEvents
    {
        public Form dialog = null!;

        public LicenseStatus status = null!;

        public SavedLogin savedLogin = null!;

        internal void OnCloseClick(object sender, EventArgs e)
        {
            dialog.Close();
        }

        internal void OnOpenClick(object sender, EventArgs e)
        {
            FormTheme.OpenUrl(status.BuyUrl);
        }

        internal void OnSaveClick(object sender, EventArgs e)
        {
            // A failed logout call is ignored, so the local session is still cleared and the
            // dialog still closes.
            try { LicenseApiClient.Logout(savedLogin.Token); } catch (Exception) { }
            SessionStore.ClearSession();
            dialog.Close();
        }
    }
}
