/*
 * Code-behind for a page that lists three antivirus engines with an enabled flag and a license
 * status for each, and saves which ones are enabled. LoadSettings reads the enabled flags from the
 * configuration database into a list of AntiVirusEngine objects in Session["AntiVirusList"].
 * PopulateGrid turns that list into a grid, asking the native library for each engine's state.
 * Checkbox changes update the session objects, Save writes the ID-to-enabled map back and calls
 * ConfigChanged, and a grid command redirects to the engine's own settings page.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.WebMonitor.Common;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataHandler;
using System.Collections;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class AntiVirus : SuperPage
    {
        /// <summary>
        /// Values returned by GetAVState that PopulateGrid maps to status text; any other value
        /// leaves the Status cell empty.
        /// </summary>
        private const int AV_STATE_UNLICENSED = 0;
        private const int AV_STATE_LICENSED = 1;
        private const int AV_STATE_NEW_ENGINE_DOWNLOADING = 2;

        #region "native methods"

        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        [DllImport("wmlh.dll")]
        public static extern int GetAVState(int AVNumber);

        #endregion

        #region "functions"

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs only on the first GET. On postbacks the grid and the session list keep the
                // user's unsaved checkbox changes.
                if (!IsPostBack)
                {
                    int iLicenseState = GetState((int)enumComponents.Main);

                    if (GetState((int)enumComponents.MainSettings) == (int)enumFeatureState.Unavailable ||
                        (iLicenseState == (int)enumStates.Failed || iLicenseState == (int)enumStates.Unlicensed))
                    {
                        // Redirect raises ThreadAbortException, so LoadSettings and PopulateGrid
                        // do not run; the catch logs the exception before the runtime raises it
                        // again.
                        Response.Redirect("Unlicensed.htm");
                    }

                    LoadSettings();
                    PopulateGrid();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region "Telerik"

        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + System.Web.HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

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

        #region "main"
        
        /// <summary>
        /// Builds the engine list that PopulateGrid and both button handlers read from the session,
        /// keyed by the lowercase IDs used in the database and in PopulateGrid's switch.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                ArrayList alAntiVirusEngines = new ArrayList();
                VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");

                AntiVirusEngine avEngine1 = new AntiVirusEngine();
                // Maps engine IDs to their stored enabled values.
                SortedList slTemp = vsHelper.GetVSEnginesEnabled();

                // Convert.ToBoolean(object) turns a null into false, so an engine with no stored
                // entry shows as disabled.
                avEngine1.Enabled = Convert.ToBoolean(slTemp["bitdefender"]);
                avEngine1.ID = "bitdefender";
                avEngine1.LicenseExpired = false;
                avEngine1.Description = "BitDefender Anti-Virus";
                avEngine1.AVPage = "BitDefender.aspx";
                avEngine1.Icon = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVBitDefender_Enabled);
                
                alAntiVirusEngines.Add(avEngine1);

                AntiVirusEngine avEngine2 = new AntiVirusEngine();
                avEngine2.Enabled = Convert.ToBoolean(slTemp["kaspersky"]);
                avEngine2.ID = "kaspersky";
                avEngine2.LicenseExpired = false;
                avEngine2.Description = "Kaspersky Anti-Virus";
                avEngine2.AVPage = "Kaspersky.aspx";
                avEngine2.Icon = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVKaspersky_Enabled);
                
                alAntiVirusEngines.Add(avEngine2);

                AntiVirusEngine avEngine3 = new AntiVirusEngine();
                avEngine3.Enabled = Convert.ToBoolean(slTemp["norman"]);
                avEngine3.ID = "norman";
                avEngine3.LicenseExpired = false;
                avEngine3.Description = "Norman Anti-Virus";
                avEngine3.AVPage = "Norman.aspx";
                avEngine3.Icon = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVNorman_Enabled);
                
                alAntiVirusEngines.Add(avEngine3);


                // The list is published only when all three entries were built; after a failure
                // the session keeps whatever list it held before.
                Session["AntiVirusList"] = alAntiVirusEngines;
            }
            catch (Exception ex)
            {
                // Save and Cancel are disabled so that flags which were not read cannot be written
                // back.
                ShowErrorNote("Error loading configuration! " + ex.Message);

                btnSave.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Clears all three notes first, so Cancel also removes the unsaved-settings bar.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();

                DataTable dt = new DataTable("AntiVirus");

                DataColumn dc = new DataColumn("Icon", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Engine", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Enabled", typeof(bool));
                dt.Columns.Add(dc);

                dc = new DataColumn("Status", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("AVPage", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("ID", typeof(string));
                dt.Columns.Add(dc);

                DataRow dr;
                // Throws when LoadSettings has never stored a list. The error is only logged, and
                // the grid is left unbound.
                ArrayList alAntiVirus = (ArrayList)Session["AntiVirusList"];
                
                foreach (AntiVirusEngine avEngine in alAntiVirus)
                {
                    dr = dt.NewRow();
                    dr["Icon"] = avEngine.Icon;
                    dr["Engine"] = avEngine.Description;
                    dr["Enabled"] = avEngine.Enabled;

                    // An engine ID that is not in the switch keeps 0 here and is shown as "Not
                    // Licensed".
                    int iLicenseState = 0;

                    switch (avEngine.ID)
                    {
                        case "bitdefender":
                            iLicenseState = GetAVState((int)enumAVTypes.BitDefender);
                            break;
                        case "kaspersky":
                            iLicenseState = GetAVState((int)enumAVTypes.Kaspersky);
                            break;
                        case "norman":
                            iLicenseState = GetAVState((int)enumAVTypes.Norman);
                            break;
                        default:
                            break;
                    }                    

                    if (iLicenseState == AV_STATE_UNLICENSED)
                    {
                        dr["Status"] = "Not Licensed";
                    }
                    else if (iLicenseState == AV_STATE_LICENSED)
                    {
                        dr["Status"] = "Licensed";
                    }
                    else if (iLicenseState == AV_STATE_NEW_ENGINE_DOWNLOADING)
                    {
                        dr["Status"] = "New engine is being downloaded. It will become active automatically once downloaded.";
                    }

                    dr["AVPage"] = avEngine.AVPage;
                    dr["ID"] = avEngine.ID;

                    dt.Rows.Add(dr);
                }

                RadGrid.DataSource = dt;
                RadGrid.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        /// <summary>
        /// Walks every grid row rather than only the sender's, copying each row's checkbox state
        /// onto the session engine whose ID equals the trimmed ID cell text.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                for (int c = 0; c < RadGrid.Items.Count; c++)
                {
                    GridDataItem gdItem = RadGrid.Items[c];
                    TableCell tcID = gdItem["ID"] as TableCell;
                    CheckBox chkRow = (CheckBox)gdItem.FindControl("chkRow");

                    ArrayList alAntiVirus = (ArrayList)Session["AntiVirusList"];

                    foreach (AntiVirusEngine avEngine in alAntiVirus)
                    {
                        if (tcID.Text.Trim() == avEngine.ID)
                        {
                            // AntiVirusEngine is changed through the foreach variable, so it is a
                            // class. The session objects are updated in place, and btnSave_Click
                            // reads these values.
                            avEngine.Enabled = chkRow.Checked;
                        }
                    }
                }

                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Every grid command redirects to the page named in the row's AVPage cell. A command from
        /// a non-data item makes gdItem null, and the resulting error is only logged.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                GridDataItem gdItem = e.Item as GridDataItem;
                TableCell tcPage = gdItem["AVPage"] as TableCell;

                // Passing false keeps the response running instead of aborting the thread, so no
                // ThreadAbortException reaches the catch.
                Response.Redirect(tcPage.Text.Trim(),false);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the session flags, not the grid's current state; chkRow_CheckedChanged has
        /// already copied each change into the session. Errors here are logged but no error note is
        /// shown.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (FileHelper.CheckForLiveRules(Request) == true)
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");

                    ArrayList alAntiVirus = (ArrayList)Session["AntiVirusList"];
                    SortedList slAntiVirus = new SortedList();

                    foreach (AntiVirusEngine avEngine in alAntiVirus)
                    {
                        // SortedList.Add throws on a repeated key, so engine IDs in the list must
                        // be distinct.
                        slAntiVirus.Add(avEngine.ID,avEngine.Enabled);
                    }

                    vsHelper.UpdateAVEnabled(slAntiVirus);

                    // Called only after the flags are written; its return code is ignored.
                    ConfigChanged("");

                    HideAttentionNote();
                    HideErrorNote();
                    ShowSaveSuccessfulNote("Settings Saved");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Rereads the flags from the database and rebuilds the grid, which drops unsaved checkbox
        /// changes.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadSettings();
            PopulateGrid();
        }

        #endregion

        protected void RadGrid_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                ImageButton img_Edit = (ImageButton)e.Item.FindControl("imgEdit");

                // Only items that contain the edit image, such as data rows, get the hover effect
                // and tooltip; for other items FindControl returns null and they are skipped.
                if (img_Edit != null)
                {
                    img_Edit.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/editsettingslight16.gif';");
                    img_Edit.Attributes.Add("OnMouseOut", "this.src='images/editsettings16.gif';");

                    img_Edit.ToolTip = "Edit Settings";
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }            
    }
}
