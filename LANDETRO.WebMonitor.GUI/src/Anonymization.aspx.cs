/*
 * Lets an administrator switch anonymization of personal data on or off and manage the two
 * passwords it needs. While it is off, the enable panel is shown directly. While it is on, the
 * disable panel asks for both current passwords first; a correct pair sets a session flag and
 * opens the enable panel with a placeholder in all four password fields. Save refuses to act while
 * anonymization is on unless that flag is set. It then either turns anonymization off, turns it on
 * with two new passwords, or stores each password whose field no longer holds the placeholder.
 * Cancel and successful saves clear the flag, so the passwords must be entered again for the next
 * change.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Anonymization : SuperPage
    {
        /// <summary>
        /// Placeholder written into the password fields after validation. On save, a field still
        /// holding it is treated as unchanged and not stored.
        /// </summary>
        private static string dummy = "dummypassword";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first GET builds the panels and wires the unsaved-changes warning. On
            // postbacks the controls keep their posted state.
            if (!IsCallback && !IsPostBack)
            {
                UpdatePage();
                this.Password1.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.Password1Confirm.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.Password2.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.Password2Confirm.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Dropping the flag means the passwords must be validated again before any further
            // change.
            Session.Remove("AnonymizationPasswordsValidated");
            this.HideAll();
            this.UpdatePage();
            this.RadAjaxManager.ResponseScripts.Add("HideAllMessages();");
        }

        protected void CheckChanged(object sender, EventArgs e)
        {
            // The password fields can be edited only while the box is checked. UpdateTextboxes is
            // client script queued to run after the response.
            this.Password1.Enabled = this.anonEnabled.Checked;
            this.Password1Confirm.Enabled = this.anonEnabled.Checked;
            this.Password2.Enabled = this.anonEnabled.Checked;
            this.Password2Confirm.Enabled = this.anonEnabled.Checked;
            this.RadAjaxManager.ResponseScripts.Add("UpdateTextboxes();");
            this.ShowUnsaved();
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // While anonymization is on, nothing is saved without a successful password check
            // earlier in this session.
            if (AnonymizationHelper.AnonymizationEnabled(this.Context) && !this.PasswordsValidated())
            {
                ShowError("Invalid passwords");
                return;
            }

            // Turning it off needs no new passwords. The field values are emptied so the
            // placeholder is not rendered again.
            if(AnonymizationHelper.AnonymizationEnabled(this.Context) && !anonEnabled.Checked)
            {
                AnonymizationHelper.UpdateAnonymizationStatus(this.Context, anonEnabled.Checked);
                Session.Remove("AnonymizationPasswordsValidated");
                string message = "Settings Saved";
                this.RadAjaxManager.ResponseScripts.Add("DisplayMB('" + message + "');");
                this.HideAll();
                this.UpdatePage();
                this.Password1.Attributes["value"] = string.Empty;
                this.Password1Confirm.Attributes["value"] = string.Empty;
                this.Password2.Attributes["value"] = string.Empty;
                this.Password2Confirm.Attributes["value"] = string.Empty;
            }
            else
            {
                // Turning it on requires both passwords, each matching its confirmation. The
                // checks run in order and stop at the first failure, so only that message is
                // shown.
                if (!AnonymizationHelper.AnonymizationEnabled(this.Context) && anonEnabled.Checked)
                {
                    if (Password1.Text.Equals(string.Empty))
                    {
                        ShowError("Please supply a password for Responsible Person 1");
                        return;
                    }
                    if (!Password1.Text.Equals(Password1Confirm.Text))
                    {
                        ShowError("Responsible Person 1 passwords do not match");
                        return;
                    }
                    if (Password2.Text.Equals(string.Empty))
                    {
                        ShowError("Please supply a password for Responsible Person 2");
                        return;
                    }
                    if (!Password2.Text.Equals(Password2Confirm.Text))
                    {
                        ShowError("Responsible Person 2 passwords do not match");
                        return;
                    }
                    AnonymizationHelper.SavePasswords(Request, Password1.Text, Password2.Text);
                    AnonymizationHelper.UpdateAnonymizationStatus(this.Context, anonEnabled.Checked);
                    Success();
                }

                // Password change while on. A field still equal to the placeholder is skipped; any
                // other value must be non-empty and match its confirmation before it is stored.
                if (AnonymizationHelper.AnonymizationEnabled(this.Context))
                {
                    if (!Password1.Text.Equals(dummy))
                    {
                        if (!string.IsNullOrEmpty(Password1.Text) && Password1Confirm.Text.Equals(Password1.Text))
                        {
                            AnonymizationHelper.SavePassword1(Request, Password1.Text);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(Password1.Text) && string.IsNullOrEmpty(Password1Confirm.Text))
                            {
                                ShowError("Please supply a password for Responsible Person 1");
                                return;
                            }
                            else
                            {
                                ShowError("Responsible Person 1 Passwords do not match");
                                return;
                            }
                        }
                    }

                    if (!Password2.Text.Equals(dummy))
                    {
                        if (!string.IsNullOrEmpty(Password2.Text) && Password2Confirm.Text.Equals(Password2.Text))
                        {
                            AnonymizationHelper.SavePassword2(Request, Password2.Text);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(Password2.Text) && string.IsNullOrEmpty(Password2Confirm.Text))
                            {
                                ShowError("Please supply a password for Responsible Person 2");
                                return;
                            }
                            else
                            {
                                ShowError("Responsible Person 2 Passwords do not match");
                                return;
                            }
                        }
                    }

                    // A confirmation that was retyped while its password still holds the
                    // placeholder counts as a mismatch, e.g. Password1 left unchanged but
                    // Password1Confirm edited.
                    if (!Password1Confirm.Text.Equals(dummy))
                    {
                        if (Password1.Text.Equals(dummy))
                        {
                            ShowError("Responsible Person 1 Passwords do not match");
                            return;
                        }
                    }
                    if (!Password2Confirm.Text.Equals(dummy))
                    {
                        if (Password2.Text.Equals(dummy))
                        {
                            ShowError("Responsible Person 2 Passwords do not match");
                            return;
                        }
                    }
                }
                Success();
            }
        }

        protected void validateButton_Click(object sender, EventArgs e)
        {
            // Both fields must be non-empty before the helper checks the pair.
            if (!DisablePassword1.Text.Equals(string.Empty) && !DisablePassword2.Text.Equals(string.Empty) &&
                   AnonymizationHelper.ValidatePasswords(Request, DisablePassword1.Text, DisablePassword2.Text))
                    {
                        Session["AnonymizationPasswordsValidated"] = true;
                        this.ShowEnabled();
                        // Fills all four fields with the placeholder so Save can tell which of
                        // them the user changed.
                        this.Password1.Attributes["value"] = dummy;
                        this.Password1Confirm.Attributes["value"] = dummy;
                        this.Password2.Attributes["value"] = dummy;
                        this.Password2Confirm.Attributes["value"] = dummy;
                        this.Password1.Enabled = true;
                        this.Password1Confirm.Enabled = true;
                        this.Password2.Enabled = true;
                        this.Password2Confirm.Enabled = true;
                    }
            else
            {
                // A wrong pair only shows a warning, and the validation flag stays unset.
                this.RadAjaxManager.ResponseScripts.Add("DisplayWB('Invalid passwords');");
            }
        }

        private void UpdatePage()
        {
            // While anonymization is on, the password check panel comes first. While it is off,
            // the enable panel is shown directly.
            if (AnonymizationHelper.AnonymizationEnabled(this.Context))
            {
                this.ShowDisabled();
            }
            else
            {
                this.ShowEnabled();
            }
        }

        private void HideAll()
        {
            this.anonEnabled.Visible = false;
            this.DisablePanel.Visible = false;
            this.EnablePanel.Visible = false;
            this.btnSave.Visible = false;
            this.btnCancel.Visible = false;
        }

        private void ShowEnabled()
        {
            // HideAll runs first so that only the enable panel, the checkbox and the Save and
            // Cancel buttons end up visible.
            this.HideAll();
            this.btnSave.Visible = true;
            this.btnCancel.Visible = true;
            this.EnablePanel.Visible = true;
            this.anonEnabled.Visible = true;
            this.anonEnabled.Checked = AnonymizationHelper.AnonymizationEnabled(this.Context);

            this.lblDescription.Text = "By enabling this feature user's personal data collected by LANDETRO WebMonitor will not be visible from within the product. This feature uses the four-eye principle. When enabled, two passwords will be created – and unless both passwords are re-entered the personal data cannot be viewed.\r\n"; 
        }

        private void ShowDisabled()
        {
            // Save and Cancel stay hidden here, so the only way forward is validateButton.
            this.HideAll();
            this.DisablePanel.Visible = true;
            this.anonEnabled.Visible = false;
            this.lblDescription.Text = "To be able to change the anonymization settings please enter the two passwords below.";
        }

        private void ShowError(string message)
        {
            // The message is queued as client script and runs after the AJAX response.
            this.RadAjaxManager.ResponseScripts.Add("DisplayWB('" + message + "');");
        }

        private bool PasswordsValidated()
        {
            // Anything but a stored bool true, including a missing key, counts as not validated.
            object validated = Session["AnonymizationPasswordsValidated"];
            return validated is bool && (bool)validated;
        }

        private void Success()
        {
            // Clears the flag and rebuilds the panels from the saved state. If anonymization is
            // now on, the password check panel appears again.
            Session.Remove("AnonymizationPasswordsValidated");
            string message = "Settings Saved";
            this.RadAjaxManager.ResponseScripts.Add("DisplayMB('" + message + "');");
            this.HideAll();
            this.UpdatePage();
        }

        private void ShowUnsaved()
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings');");
        }
    }
}
