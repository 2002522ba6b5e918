/*
 * Lets the user view and change the license key kept in the configuration database, and shows
 * license status that it reads from a native helper library through P/Invoke. On the first
 * request, Page_Load calls NagUser to decide which purchase buttons to show. It then calls
 * LoadConfiguration to fill the key box and keep a copy in session, and PopulateDetails to fill
 * the status labels. Saving writes the trimmed key and notifies the helper through ConfigChanged.
 * If the key differs from the session copy, it also sends a licensing call-home, then refreshes
 * the labels and reloads the parent window. Every note shown or hidden on screen is a client
 * script call queued on the RadAjaxManager response.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI.Helpers;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.ActiveDirectory;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using LANDETRO.Common;

namespace LANDETRO.WebMonitor.GUI
{
	/// <summary>
	/// ASP.NET binds each protected control field below to the control with the same ID in the page
	/// markup.
	/// </summary>
	public class Licensing : SuperPage
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label5;
		/// <summary>
		/// Holds the key as loaded from the Lic_Key option. Its trimmed text is what
		/// SaveConfiguration writes and compares against the session copy.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtLicenseKey;
		protected System.Web.UI.WebControls.Image imgInvalid;
		protected System.Web.UI.WebControls.Label lblInvalid;
		protected System.Web.UI.WebControls.Button btnVerify;
		protected System.Web.UI.WebControls.Panel pnlValid;
		protected System.Web.UI.WebControls.Label lblLicenseStatusLabel;
		protected System.Web.UI.WebControls.Label lblLicenseStatus;
		protected System.Web.UI.WebControls.Label lblMaintenanceAgreementLabel;
		protected System.Web.UI.WebControls.Label lblMaintenanceAgreement;
		protected System.Web.UI.WebControls.Label lblLicencedUsersLabel;
		protected System.Web.UI.WebControls.Label lblLicencedUsers;
		protected System.Web.UI.WebControls.Label lblDetectedUsersLabel;
		protected System.Web.UI.WebControls.Label lblDetectedUsers;
		protected System.Web.UI.WebControls.Label lblStatisticsLabel;
		protected System.Web.UI.WebControls.Label lblStatistics;
		/// <summary>
		/// Container for btnExtendEval and btnBuyNow. NagUser hides the whole panel when status
		/// notifications are off; otherwise it only toggles the two buttons.
		/// </summary>
		protected System.Web.UI.WebControls.Panel pnlNagButtons;
		protected System.Web.UI.WebControls.ImageButton btnExtendEval;
		protected System.Web.UI.WebControls.ImageButton btnBuyNow;
		protected System.Web.UI.WebControls.Panel pnlEvaluation;
		protected System.Web.UI.WebControls.Label lblEvaluation;
		/// <summary>
		/// All the Show and Hide note helpers add their scripts here, so the notes change in the
		/// browser when this response is processed.
		/// </summary>
		protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

		/// <summary>
		/// The ConfigChanged function notifies the WMon licensing helper that the set in Config changed. This message is called by the WMon UI
		/// </summary>
        /// <param name="CfgChangedFullPath">optional full path of the database to check for the Config changed notification</param>
		/// <returns>0 - no error, 1 - System error, 112 - Invalid operation, 113 - Initialization error</returns>
        [DllImport("wmlh.dll")]
		public static extern int ConfigChanged(string CfgChangedFullPath);
		/// <summary>
		/// The GetStatus function returns license status information as formatted string
		/// </summary>
		/// <param name="ComponentID">1 - license status
                            //2 - Maintenance Agrement status
                            //3 -Licensed users
                            //4 - Detected users</param>
		/// <returns>license key status</returns>
		[DllImport("wmlh.dll")]
		[return: MarshalAs(UnmanagedType.BStr)]
		public static extern string GetStatus(int ComponentID);
		
        /// <summary>
        /// The GetState function returns current licensing state
        /// </summary>
        /// <param name="ComponentID">component to query</param>
        /// <returns>state</returns>
		[DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
                // Setup runs only on the first request. On postbacks the controls keep their view
                // state and the button handlers do the work.
                if (!IsPostBack)
                {
                    // NagUser runs before PopulateDetails, which may turn btnBuyNow back on when
                    // detected users exceed licensed users. That later override is the one that
                    // stands.
                    NagUser();
                    LoadConfiguration();
                    PopulateDetails();
                    // Any edit to the key box shows the client attention note about unsaved
                    // settings.
                    txtLicenseKey.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");

                    try
                    {
                        // A redirect back with save=1 shows the saved note. When the parameter is
                        // absent, the indexer gives null and ToString throws, and the empty catch
                        // lets the page load without the note.
                        if (Request.QueryString["save"].ToString().Equals("1"))
                            ShowSaveSuccessfulNote("Settings Saved");
                    }
                    catch
                    {
                    }
                }
			}
			catch(Exception ex )
			{
                // Errors are only logged; the page renders with whatever controls were set before
                // the failure.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

        /// <summary>
        /// Both buttons and the panel start visible, and each license state then hides whichever
        /// button should not show. A state outside 0 to 4 leaves both buttons visible.
        /// </summary>
        private void NagUser()
        {
            try
            {
                btnExtendEval.Visible = true;
                btnBuyNow.Visible = true;
                pnlNagButtons.Visible = true;

                // When this flag is false, the else branch hides everything and no license state
                // is queried.
                bool bGetStatusFlag = NagWareHelper.GetStatusNotificationsFlag();
                DebugHelper.LogInfo("Nagware enabled: " + bGetStatusFlag.ToString(), "LANDETRO.WebMonitor.GUI");

                if (bGetStatusFlag)
                {
                    // The value of GetState(3) picks the case below; cases 0 to 3 carry the
                    // meanings noted beside them.
                    int iLicState = GetState(3);
                    DebugHelper.LogInfo("License state (GetState(3)): " + iLicState.ToString(), "LANDETRO.WebMonitor.GUI");

                    switch (iLicState)
                    {
                        case 0://0 - License key ok
                            // With GetState(6) at 0, Buy Now stays, and Extend Evaluation stays
                            // only if the stored key is "evaluation" in any letter case. For
                            // example, a stored key "Evaluation" keeps both buttons, while any
                            // other key keeps only Buy Now.
                            if (GetState(6) == 0) //0 - No error
                            {
                                //Check that it was an evaluation key
                                if (NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request)).ToLower() != "evaluation")
                                    btnExtendEval.Visible = false;
                            }
                            else //expired or (other error)
                            {
                                // A non-zero GetState(6) hides both buttons, but pnlNagButtons
                                // itself stays visible.
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                            }
                            break;
                        case 1://1 - evaluation is running
                            // The buttons show only when GetState(4) is between 1 and 30. For
                            // example, 12 with GetState(6) at 0 shows Buy Now alone, while 45, 0
                            // or a negative value hides both buttons.
                            int nDaysRemaining = GetState(4);
                            if (nDaysRemaining <= 30 && nDaysRemaining > 0)
                            {
                                if (GetState(6) == 0) //0 - No error
                                {
                                    btnExtendEval.Visible = false;
                                }
                                else //expired or (other error)
                                {
                                    btnExtendEval.Visible = false;
                                    btnBuyNow.Visible = false;
                                }
                            }
                            else //user has more than 30 days to evaluate, don't display buttons
                            {
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                                break;
                            }
                            break;
                        case 2://2 - evaluation expired
                            // An expired evaluation always keeps Buy Now and hides Extend
                            // Evaluation, without checking GetState(6).
                            btnExtendEval.Visible = false;
                            btnBuyNow.Visible = true;
                            break;
                        case 3: //3 - License key exceed
                            // Behaves like the running evaluation inside its 30-day window: Buy
                            // Now only when GetState(6) is 0, otherwise neither button.
                            if (GetState(6) == 0) //0 - No error
                            {
                                btnExtendEval.Visible = false;
                            }
                            else //expired or (other error)
                            {
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                            }
                            break;
                        // State 4 takes exactly the same path as state 0, including the check for
                        // an "evaluation" key.
                        case 4:
                            if (GetState(6) == 0)
                            {
                                if (NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request)).ToLower() != "evaluation")
                                    btnExtendEval.Visible = false;
                            }
                            else
                            {
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else //don't show anything
                {
                    // With notifications off, both buttons and their panel are hidden.
                    btnExtendEval.Visible = false;
                    btnBuyNow.Visible = false;
                    pnlNagButtons.Visible = false;
                }

            }
            catch (Exception ex)
            {
                // If a call throws part-way, the buttons keep the visibility set so far, which may
                // still be both visible.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills the intro text and the four status labels from GetStatus 1 to 4. It then colours
        /// the license status red when the detected count is above the licensed count.
        /// </summary>
        private void PopulateDetails()
        {
            try
            {
                string sExtendEvaluationLink = NagWareHelper.GetExtendEvaluationLink(Request);
                // The extend-evaluation link is concatenated into the label's HTML as the anchor
                // href.
                Label1.Text = "Use this page to specify your License Key. If you are evaluating LANDETRO sends you a 30 day evaluation key by email when you register. Click <a href='" + sExtendEvaluationLink + "' target='_blank'>here</a> to register to LANDETRO website or “Buy Now” to purchase a license.";
                //populate
                lblLicenseStatus.Text = GetStatus(1);
                lblMaintenanceAgreement.Text = GetStatus(2);
                lblLicencedUsers.Text = GetStatus(3);
                lblDetectedUsers.Text = GetStatus(4);

                // "Unlimited" in any letter case skips the count comparison and leaves the status
                // black.
                if (!lblLicencedUsers.Text.ToLower().Equals("unlimited"))
                {
                    int iNoOfAvbLicenses = 0;
                    // Both labels must parse as plain integers. Text such as "10 users" fails
                    // TryParse and falls to the black branch.
                    bool b1st = Int32.TryParse(lblLicencedUsers.Text, out iNoOfAvbLicenses);

                    int iNoOfDetectLicenses = 0;
                    bool b2nd = Int32.TryParse(lblDetectedUsers.Text, out iNoOfDetectLicenses);

                    // Writing b2nd != false has the same effect as b2nd, so both parses must
                    // succeed before the counts are compared.
                    if (b1st && b2nd != false)
                    {
                        // For example, licensed 10 and detected 12 turn the status red and, when
                        // GetState(6) is 0, show Buy Now even if NagUser hid it. Detected 10 or
                        // fewer stays black.
                        if (iNoOfDetectLicenses > iNoOfAvbLicenses)
                        {
                            lblLicenseStatus.ForeColor = Color.Red;

                            if(GetState(6) == 0) //0 - No error
                                btnBuyNow.Visible = true;
                        }
                        else
                            lblLicenseStatus.ForeColor = Color.Black;
                    }
                    else
                        lblLicenseStatus.ForeColor = Color.Black;
                }
                else
                    lblLicenseStatus.ForeColor = Color.Black;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so labels set before the error keep their new text.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
		#region UI
        /// <summary>
        /// displays an error note
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is encoded for the single-quoted JavaScript string it is placed in.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        /// <summary>
        /// hides the error note
        /// </summary>
        private void HideErrorNote()
        {
            // LoadConfiguration and SaveConfiguration call this first, so an earlier error note
            // does not linger next to the new result.
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }
		#endregion

		/// <summary>
		/// event handler for Save button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
            // When FileHelper reports live rules, the save is refused with the locked message and
            // nothing is written or refreshed.
            if (FileHelper.CheckForLiveRules(Request))
            {
                ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                return;
            }

			// SaveConfiguration already calls PopulateDetails when it succeeds, so the call below
			// runs it a second time. When the save fails, the call below is the only refresh.
			SaveConfiguration();

            //refresh the text labels
            PopulateDetails();
		}

        /// <summary>
        /// event handler for Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Restores the key box from the database and resets the session copy. Status labels
            // and button visibility are left unchanged.
            LoadConfiguration();
        }

		protected void btnVerify_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// loads the configuration from database
		/// </summary>
		private void LoadConfiguration()
		{

			try
			{
				HideErrorNote();

                // Opens the Lic_Key option of the Config table in the configuration database for
                // this request.
                ConfigSettings config = new ConfigSettings(
                    DBHelper.GetConfigurationDBPath(Request), "Config", "Lic_Key");
				
				txtLicenseKey.Text = config.GetOptionValue("Evaluation");
				// This session value is the baseline SaveConfiguration compares against to decide
				// whether to call home. It is stored untrimmed, but that comparison trims both
				// sides.
				Session["LicenceKey"] = txtLicenseKey.Text;

			}
			catch (Exception ex)
			{
				// On failure the key box is disabled and styled as disabled. The Save and Cancel
				// buttons only receive the disabled CSS class.
				ShowErrorNote("Error loading configuration! " + ex.Message);

                //disable all
                txtLicenseKey.Enabled = false;
                txtLicenseKey.CssClass = "editbox editbox_disabled";
				btnCancel.CssClass = "button button_disabled";
				btnSave.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		/// <summary>
		/// saves the configuration to database
		/// </summary>
		private void SaveConfiguration()
		{

			try
			{
				HideErrorNote();

                // Uses the same database path, table and option as LoadConfiguration, so a save
                // overwrites the value the page loaded.
                ConfigSettings config = new ConfigSettings(
                    DBHelper.GetConfigurationDBPath(Request), "Config", "Lic_Key");
				
				// The key is written before the comparison and the notification, so the database
				// already holds the new key when ConfigChanged tells the helper the Config set
				// changed.
				config.UpdateOptionValue(txtLicenseKey.Text.Trim());

				//check whether the license key has changed
				bool bLicenceKeyChanged = false;
				// Convert.ToString turns a missing session entry into an empty string. An expired
				// session therefore makes any non-empty key count as changed.
				string sOldLicKey = Convert.ToString(Session["LicenceKey"]);
				if (sOldLicKey.Trim() != txtLicenseKey.Text.Trim())
					bLicenceKeyChanged = true;

				//The Licensing helper should be notified when the Lic Key is changed by notification to be able to send license info to LANDETRO e-commerce
				ConfigChanged(String.Empty);
                // The helper is notified on every successful write. The call-home runs only when
                // the trimmed key differs from the session copy, for example "ABC " against "ABC"
                // counts as unchanged.
                if (bLicenceKeyChanged)
                {
                    DebugHelper.LogInfo("License Key changed.... calling home.", "LANDETRO.WebMonitor.GUI");
                    // Passes the trimmed new key and the old key exactly as it was read from
                    // session.
                    CallHome(txtLicenseKey.Text.Trim(), sOldLicKey);
                }

				//save the Licence key in session
				Session["LicenceKey"] = txtLicenseKey.Text;
				
				//refresh the text labels
				PopulateDetails();

				// The saved note and the navigation below go into the same response, in that
				// order.
				ShowSaveSuccessfulNote("Settings Saved");

                // The parent window navigates to content.aspx with lic=1, which replaces this
                // page.
                RadAjaxManager.ResponseScripts.Add("parent.window.location='content.aspx?lic=1'");
			}
			catch (Exception ex)
			{
				// If the write or the native notification throws, the session copy is not updated,
				// so the next save still treats the key as changed.
				ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

        /// <summary>
        /// Sends a licensing call-home carrying the new and old keys, but only when advanced
        /// requests are enabled. The event code comes from the license state and the extra value
        /// from the key type.
        /// </summary>
        private void CallHome(string NewLicenseKey, string OldLicenseKey)
        {
            //send call home (license key has changed so don't return after send process has started because current users and last hit should pick up new values)
            try
            {
                if (NagWareHelper.GetAdvancedRequestsFlag())
                {
                    int EventID = 0;

                    int iLicState = GetState(3);
                    // Maps the license state to an event code: 0 gives 1, 2 and 4 give 2, and 1, 3
                    // or any other value give 0.
                    switch (iLicState)
                    {
                        case 0:
                            EventID = 1;
                            break;
                        case 1:
                            EventID = 0;
                            break;
                        case 2:
                            EventID = 2;
                            break;
                        case 3:
                            EventID = 0;
                            break;
                        case 4:
                            EventID = 2;
                            break;
                        default:
                            break;
                    }
                    string strLanguageID = "1033";
                    int iAdditionalInfoID = 0;
                    // A key other than "evaluation" in any case sends -1 as extra information; an
                    // evaluation key sends GetState(5) instead.
                    if (NewLicenseKey.Trim().ToLower() != "evaluation")
                        iAdditionalInfoID = -1;
                    else
                        iAdditionalInfoID = GetState(5);

                    //Call Home (system info)
                    string WmonOrIsa = String.Empty;
                    // The product identifier depends on GetWMonVersion returning exactly "net", a
                    // case-sensitive Equals. Any other value selects the second identifier.
                    if (NagWareHelper.GetWMonVersion().Equals("net"))
                        WmonOrIsa = "WMON2011_NET";
                    else
                        WmonOrIsa = "WMON2011_ISA";

                    // The returned code is written to the log and does not affect the page.
                    int iResult = LANDETRO.Common.CallHome.Send(NagWareHelper.GetEcomCHURL(), WmonOrIsa,
                        NewLicenseKey, EventID, strLanguageID, LANDETRO.Common.CallHome.CallHomeType.CallHomeForLicensing, OldLicenseKey,
                        NagWareHelper.GetProductUniqueID(), iAdditionalInfoID);
                    DebugHelper.LogInfo("AdvancedAutoCheck returned: " + iResult.ToString(), "LANDETRO.WebMonitor.GUI");

                }
                else
                {
                    // With advanced requests disabled nothing is sent, and the key change is only
                    // logged.
                    DebugHelper.LogInfo("Advanced Requests are disabled!", "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed call-home never stops
                // SaveConfiguration from finishing.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Autocheck variant used by Buy Now. It uses the same state mapping and extra-value rule,
        /// but reads the key from the database and sends the build string where the licensing
        /// variant sends the old key.
        /// </summary>
        private void CallHome()
        {
            try
            {
                if (NagWareHelper.GetAdvancedRequestsFlag())
                {
                    int EventID = 0;

                    int iLicState = GetState(3);
                    switch (iLicState)
                    {
                        case 0:
                            EventID = 1;
                            break;
                        case 1:
                            EventID = 0;
                            break;
                        case 2:
                            EventID = 2;
                            break;
                        case 3:
                            EventID = 0;
                            break;
                        case 4:
                            EventID = 2;
                            break;
                        default:
                            break;
                    }
                    string strLanguageID = "1033";
                    int iAdditionalInfoID = 0;
                    // The stored key is used rather than the text box, so unsaved edits do not
                    // change what is sent.
                    string strLicenseKey = NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request));
                    if (strLicenseKey.Trim().ToLower() != "evaluation")
                        iAdditionalInfoID = -1;
                    else
                        iAdditionalInfoID = GetState(5);

                    //Call Home (system info)
                    string WmonOrIsa = String.Empty;
                    if (NagWareHelper.GetWMonVersion().Equals("net"))
                        WmonOrIsa = "WMON2011_NET";
                    else
                        WmonOrIsa = "WMON2011_ISA";

                    // The call type is CallHomeForAutocheck, which separates these requests from
                    // the licensing ones sent after a key change.
                    int iResult = LANDETRO.Common.CallHome.Send(NagWareHelper.GetEcomCHURL(), WmonOrIsa,
                        strLicenseKey, EventID, strLanguageID, LANDETRO.Common.CallHome.CallHomeType.CallHomeForAutocheck, NagWareHelper.GetBuild(),
                        NagWareHelper.GetProductUniqueID(), iAdditionalInfoID);

                    DebugHelper.LogInfo("AdvancedAutoCheck returned: " + iResult.ToString(), "LANDETRO.WebMonitor.GUI");

                }
                else
                {
                    DebugHelper.LogInfo("Advanced Requests are disabled!", "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Opens the purchase link in a new window, then sends the autocheck call-home.
        /// </summary>
        protected void btnBuyNow_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                string linkAddress = NagWareHelper.GetBuyNowLink(DBHelper.GetConfigurationDBPath(Request), Request);
                DebugHelper.LogInfo("Buy Now Link: " + linkAddress, "LANDETRO.WebMonitor.GUI");

                string js = string.Empty;
                js = "<script language=javascript>";
                js = js + "window.open('" + linkAddress + "');";
                js += "</script>";
                // The script block is written directly into the response ahead of the rendered
                // page, and the browser runs it when the postback reply loads.
                Response.Write(js);

                // The call-home runs after the link script has been written, so a failure in it
                // cannot stop the window from opening.
                CallHome();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Uses the same new-window script as Buy Now, but with the extend-evaluation link and no
        /// call-home.
        /// </summary>
        protected void btnExtendEval_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                //send the user to extend evaluation period link
                string linkAddress = NagWareHelper.GetExtendEvaluationLink(Request);
                DebugHelper.LogInfo("Extend Evaluation Link: " + linkAddress, "LANDETRO.WebMonitor.GUI");

                string js = string.Empty;
                js = "<script language=javascript>";
                js = js + "window.open('" + linkAddress + "');";
                js += "</script>";
                // Only the link is opened here; the license state and button visibility are not
                // rechecked on this postback.
                Response.Write(js);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
	}
}
