/*
 * Builds the sign-in dialog as a modal, self-sizing form whose input, result and status controls
 * live in one InputDialogContext. That context's handlers are wired to the two buttons and to the
 * form's Load event, so its fields must all be set before ShowDialog opens the form.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Text;

namespace AlriLin.Licensing;

public static partial class InputDialog
{
    /// <summary>
    /// Opens the sign-in dialog: the e-mail box and its button ask the service for a sign-in code;
    /// the code, or the service's refusal, is shown below it.
    /// </summary>
    public static void Show(IWin32Window owner = null)
    {
        // AutoSize with GrowAndShrink lets the form fit its flow panel and button row, which is
        // why no ClientSize is set here.
        using var form = new Form { Text = StringTable.GetString0(), StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        var theme = new FormTheme(form);
        WindowStyler.ApplyDarkTitleBar(form);

        // The context keeps the form and every control so that its handlers can reach them after
        // Show has wired them up.
        var ctx = new InputDialogContext { ownerForm = form };
        ctx.inputBox = theme.CreateTextBox(300);
        ctx.inputLabel = new Label { Text = "Code", AutoSize = true, ForeColor = FormTheme.MutedColor };
        ctx.resultBox = theme.CreateTextBox(300);
        ctx.resultBox.ReadOnly = true;
        ctx.statusLabel = new Label { AutoSize = true, MaximumSize = new Size(theme.Scale(300), 0) };
        ctx.editButton = theme.CreateButton(StringTable.GetString84());
        ctx.primaryButton = theme.CreateButton("Done", true);

        ctx.editButton.Click += ctx.OnEditToggle;
        ctx.primaryButton.Click += ctx.OnDone;
        // Load fires inside ShowDialog, after every context field above has been assigned.
        form.Load += ctx.OnCancelEdit;
        // Pressing Enter clicks the edit button rather than Done.
        form.AcceptButton = ctx.editButton;

        var email = new Label { Text = "E-mail", AutoSize = true, ForeColor = FormTheme.MutedColor };
        form.Controls.Add(theme.CreateFlowPanel(WindowStyler.CreateLogoBox(theme.Scale(32)), email, ctx.inputBox, ctx.inputLabel, ctx.resultBox, ctx.statusLabel));
        form.Controls.Add(theme.CreateButtonRow(ctx.primaryButton, ctx.editButton));
        form.ShowDialog(owner);
    }
}
