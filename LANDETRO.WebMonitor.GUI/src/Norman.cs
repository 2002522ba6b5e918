using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI.Helpers;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    public class Norman : LANDETRO.WebMonitor.GUI.SuperPage
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.Label Label17;
		protected System.Web.UI.WebControls.Label lblEngineVersion;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label lblLicenseStatus;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.CheckBox chkManageUpdates;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.TextBox txtHours;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.CheckBox chkNotifyAdmin;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.Label Label15;
		protected System.Web.UI.WebControls.Label lblLastUpdated;
		protected System.Web.UI.WebControls.Button btnUpdateNow;
		protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        /// <summary>
        /// The ConfigChanged function notifies the WMon helper that the set in Config changed. This message is called by the WMon UI
        /// </summary>
        /// <param name="CfgChangedFullPath">optional full path of the database to check for the Config changed notification</param>
        /// <returns>0 - no error, 1 - System error, 112 - Invalid operation, 113 - Initialization error</returns>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
		/// <summary>
		/// The GetVirusStatus function returns status information about an anti-virus engine installed or used, as formatted string
		/// </summary>
		/// <param name="AVNumber">1 - ESM (antivirus): Kaspersky
                    //2 - ESM (antivirus): Data connector
                    //3 - ESM (antivirus): Norman
                    //4 - ESM (antivirus): Vba32
                    //5 - ESM (antivirus): Data connector status</param>
		/// <returns>virus engine status</returns>
		[DllImport("wmlh.dll")]
		[return: MarshalAs(UnmanagedType.BStr)]
		public static extern string GetVirusStatus(int AVNumber);

		/// <summary>
		/// The GetVirusUpdateStatus function returns anti-virus engine information as a formatted string
		/// </summary>
        /// <param name="AVNumber">1 - ESM (antivirus): Kaspersky
        //2 - ESM (antivirus): Data connector
        //3 - ESM (antivirus): Norman
        //4 - ESM (antivirus): Vba32
        //5 - ESM (antivirus): Data connector status</param>
		/// <returns>anti-virus engine info</returns>
		[DllImport("wmlh.dll")]
		[return: MarshalAs(UnmanagedType.BStr)]
		public static extern string GetVirusUpdateStatus(int AVNumber);

		/// <summary>
		/// The StartAction function called by GUI starts a specified action (update on request)
		/// </summary>
		/// <param name="ActionID">action to start</param>
		/// <returns>0 - no error, 1 - System error, 112 - Invalid operation, 113 - Initialization error</returns>
		[DllImport("wmlh.dll")]
		public static extern int StartAction(int ActionID);
		
        /// <summary>
        /// The GetState function returns current licensing state
        /// </summary>
        /// <param name="ComponentID">component to query</param>
        /// <returns>state</returns>
		[DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);
		
		/// <summary>
		/// On first load, an unlicensed state redirects. Response.Redirect ends the request with
		/// ThreadAbortException, which the catch below logs as an error.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
                if (!IsPostBack)
				{
                    //license check
                    int iLicState = GetState(3);
					int iSecStatus = GetState(2);
					// The page is blocked when GetState(2) is 0 or when the license state is 3 or
					// 4.
					if(iSecStatus == 0 || iLicState == 3 || iLicState == 4)
					{
						
						//redirect to unlicensed
						Response.Redirect("Unlicensed.htm");
					}
					
					LoadConfiguration();

					txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");

					chkManageUpdates.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
					chkNotifyAdmin.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
				}
			}
			catch(Exception ex )
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		#region UI
        /// <summary>
        /// displays an error note
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
		{
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

		/// <summary>
		/// hides the error note
		/// </summary>
		private void HideErrorNote()
		{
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
		/// Reloads after StartAction so the version and last-update labels show the helper's new
		/// values. LoadConfiguration hides the error note, so the error is added after it.
		/// </summary>
		protected void btnUpdateNow_Click(object sender, System.EventArgs e)
		{
			//exec RPC for Norman and re-load
			try
			{
				//start forced update action
				int iResult = StartAction(3);
				DebugHelper.LogInfo("StartAction(3) returned : " + iResult.ToString(), "LANDETRO.WebMonitor.GUI");

				LoadConfiguration();

				//check result and display error if error occurred : code is not 0
                if (iResult != 0)
                {
                    ShowErrorNote("Error updating anti-virus engine!");
                }
			}
			catch (Exception ex)
			{
				ShowErrorNote("Error updating anti-virus engine!");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		
		/// <summary>
		/// event handler for Save button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			if (IsFormValid())
			{
				SaveConfiguration();
			}
			else
			{
                ShowErrorNote("This page has illegal values!");
			}
		}

		/// <summary>
		/// checks if this page has illegal values
		/// </summary>
		/// <returns>true if the forms is valid, false if it is not</returns>
		private bool IsFormValid()
		{
			bool ret =  true;

			try
			{
				//check hours
				string sHours = txtHours.Text.Trim();
				
				int iResult = 365;
				Int32.TryParse(sHours, out iResult);

				if (iResult <= 0)//if parsing was unsuccessful, value must have been 0
				{
					ret =  false;
				}
			}
			catch(Exception ex)
			{
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
			return ret;
		}

		/// <summary>
		/// event handler for Cancel button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnCancel_Click(object sender, System.EventArgs e)
		{
			//reload settings from DB
			LoadConfiguration();
		}

		/// <summary>
		/// loads the configuration from database
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				HideErrorNote();

                VSHelper vsDBHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
				
				System.Collections.Hashtable hAVSettings = vsDBHelper.GetAVEngineInfo("norman");
				
				// This throws if a key is missing from the engine row, and the catch then disables
				// the form.
				txtHours.Text = hAVSettings["check_hours"].ToString();
				chkManageUpdates.Checked = Convert.ToBoolean(hAVSettings["check_for_updates"]);
				chkNotifyAdmin.Checked = Convert.ToBoolean(hAVSettings["notify_updates_success"]);

				//read from Helper for updated values
				lblEngineVersion.Text = GetVirusStatus(3);
				lblLastUpdated.Text = GetVirusUpdateStatus(3);

				//Available or Expired
				lblLicenseStatus.Text = GetVirusStatus(7);
			}
			catch (Exception ex)
			{
				ShowErrorNote("Error loading configuration! " + ex.Message);

				//disable all
				chkManageUpdates.Enabled = false;
					chkNotifyAdmin.Enabled = false;
					txtHours.Enabled = false;
					
					btnCancel.Enabled = false;
					btnSave.Enabled = false;
				
					chkManageUpdates.CssClass = "checkbox checkbox_highlight";
					chkNotifyAdmin.CssClass = "checkbox checkbox_highlight";
					txtHours.CssClass = "editbox editbox_disabled";
					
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

                // The lock check runs inside the try, so the early return still leaves the error
                // note visible.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }

				//parameter set
				System.Collections.Hashtable param = new System.Collections.Hashtable();
				
				//save the app-specific config (check_per)
				VSHelper vsDBHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
				
				// A failed parse saves 0. Only btnSave validates first.
				int iHours=0;
				Int32.TryParse(txtHours.Text.Trim(), out iHours);
				param["check_hours"] = iHours;
				param["check_for_updates"] = chkManageUpdates.Checked.ToString();
				param["notify_updates_success"] = chkNotifyAdmin.Checked.ToString();

                //bugfix for 14068 - Changing an update setting resets other settings
                param["suspicious"] = "";
                param["corrupted"] = "";
                param["hidden"] = "";

				vsDBHelper.UpdateAVEngine("norman", param);

				//The Anti-virus helper should be notified when the AV settings are modified in Config
				ConfigChanged(String.Empty);

				ShowSaveSuccessfulNote("Settings Saved");
			}
			catch (Exception ex)
			{
				ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
	}
}
