/*
 * Serves the main admin page: a navigation tree of the product's pages, an iframe with id
 * ContentFrame2 whose start page is chosen on each request, and a licence reminder popup.
 * Page_Load rebuilds the tree on every request, but NagUser runs only on the first, non-postback
 * load. NagUser reads licence values from the native GetState export, fills the popup labels and
 * then queues a script that shows the popup. Page_Load and NagUser both work by adding JavaScript
 * to RadAjaxManager.ResponseScripts, which the client runs in the order added. The Buy Now and
 * Extend Evaluation buttons instead write a window.open script straight into the response, and Buy
 * Now then reports licence status through CallHome when that is enabled.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using LANDETRO.WebMonitor.GUI.Helpers;
using LANDETRO.WebMonitor.Common;
using System.Diagnostics;

using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Content : System.Web.UI.Page
    {
        /// <summary>
        /// Native export from wmlh.dll that takes a component number and returns an int. This page
        /// reads result 3 as the licence state (it is logged as such), result 4 as a day count, and
        /// results 5, 6, 8 and 9 as values or flags. Nothing is cached, so every GetState call
        /// below is a separate call into the DLL.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "GetState")]
        public static extern int GetState(int ComponentID);
        
        /// <summary>
        /// Picks the iframe's start page and builds the tree on every request, but fills the popup
        /// only on the first load. Any exception the inner blocks do not handle is logged and the
        /// page still renders, with whatever was done before the failure.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // On postbacks, such as clicks on the popup buttons, NagUser is skipped, so the
                // popup script is not queued again.
                if(!IsPostBack)
                {
                    tvwMain.Visible = true;
                    tvwMain.ClearSelectedNodes();
                    
                    // Runs before the iframe script is queued, so DisplayNagDIV, when queued,
                    // comes ahead of the src assignments in ResponseScripts.
                    NagUser();
                }

                try
                {
                    string sHref = string.Empty;

                    // The cookie holds a page path for the iframe. If the cookie is absent, wc is
                    // null and reading Value throws. That exception lands in the catch below,
                    // which loads ActiveConnections.aspx, and the lic check after this block is
                    // then skipped as well.
                    System.Web.HttpCookie wc = Request.Cookies["WebMonSelectedPage"];
                    sHref = wc.Value;
                    // Only a relative page path passes. The path is also escaped for a JavaScript
                    // string literal because it sits inside the quotes of the generated script.
                    // Example: a cookie value of Whitelist.aspx yields iframe2.src =
                    // 'Whitelist.aspx'.
                    if ((sHref != null) && (sHref != string.Empty) && IsLocalPageUrl(sHref))
                    {
                        RadAjaxManager.ResponseScripts.Add("var iframe2 = document.getElementById('ContentFrame2');" +
                         "iframe2.src = '" + HttpUtility.JavaScriptStringEncode(sHref) + "';");
                    }
                    else
                    {
                        // Empty or refused values fall back to the same default page the catch
                        // below uses.
                        RadAjaxManager.ResponseScripts.Add("var iframe2 = document.getElementById('ContentFrame2');" +
                            "iframe2.src = 'ActiveConnections.aspx';");
                    }

                    // QueryString["lic"] is null when the parameter is absent, so ToString throws
                    // and the empty catch treats that as no licensing request. This script is
                    // queued after the cookie script, so when lic=1 it runs later and its src
                    // assignment is the one that stays.
                    try
                    {
                        string sLic = Request.QueryString["lic"].ToString();
                        if ((sLic != null) && (sLic.Equals("1")))
                        {
                            // The new GUID makes each generated URL differ from any earlier one.
                            // The save=1 flag is passed on to Licensing.aspx unchanged.
                            RadAjaxManager.ResponseScripts.Add("var iframe2 = document.getElementById('ContentFrame2');" +
                            "iframe2.src = 'Licensing.aspx?save=1&randomGuid=" + Guid.NewGuid() + "';");
                        }
                    }
                    catch{}
                }
                catch (Exception )
                {
                    // Reached when reading the cookie fails, so the iframe still gets a start
                    // page.
                    RadAjaxManager.ResponseScripts.Add("var iframe2 = document.getElementById('ContentFrame2');" +
                         "iframe2.src = 'ActiveConnections.aspx';");
                }


                // Sits outside the cookie logic, so the tree is built whatever happened to the
                // iframe script. It also runs on postbacks, which works because BuildTreeView
                // clears the tree before adding nodes.
                BuildTreeView();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Accepts a URL only if its path part has no colon and does not start with two slashes.
        /// That refuses anything with a scheme, such as http: or javascript:, and protocol-relative
        /// addresses. The query and fragment are cut off first, so a colon there does not count.
        /// Example: Search.aspx?q=a:b gives path Search.aspx and passes, while \\host\x becomes
        /// //host/x and fails. Precondition: url is not null, which Page_Load checks before
        /// calling.
        /// </summary>
        private static bool IsLocalPageUrl(string url)
        {
            int end = url.IndexOfAny(new char[] { '?', '#' });
            string path = (end >= 0 ? url.Substring(0, end) : url).Trim().Replace('\\', '/');
            return path.IndexOf(':') < 0 && !path.StartsWith("//");
        }

        /// <summary>
        /// Fills the licence popup from the native licence values and, when it should be shown,
        /// queues DisplayNagDIV. It first resets the buttons and labels to a baseline where
        /// everything is visible except lblPara15. The branches below only hide or fill controls,
        /// so each branch's result is the baseline minus what it turns off.
        /// </summary>
        private void NagUser()
        {
            try
            {
                btnExtendEval.Visible = true;
                btnBuyNow.Visible = true;
                lblPara3.Visible = true;
                lblEvalPeriod.Visible = true;
                lblPara15.Visible = false;

                // When this flag is false, nothing after it sets text or queues a script, so no
                // popup appears.
                bool bNagware = NagWareHelper.GetStatusNotificationsFlag();

                DebugHelper.LogInfo("Nagware enabled: " + bNagware.ToString(), "LANDETRO.WebMonitor.GUI");

                if (bNagware)
                {
                    // Starts true, and only the case 1 branch for a day count outside 1 to 30 sets
                    // it false. A state value other than 0 to 4 matches no case, so the popup
                    // still opens with whatever text the labels already hold.
                    bool bDisplayNag = true;
                    // Read once and used only to choose the switch case; the later cases read the
                    // other results themselves.
                    int iLicenseState = GetState(3);
                    DebugHelper.LogInfo("License state (GetState(3)): " + iLicenseState.ToString(), "LANDETRO.WebMonitor.GUI");

                    switch (iLicenseState)
                    {
                        case 0: // ok - demo
                                // Result 6 chooses between the two message families used in cases
                                // 0, 1, 3 and 4. Zero keeps the Buy Now button, while a non-zero
                                // value hides it and points the user to a reseller instead.
                                if (GetState(6) == 0) //ok - partner - send to buy now page
                                {
                                    // In this case result 8 only decides whether lblPara15 with
                                    // the download notice is shown. Zero keeps lblPara15 hidden,
                                    // as in the baseline.
                                    if (GetState(8) == 0)
                                    {
                                        // A key whose text is evaluation, in any letter case,
                                        // keeps Extend Evaluation visible, and any other key hides
                                        // it. The key is read freshly from the configuration
                                        // database each time this test appears, here and in case
                                        // 4.
                                        if (NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request)).ToLower() == "evaluation")
                                        {
                                            bDisplayNag = true;
                                            lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                            lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Click “Buy Now” to buy a LANDETRO WebMonitor license or “Extend Evaluation” to extend your evaluation period.";
                                            lblPara3.Text = "Your evaluation period expires in: ";
                                        }
                                        else //subscription
                                        {
                                            bDisplayNag = true;
                                            lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                            lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Click “Buy Now” to buy a LANDETRO WebMonitor license.";
                                            lblPara3.Text = "Your evaluation period expires in: ";
                                            btnExtendEval.Visible = false;
                                        }
                                    }
                                    else
                                    {
                                        // Gives the same pair of messages as the zero branch
                                        // above, plus the lblPara15 notice.
                                        if (LANDETRO.WebMonitor.GUI.Helpers.NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request)).ToLower() == "evaluation")
                                        {
                                            bDisplayNag = true;
                                            lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                            lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Click “Buy Now” to buy a LANDETRO WebMonitor license or “Extend Evaluation” to extend your evaluation period.";
                                            lblPara3.Text = "Your evaluation period expires in: ";
                                            lblPara15.Visible = true;
                                            lblPara15.Text = "WebGrade URL database and Antivirus definitions are currently being downloaded. Make sure these updates are complete for best performance and maximum protection.";
                                        }
                                        else //subscription
                                        {
                                            bDisplayNag = true;
                                            lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                            lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Click “Buy Now” to buy a LANDETRO WebMonitor license.";
                                            lblPara3.Text = "Your evaluation period expires in: ";
                                            btnExtendEval.Visible = false;
                                            lblPara15.Visible = true;
                                            lblPara15.Text = "WebGrade URL database and Antivirus definitions are currently being downloaded. Make sure these updates are complete for best performance and maximum protection.";
                                        }
                                    }
                                }
                                else //ok - generic reseller - send to extend eval expired page
                                {
                                    // For this family both buttons are hidden and the text refers
                                    // only to a reseller, whatever the key.
                                    if (GetState(8) == 0)
                                    {
                                        bDisplayNag = true;
                                        lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                        lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Please contact your nearest LANDETRO reseller to buy now or extend evaluation to ensure uninterrupted protection services.";
                                        lblPara3.Text = "Your evaluation period expires in: ";
                                        btnExtendEval.Visible = false;
                                        btnBuyNow.Visible = false;
                                        lblPara15.Visible = false;
                                    }
                                    else
                                    {
                                        bDisplayNag = true;
                                        lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                        lblPara2.Text = "During evaluation, all the functionality of LANDETRO WebMonitor is unrestricted. On expiry, you will no longer be protected by LANDETRO WebMonitor. <br /><br />Please contact your nearest LANDETRO reseller to buy now or extend evaluation to ensure uninterrupted protection services.";
                                        lblPara3.Text = "Your evaluation period expires in: ";
                                        lblPara3.Text = "Your evaluation period expires in: ";
                                        btnExtendEval.Visible = false;
                                        btnBuyNow.Visible = false;
                                        lblPara15.Visible = true;
                                        lblPara15.Text = "WebGrade URL database and Antivirus definitions are currently being downloaded. Make sure these updates are complete for best performance and maximum protection.";
                                    }
                                }
                            break;
                        case 1: // ok - about to expire
                            // The day count is read once for the window test below. It is read
                            // again after the switch to fill lblEvalPeriod.
                            int iDaysLeft = GetState(4);
                            
                            // Zero for result 9 keeps this in the expiring-soon path. Any other
                            // value jumps to the expired texts further down, which also branch on
                            // result 6.
                            if (GetState(9) == 0)
                            {
                            // The popup appears only inside a 30-day window. With 12 days left the
                            // message shows and the label later reads 12 days, while 0 or 45 days
                            // falls to the else branch and nothing shows.
                            if (iDaysLeft <= 30 && iDaysLeft >0)
                            {
                                if (GetState(6) == 0) //ok - partner - send to buy now page
                                {
                                    bDisplayNag = true;
                                    lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                    lblPara2.Text = "Your Subscription License will expire soon.<br /><br />Click “Buy Now” to renew your Subscription License to ensure uninterrupted protection services.";
                                    lblPara3.Text = "Your Subscription License period will expire in less than: ";
                                    btnExtendEval.Visible = false;
                                }
                                else //ok - generic reseller - send to extend expired page
                                {
                                    bDisplayNag = true;
                                    lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                    lblPara2.Text = "Your Subscription License will expire soon.<br /><br />Please contact your nearest LANDETRO reseller to renew you Subscription License to ensure uninterrupted protection services.";
                                    lblPara3.Text = "Your Subscription License period will expire in less than: ";
                                    btnExtendEval.Visible = false;
                                    btnBuyNow.Visible = false;
                                }
                            }
                            else //Virgin - no notification at all!
                            {
                                bDisplayNag = false;
                            }
                            }
                            else if (GetState(6) == 0)
                            {
                                // Non-zero result 9 gives the expired text. lblPara3 is emptied
                                // and the day count is hidden.
                                bDisplayNag = true;
                                lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                lblPara2.Text = "Your Subscription License expired<br /><br />Click “Buy Now” to renew your Subscription License to ensure uninterrupted protection services.";
                                lblPara3.Text = "";
                                btnExtendEval.Visible = false;
                                lblEvalPeriod.Visible = false;
                            }
                            else
                            {
                                bDisplayNag = true;
                                lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                lblPara2.Text = "Your Subscription License expired<br /><br />Please contact your nearest LANDETRO reseller to renew your Subscription License to ensure uninterrupted protection services.";
                                lblPara3.Text = "";
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                                lblEvalPeriod.Visible = false;
                            }
                            break;
                        case 2: // invalid license key
                            // Case 2 uses its own layout: the rows holding lblPara2 and lblPara15
                            // are hidden, and the whole message, including two links, goes into
                            // lblPara3 as HTML.
                            bDisplayNag = true;
                            lblPara1.Text = "Invalid license key!";
                            labelPara2Row.Visible = false;
                            lblPara15Row.Visible = false;
                            
                            // The first link opens this address in a new window. The second loads
                            // Licensing.aspx into the ContentFrame2 frame and calls the client
                            // HidePopup function with the popup's element ids, so the popup closes
                            // while the frame changes.
                            string extEvalLinkki = NagWareHelper.GetExtendEvaluationLink(Request);
                            lblPara3.Text = "<br />LANDETRO WebMonitor requires a valid license key to work.<br /><br /><br />Click <a href='" + extEvalLinkki + "' target='_blank' >here</a> to register to LANDETRO website and get a valid evaluation key or on the “Buy now!” button to purchase a license.<br /><br /><br />If you already have a valid license key, use click <a href='Licensing.aspx' target='ContentFrame2' onclick=\"HidePopup('nagDivPopupMask', 'nagDivPopupShadow', 'nagDivPopupWindow', 'NAGDIV');\">here</a> to set it.";
                            lblEvalPeriod.Visible = false;

                            btnExtendEval.Visible = false;
                            // Set explicitly, although the baseline at the top already made the
                            // button visible.
                            btnBuyNow.Visible = true;
                            break;
                        case 3: // expired - subscription
                            // Expired subscription. When result 6 is zero, the Buy Now prompt goes
                            // into lblPara3; otherwise lblPara3 is hidden altogether rather than
                            // emptied.
                            if (GetState(6) == 0)
                            {
                                bDisplayNag = true;
                                lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                lblPara2.Text = "Your Subscription License has expired<br />";
                                lblPara3.Text = "Click “Buy Now” to buy a LANDETRO WebMonitor license now to ensure uninterrupted protection services.";
                                lblEvalPeriod.Visible = false;
                                btnExtendEval.Visible = false;
                            }
                            else
                            {
                                bDisplayNag = true;
                                lblPara1.Text = "Thank you for using LANDETRO WebMonitor.";
                                lblPara2.Text = "Your Subscription License expired. <br /><br />Please contact your nearest LANDETRO reseller to buy now to ensure uninterrupted protection services.";
                                lblPara3.Visible = false;
                                lblEvalPeriod.Visible = false;
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                            }
                            
                            break;
                        case 4: // expired - trial
                            // Expired trial follows the pattern of case 0: an evaluation key keeps
                            // both buttons, another key hides Extend Evaluation, and a non-zero
                            // result 6 hides both.
                            if (GetState(6) == 0)
                            {
                                if (NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request)).ToLower() == "evaluation")
                                {
                                    bDisplayNag = true;
                                    lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                    lblPara2.Text = "Click “Buy Now” to buy a LANDETRO WebMonitor license or “Extend Evaluation” to extend your expired evaluation period.";
                                    lblPara3.Text = "";
                                    lblEvalPeriod.Visible = false;
                                }
                                else //subscription
                                {
                                    bDisplayNag = true;
                                    lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                    lblPara2.Text = "Click “Buy Now” to buy a LANDETRO WebMonitor license as your evaluation period has expired.";
                                    lblPara3.Text = "";
                                    lblEvalPeriod.Visible = false;
                                    btnExtendEval.Visible = false;
                                }
                            }
                            else
                            {
                                bDisplayNag = true;
                                lblPara1.Text = "Thank you for evaluating LANDETRO WebMonitor.";
                                
                                lblPara2.Text = "Your evaluation period expired. <br /><br />Please contact your nearest LANDETRO reseller to buy now or extend evaluation to ensure uninterrupted protection services.";

                                lblPara3.Text = "";
                                lblEvalPeriod.Visible = false;
                                btnExtendEval.Visible = false;
                                btnBuyNow.Visible = false;
                            }
                            break;
                    }

                    // lblEvalPeriod is filled in every displayed case, even where a branch above
                    // hid it; a result 4 of 12 gives the text 12 days. Results 4 and 6 are read
                    // again here only for the label and the log.
                    if (bDisplayNag)
                    {
                        lblEvalPeriod.Text = Convert.ToString(GetState(4)) + " days";
                        DebugHelper.LogInfo("License state (GetState(4)): " + lblEvalPeriod.Text, "LANDETRO.WebMonitor.GUI");

                        DebugHelper.LogInfo("License state (GetState(6)): " + (GetState(6)), "LANDETRO.WebMonitor.GUI");
                        
                        // The three ids must match the popup's elements in the markup and the ids
                        // used in the HidePopup call in case 2.
                        RadAjaxManager.ResponseScripts.Add("DisplayNagDIV('nagDivPopupMask', 'nagDivPopupShadow', 'nagDivPopupWindow');");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Rebuilds the whole navigation tree from scratch, adding a root node and then pages,
        /// sub-pages and deeper levels in display order. Each node's Value holds the page path it
        /// stands for, relative to the application. Clearing first is what lets Page_Load call this
        /// on every request without duplicating nodes. An exception partway through keeps the nodes
        /// added so far and is only logged.
        /// </summary>
        private void BuildTreeView()
        {
            try
            {
                tvwMain.Nodes.Clear();
                
                RadTreeNode node;
                
                node = new RadTreeNode("LANDETRO WebMonitor");
                node.AllowEdit = false;
                node.ImageUrl = "";
                node.Expanded = true;
                // The root carries a page path too: VersionInformation.aspx with ID=1, while the
                // Version Information node further down uses ID=0.
                node.Value = "VersionInformation.aspx?ID=1";
                tvwMain.Nodes.Add(node);

                // One variable is reused per depth. Each new RadTreeNode replaces the reference,
                // and earlier nodes live on in their parent's Nodes collection, so a node must be
                // added to its parent before its variable is assigned again.
                RadTreeNode subNode;

                subNode = new RadTreeNode("Dashboard");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/dashboard16.gif";
                subNode.Expanded = true;
                subNode.Value = "iDashboard.aspx";
                node.Nodes.Add(subNode);

                subNode = new RadTreeNode("Monitoring");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/monitoring16.gif";
                subNode.Expanded = true;
                subNode.Value = "Monitoring.aspx";
                node.Nodes.Add(subNode);

                RadTreeNode subSubNode;
                
                subSubNode = new RadTreeNode("Active Connections");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/currentconnections16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "ActiveConnections.aspx";
                // Uses the same page that Page_Load loads into the iframe when no cookie page is
                // used.
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("Past Connections");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/pastconnections16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "PastConnections.aspx";
                subNode.Nodes.Add(subSubNode);
                
                subSubNode = new RadTreeNode("Hidden Downloads");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/hiddendownloads16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "hiddenDownloads.aspx";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("Search");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/search_16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "search.aspx";
                subNode.Nodes.Add(subSubNode);

                //Access Monitoring
                subSubNode = new RadTreeNode("Access Monitoring");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/monitoring16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "AccessMonitoring.aspx";
                subNode.Nodes.Add(subSubNode);

                // The fourth level starts here under Access Monitoring, because subSubNode still
                // points at that node when these children are added.
                RadTreeNode subSubSubNode;

                subSubSubNode = new RadTreeNode("By Users");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "UserReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Sites");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "SiteReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Domains");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "DomainReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Categories");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "CategoryReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                //Blocked Monitoring
                subSubNode = new RadTreeNode("Blocked Monitoring");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/monitoring16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "BlockMonitoring.aspx";
                subNode.Nodes.Add(subSubNode);

                // These children go under Blocked Monitoring because subSubNode was reassigned
                // just above. This By Users node opens a different page from the node of the same
                // name under Access Monitoring.
                subSubSubNode = new RadTreeNode("By Users");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "BlockedUserReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Policy");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "BlockedPolicyReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Policy Type");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "BlockedPolicyTypeReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("By Categories");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/report16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "BlockedCategoryReport.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubSubNode = new RadTreeNode("Activity Log");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/logbook16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "BlockedActivityLog.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subNode = new RadTreeNode("Whitelist");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/whitelist16.gif";
                subNode.Expanded = true;
                subNode.Value = "Whitelist.aspx";
                node.Nodes.Add(subNode);

                GetState(3);

                subNode = new RadTreeNode("Blacklist");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/blacklist16.gif";
                subNode.Expanded = true;
                subNode.Value = "Blacklist.aspx";
                node.Nodes.Add(subNode);

                subNode = new RadTreeNode("WebFilter Edition");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/webfilter16.gif";
                subNode.Expanded = true;
                subNode.Value = "webfilteredition.aspx";
                // The bold CSS classes, in both normal and hovered state, set the two edition
                // nodes (WebFilter and WebSecurity) apart from the other second-level pages.
                subNode.CssClass = "tv_bold_text";
                subNode.HoveredCssClass = "tv_bold_text_hover";
                node.Nodes.Add(subNode);

                subSubNode = new RadTreeNode("Web Browsing Policies");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/sitecategories16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "WebBrowsingRules.aspx";
                subNode.Nodes.Add(subSubNode);

                subSubSubNode = new RadTreeNode("Web Browsing Thresholds");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/sitecatdatabases16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "WebBrowsingSearch.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                subSubNode = new RadTreeNode("Web Filtering Policies");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/sitecategories16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "SiteCategoryAccessRules.aspx";
                subNode.Nodes.Add(subSubNode);

                subSubSubNode = new RadTreeNode("WebGrade Database");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/sitecatdatabases16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "webfilteringdbs.aspx";
                subSubNode.Nodes.Add(subSubSubNode);


                subNode = new RadTreeNode("WebSecurity Edition");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/websecurity16.gif";
                subNode.Expanded = true;
                subNode.Value = "websecurityedition.aspx";
                subNode.CssClass = "tv_bold_text";
                subNode.HoveredCssClass = "tv_bold_text_hover";
                node.Nodes.Add(subNode);

                subSubNode = new RadTreeNode("Download Control Policies");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/download_rules16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "DownloadControlRules.aspx";                
                subNode.Nodes.Add(subSubNode);

                // The application's folder on disk. The two optional nodes below appear only when
                // their page file exists there.
                String filePath = Request.PhysicalApplicationPath;
                // Trailing backslashes are trimmed before one is added, so the path has exactly
                // one separator whether or not PhysicalApplicationPath ends with one.
                if (File.Exists(filePath.TrimEnd('\\') + "\\imControlRules.aspx"))
                {
                    subSubNode = new RadTreeNode("IM Control Policies");
                    subSubNode.AllowEdit = false;
                    subSubNode.ImageUrl = "images/IMdisclaimer16.gif";
                    subSubNode.Expanded = true;
                    subSubNode.Value = "ImControlRules.aspx";
                    subNode.Nodes.Add(subSubNode);
                }

                


                subSubNode = new RadTreeNode("Virus Scanning Policies");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/virus_rules16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "VirusScanningRules.aspx";
                subNode.Nodes.Add(subSubNode);


                subSubSubNode = new RadTreeNode("Virus & Spyware Protection");
                subSubSubNode.AllowEdit = false;
                subSubSubNode.ImageUrl = "images/virus_scanning16.gif";
                subSubSubNode.Expanded = true;
                subSubSubNode.Value = "AntiVirus.aspx";
                subSubNode.Nodes.Add(subSubSubNode);

                RadTreeNode subSubSubSubNode;

                subSubSubSubNode = new RadTreeNode("BitDefender Anti-Virus");
                subSubSubSubNode.AllowEdit = false;
                subSubSubSubNode.ImageUrl = "images/av_bitdefender16.gif";
                // This node and Help are the only ones that start collapsed; every other node
                // starts expanded.
                subSubSubSubNode.Expanded = false;
                subSubSubSubNode.Value = "BitDefender.aspx";
                subSubSubNode.Nodes.Add(subSubSubSubNode);

                subSubSubSubNode = new RadTreeNode("Norman Anti-Virus");
                subSubSubSubNode.AllowEdit = false;
                subSubSubSubNode.ImageUrl = "images/av_norman16.gif";
                subSubSubSubNode.Expanded = true;
                subSubSubSubNode.Value = "Norman.aspx";
                subSubSubNode.Nodes.Add(subSubSubSubNode);

                subSubSubSubNode = new RadTreeNode("Kaspersky Anti-Virus");
                subSubSubSubNode.AllowEdit = false;
                subSubSubSubNode.ImageUrl = "images/av_kaspersky16.gif";
                subSubSubSubNode.Expanded = true;
                subSubSubSubNode.Value = "Kaspersky.aspx";
                subSubSubNode.Nodes.Add(subSubSubSubNode);

                subSubNode = new RadTreeNode("Anti-Phishing Engine");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/antiphishing16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "AntiPhishingRule.aspx";
                subNode.Nodes.Add(subSubNode);
                // Checked separately from the IM Control Policies file, so either IM node can
                // appear without the other.
                if (File.Exists(filePath.TrimEnd('\\') + "\\imConfiguration.aspx"))
                {
                    subSubNode = new RadTreeNode("IM Disclaimers");
                    subSubNode.AllowEdit = false;
                    subSubNode.ImageUrl = "images/IMdisclaimer16.gif";
                    subSubNode.Expanded = true;
                    subSubNode.Value = "imConfiguration.aspx";
                    subNode.Nodes.Add(subSubNode);
                }

                // isNet is true only when GetWMonVersion returns exactly net, compared with case.
                // It decides which configuration page the Configuration node opens and whether
                // Proxy Settings appears.
                Boolean isNet = false;
                if (NagWareHelper.GetWMonVersion().Equals("net"))
                {
                    isNet = true;
                }
                else
                {
                    isNet = false;
                }

                subNode = new RadTreeNode("Configuration");                    
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/configuration16.gif";
                subNode.Expanded = true;
                // Example: a version of net gives configurationps.aspx, and any other value gives
                // configuration.aspx.
                if (isNet)
                {
                    subNode.Value = "configurationps.aspx";
                }
                else
                {
                    subNode.Value = "configuration.aspx";
                }


                node.Nodes.Add(subNode);
                
                subSubNode = new RadTreeNode("Administrative Access Control");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/accesscontrol16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "AccessControl.aspx";
                subNode.Nodes.Add(subSubNode);


                subSubNode = new RadTreeNode("Anonymization");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/Anonymization_16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "Anonymization.aspx";
                subNode.Nodes.Add(subSubNode);


                subSubNode = new RadTreeNode("Notifications");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/notifications16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "Notifications.aspx";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("General Settings");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/generalsettings16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "GeneralSettings.aspx";
                subNode.Nodes.Add(subSubNode);

                // We want to hide the proxy settings for ISA
                if (isNet)
                {
                    // Added between General Settings and Reporting only in the net case, so the
                    // other tree has one node fewer under Configuration.
                    subSubNode = new RadTreeNode("Proxy Settings");
                    subSubNode.AllowEdit = false;
                    subSubNode.ImageUrl = "images/proxysettings16.gif";
                    subSubNode.Expanded = true;
                    subSubNode.Value = "ProxySettings.aspx";
                    subNode.Nodes.Add(subSubNode);
                }
        
                subSubNode = new RadTreeNode("Reporting");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/report16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "Reporting.aspx";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("Safe Search");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/SafeSearch_16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "SafeSearch.aspx";
                subNode.Nodes.Add(subSubNode);

                // Licensing.aspx is also the page Page_Load opens for lic=1 and the page the case
                // 2 popup link loads.
                subNode = new RadTreeNode("Licensing");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/license16.gif";
                subNode.Expanded = true;
                subNode.Value = "Licensing.aspx";
                node.Nodes.Add(subNode);

                subNode = new RadTreeNode("Version Information");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/version16.gif";
                subNode.Expanded = true;
                subNode.Value = "VersionInformation.aspx?ID=0";
                node.Nodes.Add(subNode);

                subNode = new RadTreeNode("Quarantine");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/quarantine16.gif";
                subNode.Expanded = true;
                subNode.Value = "Quarantine.aspx";
                node.Nodes.Add(subNode);

                // The four Quarantine children open the same page, differing only in the ID query
                // value that names the period; each also passes tabid=0.
                subSubNode = new RadTreeNode("Today");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/searchfolder16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "QuarantineItems.aspx?ID=today&tabid=0";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("Yesterday");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/searchfolder16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "QuarantineItems.aspx?ID=yesterday&tabid=0";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("This Week");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/searchfolder16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "QuarantineItems.aspx?ID=thisweek&tabid=0";
                subNode.Nodes.Add(subSubNode);

                subSubNode = new RadTreeNode("All Items");
                subSubNode.AllowEdit = false;
                subSubNode.ImageUrl = "images/searchfolder16.gif";
                subSubNode.Expanded = true;
                subSubNode.Value = "QuarantineItems.aspx?ID=allitems&tabid=0";
                subNode.Nodes.Add(subSubNode);

                subNode = new RadTreeNode("Help");
                subNode.AllowEdit = false;
                subNode.ImageUrl = "images/help16.gif";
                // Collapsed like the BitDefender node. It has no children, so it is the last node
                // added.
                subNode.Expanded = false;
                subNode.Value = "Help.aspx";                
                node.Nodes.Add(subNode);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Opens the buy link in a new browser window and then sends a CallHome report. The script
        /// is written with Response.Write during the postback event, so it goes out ahead of the
        /// page's markup in this response rather than through RadAjaxManager. CallHome catches its
        /// own failures, and the script is already written before it runs, so a failed report does
        /// not stop the window from opening.
        /// </summary>
        protected void btnBuyNow_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // The link is built from the configuration database path and the request, and it
                // is placed between single quotes in the script exactly as returned.
                string buyNowLink = NagWareHelper.GetBuyNowLink(DBHelper.GetConfigurationDBPath(Request), Request);
                DebugHelper.LogInfo("Buy Now Link: " + buyNowLink, "LANDETRO.WebMonitor.GUI");

                string strScript = string.Empty;

                strScript = "<script language=javascript>";
                strScript = strScript + "window.open('" + buyNowLink + "');";
                strScript += "</script>";

                Response.Write(strScript);

                CallHome();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Works like btnBuyNow_Click, using the extend-evaluation address, but sends no CallHome
        /// report.
        /// </summary>
        protected void btnExtendEval_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // Uses the same helper as the first link in the case 2 popup text, so both lead to
                // the same address.
                string extEvalLink = NagWareHelper.GetExtendEvaluationLink(Request);
                DebugHelper.LogInfo("Extend Evaluation Link: " + extEvalLink, "LANDETRO.WebMonitor.GUI");

                string strScript = string.Empty;

                strScript = "<script language=javascript>";
                strScript = strScript + "window.open('" + extEvalLink + "');";
                strScript += "</script>";

                Response.Write(strScript);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        //Advanced requests
        private void CallHome()
        {
            // Sends one licence status report through LANDETRO.Common.CallHome.Send when advanced
            // requests are enabled; otherwise it only logs that they are off. It turns the licence
            // state into an action code, picks a buy status and a product code, and logs the code
            // Send returns. Any exception is logged and not rethrown, so btnBuyNow_Click finishes
            // either way.
            try
            {
                if (NagWareHelper.GetAdvancedRequestsFlag())
                {
                    int iAction = 0;
                    int iLicenseState = GetState(3);

                    // Action codes: state 0 gives 1, states 2 and 4 give 2, states 1 and 3 give 0,
                    // and any other state keeps the initial 0.
                    switch (iLicenseState)
                    {
                        case 0: // ok - demo
                            iAction = 1;
                            break;
                        case 1: // ok - about to expire
                            iAction = 0;
                            break;
                        case 2: // invalid license key
                            iAction = 2;
                            break;
                        case 3: // expired - subscription
                            iAction = 0;
                            break;
                        case 4: // expired - trial
                            iAction = 2;
                            break;
                    }

                    // Passed to Send unchanged as its version argument.
                    string sVersion = "1033";

                    int iBuyStatus = 0;
                    string sKey = NagWareHelper.GetLicenseKey(DBHelper.GetConfigurationDBPath(Request));
                    // Unlike the checks in NagUser, the key is trimmed before the case-insensitive
                    // compare, so a key of "Evaluation " counts as evaluation here. Any other key
                    // reports -1, and an evaluation key reports native result 5.
                    if (sKey.Trim().ToLower() != "evaluation")
                    {
                        iBuyStatus = -1;
                    }
                    else
                    {
                        iBuyStatus = GetState(5);
                    }

                    string sEcom = "";
                    // Uses the same exact match on net as BuildTreeView to pick the product code:
                    // WMON2011_NET when it matches, WMON2011_ISA for any other value.
                    if (NagWareHelper.GetWMonVersion().Equals("net"))
                    {
                        sEcom = "WMON2011_NET";
                    }else{
                        sEcom = "WMON2011_ISA";
                    }

                    // Send gets the endpoint from NagWareHelper along with the product code, key,
                    // action, version, caller type, build and unique id. Its int result is only
                    // logged and does not change what the page does.
                    int iRetCode = LANDETRO.Common.CallHome.Send(NagWareHelper.GetEcomCHURL(),
                            sEcom,
                            sKey, iAction,sVersion,
                            LANDETRO.Common.CallHome.CallHomeType.WmonServer,NagWareHelper.GetBuild(), NagWareHelper.GetProductUniqueID(), iBuyStatus);

                    DebugHelper.LogInfo("AdvancedAutoCheck returned: " + iRetCode.ToString(), "LANDETRO.WebMonitor.GUI");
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
    }
}
