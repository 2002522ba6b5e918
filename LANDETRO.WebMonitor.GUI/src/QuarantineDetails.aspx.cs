/*
 * Shows one quarantined item and lets the operator approve or delete it before returning to the
 * list it was opened from. The first load stores the referring URL, with its tab parameter
 * rewritten, in session as "QuarantineItemsURL". It then reads the item ID from the request and
 * fills the labels from the Hashtable that GetItemByID returns. Approve and Delete both run
 * ApproveDelete and then GoBack, which redirects to the stored URL. An approval also calls the
 * native ConfigChanged. Every method logs and swallows its own exceptions, so GoBack still runs
 * after an approve or delete fails.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;
using System.Collections;


namespace LANDETRO.WebMonitor.GUI
{
    public partial class QuarantineDetails : ParentPage
    {

        /// <summary>
        /// Native export from wmlh.dll. It is called only after an approval, with "LiveRules", and
        /// its int result is only logged.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(String CfgChangedFullPath);

        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                // Skipping this on postback keeps the stored return URL from being replaced during
                // the button clicks that GoBack depends on.
                if (!IsPostBack)
                {
                    // Capture the caller URL to get back to list of items
                    // after review
                    System.Uri oURI = Page.Request.UrlReferrer;
                    string sURL = oURI.PathAndQuery;
                    // The leading slash is removed, so "/list.aspx?p=1&tabid=2" becomes
                    // "list.aspx?p=1&tabid=2".
                    if (sURL.StartsWith("/")) sURL = sURL.Remove(0, 1);
                    
                    DebugHelper.LogInfo("QuarantineItemsURL: " + sURL, "LANDETRO.WebMonitor.GUI");

                    // Only the "&tabid=" form with value 0, 1 or 2 is removed. A tabid given first
                    // after "?", or with any other value, stays in the URL.
                    if (sURL.Contains("&tabid=0")) sURL = sURL.Replace("&tabid=0", "");
                    if (sURL.Contains("&tabid=1")) sURL = sURL.Replace("&tabid=1", "");
                    if (sURL.Contains("&tabid=2")) sURL = sURL.Replace("&tabid=2", "");

                    DebugHelper.LogInfo("QuarantineItemsURL: " + sURL, "LANDETRO.WebMonitor.GUI");

                    // This request's tabid is appended; for example, "list.aspx?p=1&tabid=2" with
                    // tabid=1 here becomes "list.aspx?p=1&tabid=1". If tabid is missing, ToString
                    // throws, and the catch below leaves the session URL unset and the labels
                    // empty.
                    Session["QuarantineItemsURL"] = sURL + "&tabid=" + Request.Params["tabid"].ToString().Trim();

                    DebugHelper.LogInfo("QuarantineItemsURL: " + Session["QuarantineItemsURL"].ToString(), "LANDETRO.WebMonitor.GUI");

                    string sItemID = string.Empty;
                    sItemID = Request.Params["ID"].ToString().Trim();

                    PopulateLabels(sItemID);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            
        }

        private void PopulateLabels(string p_sItemID)
        {
            try
            {
                // A blank or whitespace ID skips the lookup and leaves the labels at their markup
                // defaults.
                if (p_sItemID.Trim() != string.Empty)
                {
                    //Get the Item ID from the url
                    string sItemID = Request.Params["ID"].ToString().Trim();
                    DebugHelper.LogInfo("Item ID: " + sItemID, "LANDETRO.WebMonitor.GUI");

                    LANDETRO.WebMonitor.DataHandler.Quarantine objQuarantine = new LANDETRO.WebMonitor.DataHandler.Quarantine();
                    // A non-numeric ID makes Convert.ToInt32 throw, and the catch below logs it.
                    Hashtable qHashTable = objQuarantine.GetItemByID(DBHelper.GetQuarDBPath(Request), Convert.ToInt32(sItemID));

                    DebugHelper.LogInfo("Retrieved Item Properties.", "LANDETRO.WebMonitor.GUI");
                   
                    // A null result leaves every detail label blank.
                    if (qHashTable != null)
                    {
                        // "Downloaded by" shows the user name and falls back to the IP when the
                        // name is blank. With anonymization on, the hashed value is shown instead
                        // of the raw text.
                        string sUser = (string)qHashTable["user"];
                        if (sUser.Trim() != string.Empty)
                        {
                            if (AnonymizationHelper.AnonymizationEnabled(Context)) lblDownloadedBy.Text = AnonymizationHelper.HashUser(sUser);
                            else lblDownloadedBy.Text = Server.HtmlEncode(sUser);
                        }
                        else
                        {
                            if (AnonymizationHelper.AnonymizationEnabled(Context)) lblDownloadedBy.Text = AnonymizationHelper.HashIP((string)qHashTable["ip"]);
                            else lblDownloadedBy.Text = Server.HtmlEncode((string)qHashTable["ip"]);
                        }

                        // Stored text is HTML-encoded because Label.Text is rendered without
                        // encoding.
                        lblDownloadURL.Text = Server.HtmlEncode((string)qHashTable["url"]);

                        lblQuarantineReason.Text = Server.HtmlEncode((string)qHashTable["reason"]);

                        // The timestamp goes through its string form, so it is parsed with the
                        // current culture, then shown as short date plus short time.
                        DateTime dtDownloadedOn = Convert.ToDateTime(qHashTable["inserted"].ToString());
                        lblQuarantinedOn.Text = dtDownloadedOn.ToShortDateString() + " " + dtDownloadedOn.ToShortTimeString();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Passing endResponse false lets the redirect finish without aborting the thread. If the
        /// session value is gone, ToString throws and the catch logs it, so no redirect happens.
        /// </summary>
        private void GoBack()
        {
            // Go back to same items
            try
            {
                String sURL = Session["QuarantineItemsURL"].ToString();
                DebugHelper.LogInfo("Go Back URL: " + sURL, "LANDETRO.WebMonitor.GUI");                
                Response.Redirect(sURL, false);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            // GoBack runs even if the delete failed, because ApproveDelete never throws.
            ApproveDelete(Enums.QuarItem.Delete);
            GoBack();
        }

        protected void btnApprove_Click(object sender, EventArgs e)
        {
            ApproveDelete(Enums.QuarItem.Approve);
            GoBack();
        }

        /// <summary>
        /// Turns the enum into the flag ApproveDeleteItem takes; any value other than Approve is
        /// handled as a delete.
        /// </summary>
        private void ApproveDelete(Enums.QuarItem p_QuarItem)
        {
            try
            {
                string sItemID = string.Empty;

                sItemID = Request.Params["ID"].ToString().Trim();
                DebugHelper.LogInfo("Item ID: " + sItemID, "LANDETRO.WebMonitor.GUI");

                bool bApprove = false;

                if (p_QuarItem == Enums.QuarItem.Approve)
                {
                    bApprove = true;
                    DebugHelper.LogInfo("Approved item: " + sItemID, "LANDETRO.WebMonitor.GUI");
                }
                else
                {
                    bApprove = false;
                    DebugHelper.LogInfo("Deleted item: " + sItemID, "LANDETRO.WebMonitor.GUI");
                }

                LANDETRO.WebMonitor.DataHandler.Quarantine objQuarantine = new LANDETRO.WebMonitor.DataHandler.Quarantine();

                // Both the quarantine database path and the configuration database path are
                // passed, since the data layer may touch both.
                objQuarantine.ApproveDeleteItem(Convert.ToInt32(sItemID), DBHelper.GetQuarDBPath(Request), DBHelper.GetConfigurationDBPath(Request), bApprove);

                // ConfigChanged runs only for approvals, and only when ApproveDeleteItem returned
                // without throwing.
                if (bApprove)
                {
                    int res = ConfigChanged(@"LiveRules");
                    DebugHelper.LogInfo("ConfigChanged returned: " + res.ToString(), "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }



    }
}
