/*
 * Holds the state for a two-mode dialog. In input mode the user edits a value. In read-only mode
 * the result of the login-code request is shown. The toggle handler runs the step for the current
 * mode through RunAction, which shows a wait cursor and turns any exception into a red status
 * message. Each SetEditMode call sets the fields, control visibility, button text and focus
 * together.
 */
using System;
using System.Windows.Forms;
using App.Text;

namespace AlriLin.Licensing;

public static partial class InputDialog
{
    private sealed partial class InputDialogContext
    {
        public bool isReadOnly;

        public TextBox inputBox = null!;

        public Label inputLabel = null!;

        public TextBox resultBox = null!;

        public Button primaryButton = null!;

        public Button editButton = null!;

        public Label statusLabel = null!;

        public Form ownerForm = null!;

        public string currentValue = null!;

        public bool hasChanged;

        public Action enterEditAction = null!;

        public Action exitEditAction = null!;

        internal void SetEditMode(bool readOnly)
        {
            isReadOnly = readOnly;
            inputBox.ReadOnly = readOnly;
            // The label, result box and primary button are shown only in read-only mode.
            inputLabel.Visible = resultBox.Visible = primaryButton.Visible = readOnly;
            editButton.Text = (readOnly ? StringTable.GetString99() : StringTable.GetString84());
            // Each mode change resets the status text, so an earlier error or success message is
            // cleared.
            statusLabel.Text = StringTable.GetString35();
            ((readOnly ? resultBox : inputBox)).Focus();
        }

        internal void OnEditToggle(object sender, EventArgs e)
        {
            if (!isReadOnly)
            {
                // The delegates are created once and then reused by later clicks.
                RunAction(enterEditAction ??= ApplyInput);
                return;
            }

            RunAction(exitEditAction ??= ReturnToInput);
        }

        internal void ApplyInput()
        {
            // The trimmed value is kept, so it can be shown in the status message.
            currentValue = inputBox.Text.Trim();
            // If this call throws, RunAction catches it before SetEditMode runs, so the dialog
            // stays in input mode and shows the error.
            string? text = LicenseApiClient.RequestLoginCode(currentValue);
            SetEditMode(true);
            statusLabel.ForeColor = FormTheme.SuccessColor;
            statusLabel.Text = StringTable.GetString101() + currentValue + StringTable.GetString102();
            // The result box and extra status text are set only when the service returns a value.
            if (text != null)
            {
                resultBox.Text = text;
                statusLabel.Text = statusLabel.Text + StringTable.GetString103();
            }
        }

        /// <summary>
        /// Runs a step with the wait cursor; a refusal from the service or any other failure is
        /// shown in the status line instead of escaping to the dialog.
        /// </summary>
        internal void RunAction(Action action)
        {
            ownerForm.Cursor = Cursors.WaitCursor;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                statusLabel.ForeColor = FormTheme.DangerColor;
                statusLabel.Text = ex.Message;
            }
            finally
            {
                ownerForm.Cursor = Cursors.Default;
            }
        }

        internal void ReturnToInput()
        {
            SetEditMode(false);
        }

        internal void OnCancelEdit(object sender, EventArgs e)
        {
            SetEditMode(false);
        }

        internal void OnDone(object sender, EventArgs e)
        {
            ownerForm.Close();
        }

        internal void OnDiscardEdit(object sender, EventArgs e)
        {
            SetEditMode(false);
        }
    }
}
