// Example of the licence dialogs: "signin" opens the sign-in dialog, "signout EMAIL" the account
// dialog whose sign-out clears the saved session. Point the client at the stand-in first (README).
using AlriLin.Licensing;

if (args.Length > 0 && args[0] == "signout")
{
    var email = args.Length > 1 ? args[1] : "";
    DialogHandlers.Show(new LicenseStatus { Email = email }, new SavedLogin { Email = email });
}
else
{
    InputDialog.Show();
}
