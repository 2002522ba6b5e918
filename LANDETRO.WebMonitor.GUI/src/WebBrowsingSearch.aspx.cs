/*
 * Serves a search page that finds users under a chosen web-browsing policy and lists them in a
 * grid. On the first request, Page_Load checks the native state and fills the policy drop-down.
 * The user/IP combo box loads its matches on demand, in slices of 50. The search button stores its
 * inputs in ViewState and calls PopulateResultGrid. A grid command calls SetUserCount for the
 * clicked row and then reruns the stored search. All feedback reaches the browser as scripts
 * queued on RadAjaxManager1.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;

using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public class WebBrowsingSearch : System.Web.UI.Page
    {
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern Int32 GetState(Int32 ComponentID);

        #region Controls

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.WebControls.Image imgMain;
        protected System.Web.UI.WebControls.Label lblMain;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Label lblRule;
        protected System.Web.UI.HtmlControls.HtmlGenericControl UsersDiv;
        protected System.Web.UI.WebControls.DropDownList ddlPolicies;
        protected System.Web.UI.WebControls.Label Label1;
        protected Telerik.Web.UI.RadComboBox txtUserIp;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Button btnSearch;
        protected System.Web.UI.WebControls.Label Label2;
        protected Telerik.Web.UI.RadGrid RadGridResults;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        #endregion

        #region Page Load

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                int nStage = GetState(3);
                int nLicenseState = GetState(1);

                // A license state of 0, or a stage of 3 or 4, sends the browser to Unlicensed.htm.
                // Response.Redirect ends the response there, so the policy list is not loaded.
                if (nLicenseState == 0 || nStage == 3 || nStage == 4)
                {
                    Response.Redirect("Unlicensed.htm");
                }

                PopulatePolicyNamesList();
            }
        }

        /// <summary>
        /// Holds the inputs of the last search in ViewState. A later grid postback can then rerun
        /// that search even if the controls were edited since. Both values read back as null before
        /// any search.
        /// </summary>
        private String WBUser
        {
            get { return this.ViewState["WBUser"] as String; }
            set { this.ViewState["WBUser"] = value; }
        }
        private String WBPolicy
        {
            get { return this.ViewState["WBPolicy"] as String; }
            set { this.ViewState["WBPolicy"] = value; }
        }

        #endregion

        #region Populate Methods

        /// <summary>
        /// Asks the data handler to fill ResponseList for the policy and user, and binds the grid
        /// only when that list has entries. It returns true only after a bind. If there are no
        /// results or any exception occurs, it queues the error script, which also hides the
        /// results, and returns false.
        /// </summary>
        private bool PopulateResultGrid(string policyName, string user)
        {
            try
            {
                LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch oWebBrowsing = new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch(DBHelper.GetConfigurationDBPath(Request));
                oWebBrowsing.FindUsers(policyName, user);
                if (oWebBrowsing.ResponseList.Count > 0)
                {
                    RadGridResults.DataSource = oWebBrowsing.ResponseList;
                    RadGridResults.DataBind();
                    return true;
                }
                else
                {
                    ShowErrorNote("No results found!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorNote("An error has occured and results cannot be displayed.");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return false;
            }
        }
        private void PopulatePolicyNamesList()
        {
            LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch oWebBrowsing = new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch(DBHelper.GetConfigurationDBPath(Request));
            this.ddlPolicies.DataSource = oWebBrowsing.GetPolicyNames();
            this.ddlPolicies.DataBind();
            // The empty-valued "All Policies" item is appended after binding and selected. A
            // search made without choosing a policy therefore passes an empty policy name to
            // FindUsers.
            ListItem item = new ListItem("All Policies", "");
            this.ddlPolicies.Items.Add(item);
            this.ddlPolicies.SelectedValue = "";
        }

        #endregion

        #region Users/IP Address

        /// <summary>
        /// Fetches every user matching the typed text, then adds only the next slice of at most 50,
        /// starting after the items the combo box already holds.
        /// </summary>
        protected void txtUserIp_ItemsRequested(object o, Telerik.Web.UI.RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                System.Collections.ArrayList results = null;

                Telerik.Web.UI.RadComboBox comboBox = (Telerik.Web.UI.RadComboBox)o;

                LANDETRO.WebMonitor.DataHandler.Search search = new LANDETRO.WebMonitor.DataHandler.Search(DBHelper.GetDBRootPath(Request));
                results = search.GetUserList(e.Text.Trim());
                int itemsPerRequest = 50;
                // Example: with 120 matches and 50 items shown, itemOffset is 50 and endOffset is
                // 100, so items 50 to 99 are added; the next request cuts endOffset from 150 to
                // 120. If the offset is past the count, nothing is added.
                int itemOffset = e.NumberOfItems;
                int endOffset = itemOffset + itemsPerRequest;
                if (endOffset > results.Count)
                {
                    endOffset = results.Count;
                }

                for (int i = itemOffset; i < endOffset; i++)
                {
                    Telerik.Web.UI.RadComboBoxItem item = new Telerik.Web.UI.RadComboBoxItem(results[i].ToString());
                    comboBox.Items.Add(item);
                }

                if (results.Count > 0)
                {
                    // The message counts from 1 to endOffset, so it covers earlier slices too.
                    // With the example above it reads 1-100 out of 120.
                    e.Message = string.Format("Items <b>1</b>-<b>{0}</b> out of <b>{1}</b>", endOffset.ToString(), results.Count.ToString());
                }
                else
                {
                    e.Message = "No matches";
                }
            }
            catch (Exception ex)
            {
                e.Message = "No matches";
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region Grid Code

        protected void btnSearch_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The inputs are stored before searching, so RadGrid_ItemCommand reruns this
                // search even when it finds nothing.
                this.WBUser = this.txtUserIp.Text;
                this.WBPolicy = ddlPolicies.SelectedValue;
                if (PopulateResultGrid(ddlPolicies.SelectedValue, txtUserIp.Text))
                {
                    // This script is queued only on success, because PopulateResultGrid queues its
                    // own error script otherwise. It reaches two frames up to hide the banner
                    // frame's progress bar.
                    RadAjaxManager1.ResponseScripts.Add("ShowResults();parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = 'none'; HideAB()");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGrid_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {
                Telerik.Web.UI.GridDataItem item = e.Item as Telerik.Web.UI.GridDataItem;
                string userip = item["UserIP"].Text;
                string policy = item["policy"].Text;
                LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch oWebBrowsing = new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch();
                oWebBrowsing.SetUserCount(policy, userip);
                // The grid is rebound from the stored WBPolicy and WBUser, not from the current
                // control values. This keeps the grid showing the last search.
                this.PopulateResultGrid(WBPolicy, WBUser);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGrid_ItemEvent(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
        }

        #endregion

        #region Error Handling

        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is placed inside a single-quoted script string. The script also hides
            // the searching message and the results panel.
            this.RadAjaxManager1.ResponseScripts.Add("DisplayWB('" + p_sErrorMessage + "');HideSearchingMessage();HideResults();");
        }

        private void HideErrorNote()
        {
            this.RadAjaxManager1.ResponseScripts.Add("HideWB();");
        }


        #endregion

    }
}
