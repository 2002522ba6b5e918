/*
 * Code-behind for a search page that lets the user search in one of three ways: by user (filtered
 * by site and category), by site (filtered by user and category), or by category (filtered by user
 * and site), always within a date range. Page_Load sets the defaults on the first request and
 * fills the category list from a native library. The radio-button handlers switch which inputs are
 * visible. btnSearch_Click asks a remoting object over an IPC channel whether any results exist,
 * then either redirects the browser to a report page with the criteria in the query string or
 * shows a note. All feedback reaches the browser as script queued on
 * RadAjaxManager1.ResponseScripts.
 */
using Telerik.Web.UI;
using System;

namespace LANDETRO.WebMonitor.GUI
{
    using LANDETRO.WebMonitor.DataFactory.Base;
    using LANDETRO.WebMonitor.DataHandler;
    using LANDETRO.WebMonitor.GUI.Helpers;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Text;
    using System.Web;
    using System.Web.UI;
  

    /// <summary>
    /// Search Page
    /// 
    /// </summary>
    public class Search : SuperPage  
    {
        /// <summary>
        /// ASP.NET fills each protected control field with the server control of the same ID when
        /// the page is built; the handlers below read these fields and switch their visibility.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.WebControls.Image imgMain;
        protected System.Web.UI.WebControls.Label lblMain;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label lblSearchfor;
        protected System.Web.UI.WebControls.RadioButton rdbtnSearchForUser;
        protected System.Web.UI.WebControls.RadioButton rdbtnSearchForSite;
        protected System.Web.UI.WebControls.RadioButton rdbtnSearchForCategory;
        protected System.Web.UI.WebControls.Label lblWhere;
        protected System.Web.UI.WebControls.Label lblUser;
        /// <summary>
        /// A combo box rather than a text box, so its Text is whatever the user typed or picked;
        /// txtUserIp_ItemsRequested fills its items in pages of up to 50.
        /// </summary>
        protected RadComboBox txtUserIp;
        protected System.Web.UI.WebControls.Label lblUserNote;
        protected System.Web.UI.WebControls.Label lblSite;
        protected System.Web.UI.WebControls.TextBox txtSite;
        protected System.Web.UI.WebControls.Label lblSiteNote;
        protected System.Web.UI.WebControls.Label lblCategory;
        protected System.Web.UI.WebControls.DropDownList ddlCategories;
        protected System.Web.UI.WebControls.Label Label2;
        protected RadDatePicker dtDateFrom;
        protected System.Web.UI.WebControls.Label Label7;
        protected RadDatePicker dtDateTo;
        protected System.Web.UI.WebControls.Button btnSearch;
        protected RadAjaxManager RadAjaxManager1;

        /// <summary>
        /// Native entry point that returns the number of web categories; LoadCategories uses it as
        /// the loop bound. If the library cannot be loaded, the call throws and LoadCategories
        /// swallows the exception.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetWebCatCount();

        /// <summary>
        /// Returns the name at a zero-based index from 0 to count - 1; the marshaler converts the
        /// returned BSTR to a managed string.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetWebCatName(int i);

        /// <summary>
        /// Load Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults are set only on the first request. On postbacks the controls keep their
            // posted values, and the categories are not appended a second time, since Items.Add
            // only ever appends.
            if (!IsPostBack)
            {
                //default date
                this.dtDateFrom.SelectedDate = System.DateTime.Today;
                // Both dates default to today, so an untouched form passes the From/To check in
                // btnSearch_Click.
                this.dtDateTo.SelectedDate = System.DateTime.Today;

                //default selection
                this.rdbtnSearchForUser.Checked = true;

                LoadCategories();

                // Queues the client function ShowForUser so the browser's layout matches the
                // user-search radio button checked above.
                this.RadAjaxManager1.ResponseScripts.Add("ShowForUser()");
            }
        }

        /// <summary>
        /// Load Categories
        /// </summary>
        private void LoadCategories()
        {
            // Any exception is swallowed, including a failed native call, a null name or a
            // duplicate key. The dropdown keeps only the items added before the failure, which is
            // none if it happens inside the loop.
            try
            {
                int count = GetWebCatCount();
                // The SortedList keeps categories ordered by name using the default comparer.
                // Adding the same name twice throws ArgumentException, which ends the method
                // through the empty catch.
                SortedList sortedList = new SortedList();

                //recreate the categories
                if (count > 0)
                {
                    // A count of zero or less skips the loop, leaving only "All Categories" in the
                    // dropdown.
                    for (int i = 0; i < count; i++)
                    {
                        WebCategory category = new WebCategory();
                        category.Name = GetWebCatName(i);

                        // Comparison is on the upper-cased, trimmed name, so " rtg_shadow" is also
                        // skipped; the key added below keeps the name's original spelling.
                        if (category.Name.ToUpper().Trim() != "RTG_SHADOW")
                        {
                            sortedList.Add(category.Name, category);
                        }

                    }
                }

                // The first entry is "All Categories"; btnSearch_Click turns exactly this text
                // into an empty category, meaning no category filter.
                this.ddlCategories.Items.Add("All Categories");
                foreach (System.Collections.DictionaryEntry de in sortedList)
                {
                    // Only the keys (names) become items; the WebCategory values are not read
                    // again.
                    this.ddlCategories.Items.Add(de.Key.ToString());
                }

                // Selects by value; items added from a string use that string as both text and
                // value.
                this.ddlCategories.SelectedValue = "All Categories";                
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Fire on btnSearch click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSearch_Click(object sender, EventArgs e)
        {

            // Equal dates are allowed. From = today with To = yesterday shows the note and stops
            // before any channel is registered. The apostrophes in the message are pre-escaped as
            // \' because ShowErrorNote puts the text inside a single-quoted script string.
            if (this.dtDateFrom.SelectedDate.Value > this.dtDateTo.SelectedDate.Value)
            {
                //date mismatch 
                ShowErrorNote("\\'From\\' date cannot be after the \\'To\\' date.");
                // Returning here needs no cleanup, because the channel is only created below.
                return;
            }

            IpcClientChannel channel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);

            // bFound alone decides the outcome at the end: redirect if true, the "no results" note
            // if false. It stays false when an exception occurs.
            bool bFound = false;
            string sRedirectToPage = "";

            // Every query string starts "?IsSearch=true", and each branch appends its own
            // &-separated parameters.
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("?");
            sbQuery.Append("IsSearch=true");

            // Activator.GetObject only builds a proxy for IDBCore; a connection failure surfaces
            // on the first remote call and is caught below.
            try
            {
                // get the reference of remoting object
                IDBCore adBObj = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");

                //do the search based on the search option selected
                if (this.rdbtnSearchForUser.Checked)
                {
                    //search for categories that the user accessed
                    string sProcessedSiteName = this.txtSite.Text.Trim();

                    //remove the protocol if entered by the user
                    if (sProcessedSiteName.Contains("http://"))
                    { sProcessedSiteName = sProcessedSiteName.Replace("http://", ""); }
                    else if (sProcessedSiteName.Contains("https://"))
                    { sProcessedSiteName = sProcessedSiteName.Replace("https://", ""); }

                    string sCategoryName = this.ddlCategories.SelectedValue;
                    if (!sCategoryName.Equals("All Categories"))
                    {
                        sCategoryName = this.ddlCategories.SelectedValue;
                    }
                    else
                    {
                        sCategoryName = "";
                    }

                    // get the values to create the output strings

                    bFound = adBObj.UserSearchResultsFound(sProcessedSiteName,
                                                             sCategoryName,
                                                             this.dtDateFrom.SelectedDate.Value,
                                                             this.dtDateTo.SelectedDate.Value);

                    // FromPage records which filters were given: site only gives "Sites", category
                    // only gives "Categories", both give "Sites:Categories", and neither gives
                    // "Search".
                    if (bFound)
                    {
                        //prepare the querystring
                        string sFromPage = "";
                        if (!sProcessedSiteName.Trim().Equals(""))
                        {
                            sFromPage += "Sites";
                        }
                        if (!sCategoryName.Equals(""))
                        {
                            if (!sProcessedSiteName.Trim().Equals(""))
                            {
                                sFromPage += ":";
                            }
                            sFromPage += "Categories";
                        }
                        if (sFromPage.Equals(""))
                        {
                            sFromPage = "Search";
                        }

                        // Site is always appended, even when empty; Category is appended only when
                        // one was chosen. Dates go out as ToShortDateString, which follows the
                        // server's current culture, and are then URL-encoded.
                        sbQuery.Append(string.Format("&FromPage={0}", sFromPage));
                        sbQuery.Append(string.Format("&Site={0}", HttpUtility.UrlEncode(sProcessedSiteName)));

                        if (!sCategoryName.Equals(""))
                        {
                            sbQuery.Append(string.Format("&Category={0}", HttpUtility.UrlEncode(this.ddlCategories.SelectedValue)));
                        }
                        sbQuery.Append(string.Format("&DateFrom={0}", HttpUtility.UrlEncode(this.dtDateFrom.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append(string.Format("&DateTo={0}", HttpUtility.UrlEncode(this.dtDateTo.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append("&IsNonRef=false");

                        // The target page is set only when results exist; it is read at the end
                        // together with bFound.
                        sRedirectToPage = "UserReport.aspx";
                    }
                }
                else if (this.rdbtnSearchForSite.Checked)
                {
                    //search for users that accessed the sites

                    string sProcessedUserIp = this.txtUserIp.Text;

                    // With anonymization on, the combo box holds a hashed user, which is mapped
                    // back before querying. An empty result shows the note and returns; the
                    // finally block still unregisters the channel.
                    if (AnonymizationHelper.AnonymizationEnabled(Context)
                        && !string.IsNullOrEmpty(sProcessedUserIp))
                    {
                        string sUnHashed = AnonymizationHelper.UnHashUser(sProcessedUserIp);

                        if (string.IsNullOrEmpty(sUnHashed))
                        {
                            ShowErrorNote("No results found matching the criteria specified.");
                            return;
                        }

                        sProcessedUserIp = sUnHashed;
                    }


                    // Same mapping as in the user branch: "All Categories" becomes an empty
                    // string.
                    string sCategoryName = this.ddlCategories.SelectedValue;
                    if (!sCategoryName.Equals("All Categories"))
                    {
                        sCategoryName = this.ddlCategories.SelectedValue;
                    }
                    else
                    {
                        sCategoryName = "";
                    }

                    // get the values to create the output strings


                    bFound = adBObj.SiteSearchResultsFound(sProcessedUserIp.ToLower(),
                                                             sCategoryName,
                                                             this.dtDateFrom.SelectedDate.Value,
                                                             this.dtDateTo.SelectedDate.Value);

                    // The remote query received the user in lower case, while the checks and URL
                    // below use the text as entered. FromPage is "Users", "Categories",
                    // "Users:Categories" or "Search".
                    if (bFound)
                    {

                        //prepare the querystring
                        string sFromPage = "";
                        if (!sProcessedUserIp.Trim().Equals(""))
                        {
                            sFromPage += "Users";
                        }
                        if (!sCategoryName.Equals(""))
                        {
                            if (!sProcessedUserIp.Trim().Equals(""))
                            {
                                sFromPage += ":";
                            }
                            sFromPage += "Categories";
                        }
                        if (sFromPage.Equals(""))
                        {
                            sFromPage = "Search";
                        }
                        sbQuery.Append(string.Format("&FromPage={0}", sFromPage));

                        // With anonymization on, the user is hashed again before going into the
                        // URL, so the report page receives the hashed form rather than the value
                        // recovered above.
                        if (AnonymizationHelper.AnonymizationEnabled(Context)
                            && !string.IsNullOrEmpty(sProcessedUserIp))
                        {
                            sProcessedUserIp = AnonymizationHelper.HashUser(sProcessedUserIp);
                        }
                        // User is always appended, empty when no user was given.
                        sbQuery.Append(string.Format("&User={0}", HttpUtility.UrlEncode(sProcessedUserIp)));

                        if (!sCategoryName.Equals(""))
                        {
                            sbQuery.Append(string.Format("&Category={0}", HttpUtility.UrlEncode(this.ddlCategories.SelectedValue)));
                        }
                        sbQuery.Append(string.Format("&DateFrom={0}", HttpUtility.UrlEncode(this.dtDateFrom.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append(string.Format("&DateTo={0}", HttpUtility.UrlEncode(this.dtDateTo.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append("&IsNonRef=false");

                        sRedirectToPage = "SiteReport.aspx";
                    }
                }
                else if (this.rdbtnSearchForCategory.Checked)
                {
                    //search in category
                    string sProcessedUserIp = this.txtUserIp.Text;

                    // Same hashed-user handling as in the site branch, including the early return
                    // that still runs the finally block.
                    if (AnonymizationHelper.AnonymizationEnabled(Context)
                        && !string.IsNullOrEmpty(sProcessedUserIp))
                    {
                        string sUnHashed = AnonymizationHelper.UnHashUser(sProcessedUserIp);

                        if (string.IsNullOrEmpty(sUnHashed))
                        {
                            ShowErrorNote("No results found matching the criteria specified.");
                            return;
                        }

                        sProcessedUserIp = sUnHashed;
                    }

                    // The site is cleaned as in the user branch. This search takes no category,
                    // since the dropdown is hidden in this mode.
                    string sProcessedSiteName = this.txtSite.Text.Trim();

                    //remove the protocol if entered by the user
                    if (sProcessedSiteName.Contains("http://"))
                    { sProcessedSiteName = sProcessedSiteName.Replace("http://", ""); }
                    else if (sProcessedSiteName.Contains("https://"))
                    { sProcessedSiteName = sProcessedSiteName.Replace("https://", ""); }

                    // get the values to create the output strings


                    bFound = adBObj.CategorySearchResultsFound(sProcessedUserIp.ToLower(),
                                                            sProcessedSiteName,
                                                            this.dtDateFrom.SelectedDate.Value,
                                                            this.dtDateTo.SelectedDate.Value);

                    // FromPage is "Users", "Sites", "Users:Sites" or "Search".
                    if (bFound)
                    {
                        //prepare the querystring
                        string sFromPage = "";
                        if (!sProcessedUserIp.Trim().Equals(""))
                        {
                            sFromPage += "Users";
                        }
                        if (!sProcessedSiteName.Trim().Equals(""))
                        {
                            if (!sProcessedUserIp.Trim().Equals(""))
                            {
                                sFromPage += ":";
                            }
                            sFromPage += "Sites";
                        }
                        if (sFromPage.Equals(""))
                        {
                            sFromPage = "Search";
                        }
                        sbQuery.Append(string.Format("&FromPage={0}", sFromPage));

                        if (AnonymizationHelper.AnonymizationEnabled(Context)
                            && !string.IsNullOrEmpty(sProcessedUserIp))
                        {
                            sProcessedUserIp = AnonymizationHelper.HashUser(sProcessedUserIp);
                        }
                        // Both User and Site are appended even when empty, and no Category
                        // parameter is added here.
                        sbQuery.Append(string.Format("&User={0}", HttpUtility.UrlEncode(sProcessedUserIp)));
                                    
                        sbQuery.Append(string.Format("&Site={0}", HttpUtility.UrlEncode(sProcessedSiteName)));
                        
                        sbQuery.Append(string.Format("&DateFrom={0}", HttpUtility.UrlEncode(this.dtDateFrom.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append(string.Format("&DateTo={0}", HttpUtility.UrlEncode(this.dtDateTo.SelectedDate.Value.ToShortDateString())));
                        sbQuery.Append("&IsNonRef=false");

                        // The target page is set only when results exist.
                        sRedirectToPage = "CategoryReport.aspx";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, remote or local, is logged and then reported to the user the same
                // way as an empty result.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                bFound = false;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns after a failed
                // unhash, so a registered channel never outlives the request.
                ChannelHelper.UnregisterChannel(channel);
            }

            //redirect
            if (bFound)
            {
                // The redirect is done by client script, for example
                // UserReport.aspx?IsSearch=true&FromPage=Search&Site=&DateFrom=...&DateTo=...&IsNonRef=false.
                RadAjaxManager1.ResponseScripts.Add(string.Format("window.location = \"{0}{1}\";", sRedirectToPage, sbQuery.ToString()));
            }
            else
            {
                // Also reached after an exception, since the catch resets bFound.
                ShowErrorNote("No results found matching the criteria specified.");
            }
        }

        /// <summary>
        /// Queues DisplayWB with the message inside a single-quoted script literal, then
        /// HideSearchingMessage. Callers pass text whose apostrophes are already escaped.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            this.RadAjaxManager1.ResponseScripts.Add("DisplayWB('" + p_sErrorMessage + "');HideSearchingMessage()");
        }

        /// <summary>
        /// Queues the client function HideWB.
        /// </summary>
        private void HideErrorNote()
        {
            this.RadAjaxManager1.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// Fills the combo box with users, starting at the number of items it already holds and
        /// adding at most 50 per request.
        /// </summary>
        protected void txtUserIp_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)        
        {
            try
            {
                RadComboBox comboBox = (RadComboBox)o;

                LANDETRO.WebMonitor.DataHandler.Search dh = new LANDETRO.WebMonitor.DataHandler.Search();
                ArrayList lst = null;

                // With anonymization on, the typed text is not used as a filter: the full list is
                // fetched with an empty string, and each entry is hashed below.
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    lst = dh.GetUserList(string.Empty);
                }
                else
                {
                    lst = dh.GetUserList(e.Text.Trim());
                }

                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    ArrayList lstNew = new ArrayList();
                    // Each entry is converted with ToString before hashing, so the combo box shows
                    // only hashed names.
                    foreach (object sLoginName in lst)
                    {
                        string sHashedLogin = AnonymizationHelper.HashUser(sLoginName.ToString());
                        lstNew.Add(sHashedLogin);
                    }

                    lst = lstNew;
                }


                // NumberOfItems is how many items the combo box already holds. With 50 loaded and
                // 120 users, items 50 to 99 are added and endOffset becomes 100; the next request
                // adds 100 to 119.
                int itemOffset = e.NumberOfItems;
                int numItemsFromDB = 50;
                int endOffset = itemOffset + numItemsFromDB;

                // Clamps the page end to the list size; if the offset is already past the end, the
                // loop adds nothing.
                if (endOffset > lst.Count)
                {
                    endOffset = lst.Count;
                }


                for (int i = itemOffset; i < endOffset; i++)
                {
                    RadComboBoxItem item = new RadComboBoxItem(lst[i].ToString());
                    comboBox.Items.Add(item);
                }

                // The message counts from the first item to endOffset, for example "Items 1-100
                // out of 120".
                if (lst.Count > 0)
                {
                    e.Message = string.Format("Items <b>1</b>-<b>{0}</b> out of <b>{1}</b>",
                        endOffset.ToString(), lst.Count.ToString());
                }
                else
                {
                    e.Message = "No matches";
                }
            }
            catch (Exception exc)
            {
                // On failure the message is "No matches" and the error is logged; any items added
                // before the failure stay in the combo box.
                e.Message = "No matches";
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region "Radio Buttons events"
        /// <summary>
        /// Each radio button's handler calls the one layout method for its search mode.
        /// </summary>
        protected void rdbtnSearchForUser_CheckedChanged(object sender, EventArgs e)
        {
            LoadControlsForUserSearch();
        }

        protected void rdbtnSearchForSite_CheckedChanged(object sender, EventArgs e)
        {
            LoadControlsForSiteSearch();
        }

        protected void rdbtnSearchForCategory_CheckedChanged(object sender, EventArgs e)
        {
            LoadControlsForCategorySearch();
        }
        #endregion

        /// <summary>
        /// Search for user: the user input is hidden, and the site and category inputs are shown.
        /// </summary>
        private void LoadControlsForUserSearch()
        {
            //change the control enable control
            this.lblUser.Visible = false;
            this.lblUserNote.Visible = false;
            this.txtUserIp.Visible = false;
            this.lblSite.Visible = true;
            this.lblSiteNote.Visible = true;
            this.txtSite.Visible = true;
            this.lblCategory.Visible = true;
            this.ddlCategories.Visible = true;
        }

        /// <summary>
        /// Search in category: the user and site inputs are shown, and the category list is hidden.
        /// </summary>
        private void LoadControlsForCategorySearch()
        {
            //change the control enable control
            this.lblUser.Visible = true;
            this.lblUserNote.Visible = true;
            this.txtUserIp.Visible = true;
            this.lblSite.Visible = true;
            this.lblSiteNote.Visible = true;
            this.txtSite.Visible = true;
            this.lblCategory.Visible = false;
            this.ddlCategories.Visible = false;
        }

        /// <summary>
        /// Search for site: the user and category inputs are shown, and the site input is hidden.
        /// </summary>
        private void LoadControlsForSiteSearch()
        {
            //change the control enable control
            this.lblUser.Visible = true;
            this.lblUserNote.Visible = true;
            this.txtUserIp.Visible = true;
            this.lblSite.Visible =false;
            this.lblSiteNote.Visible =false;
            this.txtSite.Visible = false;
            this.lblCategory.Visible =true;
            this.ddlCategories.Visible = true;
        }
    }
}
