/*
 * Renders a dashboard of dockable widgets and two status indicators, and keeps the user's layout
 * and refresh choice in cookies. Page_Init first checks over IPC that the data service answers; if
 * it does not, every widget and refresh control is disabled and an error panel is shown. Otherwise
 * it sets the status labels from native calls, restores the auto-refresh settings from a cookie on
 * the first request, and rebuilds every open dock from the list that CurrentDockStates reads from
 * a cookie, or from a two-dock default. Each widget checkbox handler adds or closes one dock,
 * whose user control LoadWidget picks by the dock's Tag. The layout's save event writes all dock
 * states back to the same cookie, and its load event places the rebuilt docks by zone and index.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using Telerik.Web.UI;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.ActiveDirectory;
using System.Web.Caching;
using LANDETRO.WebMonitor.Common;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public class iDashboard : Page
    {
        /// <summary>
        /// Server controls declared in the page markup, bound to these fields by matching ID.
        /// </summary>
        protected HtmlForm form1;
        protected RadScriptManager RadScriptManager1;
        protected Panel pnlError;
        protected Label lblError;
        protected RadWindowManager RadWindowManager1;
        protected RadWindow maxWindow;
        /// <summary>
        /// One checkbox per widget: checking adds its dock, unchecking closes it, and both
        /// LoadWidget and dock_Command set these to match the docks actually shown.
        /// </summary>
        protected CheckBox chkBtnLatestBlockedUsers;
        protected CheckBox chkBtnLatestBlockedThreats;
        protected CheckBox chkBtnLatestBlockedCategories;
        protected CheckBox chkBtnTopCatsByBW;
        protected CheckBox chkBtnTopCatsByHits;
        protected CheckBox chkBtnHitsBWChart;
        protected CheckBox chkBtnTopBlockedCats;
        protected CheckBox chkBtnTodaysStats;
        protected CheckBox chkBtnHitsOverTime;
        protected CheckBox chkBtnBWUsage;
        protected UpdatePanel UpdatePanel3;
        /// <summary>
        /// Each tick raises RefreshTimer_Tick, which only repopulates the status labels; Interval
        /// is in milliseconds, so stored seconds are multiplied by 1000 before being assigned.
        /// </summary>
        protected System.Web.UI.Timer RefreshTimer;
        protected Label Label4;
        protected System.Web.UI.WebControls.Image imgWebSecurityStatus;
        protected Label txtWebSecurityStatus;
        protected Label Label23;
        protected System.Web.UI.WebControls.Image imgWebFilterStatus;
        protected Label txtWebFilterStatus;
        protected CheckBox chkbxAutoRefresh;
        protected Label Label6;
        /// <summary>
        /// Holds the refresh period in seconds; PopulateCombobox fills it with the only five values
        /// the code accepts.
        /// </summary>
        protected DropDownList cmbRefreshTime;
        protected Label Label12;
        protected UpdatePanel UpdatePanel2;
        protected RadDockLayout RadDockLayout1;
        protected RadDockZone RadDockZone1;
        protected Label loadinggiftitlelable;
        protected System.Web.UI.WebControls.Image Image1;
        protected Label Label1;
        protected UpdatePanel UpdatePanel1;

        /// <summary>
        /// Returns the dashboard held by DashboardHandler. When none exists, or auto-refresh is
        /// off, it first asks the handler for a one-time load from the request's database root path
        /// and then reads the dashboard again, so the result comes from the handler's state after
        /// the load rather than from the first lookup. With auto-refresh on and a dashboard already
        /// registered, the existing one is returned untouched. The checkbox state is read on each
        /// access, so the branch taken depends on when in the page cycle this is called.
        /// </summary>
        public IDashboard DbObj
        {
            get
            {
                IDashboard DbObj = DashboardHandler.GetDashboard();

                string DBPath;

                if (DbObj==null || chkbxAutoRefresh.Checked==false)
                {
                    
                    DBPath = DBHelper.GetDBRootPath(Request);

                    DashboardHandler.getOneTimeDB(DBPath);

                }

                return DashboardHandler.GetDashboard();
            }
        }

        /// <summary>
        /// Per-request cache for CurrentDockStates; null means the cookie has not been read yet
        /// during this request.
        /// </summary>
        private List<DockState> _currentDockStates;

        public bool ServiceFound
        {
            get;
            set;
        }

        /// <summary>
        /// Native entry points from the unmanaged library; the integer argument selects the
        /// component or engine queried, and only PopulateStatus interprets the results.
        /// </summary>
        [DllImport("wmlh.dll")]

        public static extern int GetState(int ComponentID);

        [DllImport("wmlh.dll")]

        public static extern int GetAVState(int AVNumber);

        /// <summary>
        /// The BStr marshalling turns the native string into a managed one, which PopulateStatus
        /// then trims and lowercases before comparing.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetVirusStatus(int AVNumber);

        /// <summary>
        /// Lazily builds the dock list from the "DynamicDBDockStates" request cookie, whose value
        /// is DockState strings joined by '|', the same format RadDockLayout1_SaveDockLayout
        /// writes. For example, a value "A|B" gives two states, deserialized in order. A present
        /// but empty cookie yields an empty list, meaning the user closed everything, and no
        /// defaults are added; only a missing cookie falls back to the built-in two-dock layout.
        /// </summary>
        private List<DockState> CurrentDockStates
        {
            get
            {
                if (_currentDockStates == null)
                {
                    _currentDockStates = new List<DockState>();
                    HttpCookie picker = this.Page.Request.Cookies.Get("DynamicDBDockStates");

                    if (picker != null)
                    {
                        string pickerValue = picker.Value;

                        if (pickerValue != null && pickerValue != "")
                        {
                            string[] dockstates = pickerValue.Split('|');
                            foreach (string dockstate in dockstates)
                            {
                                // Nothing here catches a deserialization failure, so it reaches
                                // the caller: RadDockLayout1_LoadDockLayout catches and logs it,
                                // while the loop in Page_Init does not.
                                DockState state = DockState.Deserialize(dockstate);
                                _currentDockStates.Add(state);
                            }
                        }
                        else
                        {
                            // An empty cookie value is kept as an empty list, so a user who closed
                            // every dock is not given the default docks again.
                            _currentDockStates = new List<DockState>();
                        }
                    }
                    else
                    {
                        string temp = "{\"UniqueName\":\"Today\\u0027s Statistics\",\"DockZoneID\":\"RadDockZone1\",\"Width\":\"450px\",\"Height\":\"250px\",\"ExpandedHeight\":\"0\",\"Top\":\"0px\",\"Left\":\"0px\",\"Resizable\":\"False\",\"Closed\":\"False\",\"Collapsed\":\"False\",\"Pinned\":\"False\",\"Title\":\"Today\\u0027s Statistics\",\"Text\":\"\",\"Tag\":\"TodaysStats\",\"Index\":\"0\"}|{\"UniqueName\":\"Hits and Bandwidth Chart\",\"DockZoneID\":\"RadDockZone1\",\"Width\":\"450px\",\"Height\":\"250px\",\"ExpandedHeight\":\"0\",\"Top\":\"0px\",\"Left\":\"0px\",\"Resizable\":\"False\",\"Closed\":\"False\",\"Collapsed\":\"False\",\"Pinned\":\"False\",\"Title\":\"Hits and Bandwidth Chart\",\"Text\":\"\",\"Tag\":\"HitsBWChart\",\"Index\":\"1\"}";

                        _currentDockStates = new List<DockState>();
                        string[] dockstates = temp.Split('|');
                        foreach (string dockstate in dockstates)
                        {
                            DockState state = DockState.Deserialize(dockstate);
                            _currentDockStates.Add(state);
                        }

                    }
                }
                return _currentDockStates;
            }
            set
            {
                _currentDockStates = value;
            }
        }


        /// <summary>
        /// Runs on every request, including postbacks and async postbacks, because the dynamically
        /// created docks and their triggers must be rebuilt each time before the layout restores
        /// their state.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if (CheckForService()) //Check if attendant service is running. We cannot process the page if it is not running.
            {
                // Seconds; it is used for the dropdown and, multiplied by 1000, for the timer and
                // for RegisterDashboard.
                int refreshTime = 30; //Default refresh time

                // Status labels are refreshed on every request, not only when the timer ticks.
                PopulateStatus();

                // Only on the first request is the dropdown filled and the refresh settings read
                // from the cookie; postbacks keep the control values already posted.
                if (IsCallback == false && IsPostBack == false)
                {

                    PopulateCombobox();

                    try
                    {

                        // The cookie value is "<bool>,<seconds>" as written by SetRefreshCookie,
                        // e.g. "True,60", which enables the timer at 60000 ms and selects 60 in
                        // the dropdown.
                        string refreshString = CookieHelper.GetIDashboardRefreshCookieValue(Server, Request);

                        // No stored preference: manual refresh with 30 seconds preselected.
                        if (refreshString.Equals("") == true)
                        {

                            chkbxAutoRefresh.Checked = false;

                            cmbRefreshTime.SelectedValue = "30";

                            RefreshTimer.Enabled = false;

                        }
                        else
                        {

                            string[] refreshStrings = new string[2];

                            refreshStrings = refreshString.Split(',');

                            // Convert.ToBoolean accepts "True"/"False" (any case); any other text
                            // throws, and the outer catch then resets the cookie.
                            bool refreshEnabled = Convert.ToBoolean(refreshStrings[0]);

                            if (refreshEnabled)//If dashboard is registered as automatically refreshed 
                            {
                                chkbxAutoRefresh.Checked = true;

                                try
                                {

                                    // A missing second part ("True") or a non-numeric one throws
                                    // here and falls back to 30 seconds.
                                    refreshTime = Convert.ToInt32(refreshStrings[1]);
                                }

                                catch
                                {
                                    refreshTime = 30;
                                }

                                //Start the timer
                                refreshTime = refreshTime * 1000;

                                // The interval is set in milliseconds, then refreshTime goes back
                                // to seconds so the dropdown and RegisterDashboard below get the
                                // seconds value.
                                RefreshTimer.Enabled = true;

                                RefreshTimer.Interval = refreshTime;

                                refreshTime = refreshTime / 1000;

                            }
                            else //Dashboard is not registered as automatically refreeshed. Set to manual refresh.
                            {

                                chkbxAutoRefresh.Checked = false;

                                try
                                {

                                    // The period is kept even when auto-refresh is off, so the
                                    // dropdown shows the user's last choice.
                                    refreshTime = Convert.ToInt32(refreshStrings[1]);
                                }

                                catch
                                {
                                    refreshTime = 30;
                                }

                                refreshTime = refreshTime * 1000;
                                refreshTime = refreshTime / 1000;

                                RefreshTimer.Enabled = false;

                            }

                            // The value must be one of the five dropdown items; an unlisted value
                            // such as "45" throws, landing in the outer catch, which clears the
                            // cookie and selects 30.
                            cmbRefreshTime.SelectedValue = refreshTime.ToString();
                        }

                    }
                    catch (Exception)
                    {
                        // Reached for an unparsable cookie or unlisted period; the cookie is
                        // overwritten with an empty value so the next first request takes the "no
                        // preference" path.
                        DebugHelper.LogWarning("Refresh Cookie is not initialised!", "LANDETRO.WebMonitor.GUI");

                        CookieHelper.SetIDashboardRefreshCookie("", this.Response);

                        chkbxAutoRefresh.Checked = false;

                        cmbRefreshTime.SelectedValue = "30";

                        RefreshTimer.Enabled = true;

                    }

                }

                try
                {
                    // Registration with DashboardHandler happens here only on the first request;
                    // later changes re-register through SetRefreshCookie.
                    if (IsPostBack == false && IsCallback == false)
                    {
                        if (chkbxAutoRefresh.Checked == true)
                            DashboardHandler.RegisterDashboard(refreshTime * 1000, DBHelper.GetDBRootPath(Request));
                    }
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }



                // Docks closed in the saved state are skipped, so a dock closed by RemoveDock or
                // its close button stays gone once the layout has saved that state.
                for (int i = 0; i < this.CurrentDockStates.Count; i++)
                {
                    if (CurrentDockStates[i].Closed == false)
                    {
                        // Each dock goes into the layout, not a zone;
                        // RadDockLayout1_LoadDockLayout then assigns its saved zone and index. The
                        // trigger and the widget are attached only after the dock is in the
                        // control tree.
                        RadDock RadDockTemp = CreateDockFromState(CurrentDockStates[i]);
                        this.RadDockLayout1.Controls.Add(RadDockTemp);
                        CreateSaveStateTrigger(RadDockTemp);
                        LoadWidget(RadDockTemp);
                    }

                }
            }
            else
            {
                // Without the service no docks are built, and all widget checkboxes and refresh
                // controls are disabled so no handler can try to load data.
                chkBtnBWUsage.Enabled = false;
                chkBtnHitsBWChart.Enabled = false;
                chkBtnHitsOverTime.Enabled = false;

                chkBtnLatestBlockedThreats.Enabled = false;
                chkBtnLatestBlockedUsers.Enabled = false;

                chkBtnTodaysStats.Enabled = false;
                chkBtnTopBlockedCats.Enabled = false;
                chkBtnTopCatsByBW.Enabled = false;
                chkBtnTopCatsByHits.Enabled = false;

                chkbxAutoRefresh.Enabled = false;

                chkBtnLatestBlockedCategories.Enabled = false;

                cmbRefreshTime.Enabled = false;

                chkbxAutoRefresh.Enabled = false;

                pnlError.Visible = true;

                lblError.Text = "Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.";
            }
        }

        /// <summary>
        /// Makes dock moves and dock commands post back, and registers both events as async
        /// triggers of UpdatePanel1 so they cause a partial update. These postbacks are what give
        /// the layout a request in which to save a changed position or a closed dock to the cookie.
        /// </summary>
        private void CreateSaveStateTrigger(RadDock dock)
        {
            dock.AutoPostBack = true;
            dock.CommandsAutoPostBack = true;


            AsyncPostBackTrigger trigger = new AsyncPostBackTrigger();
            trigger.ControlID = dock.ID;
            trigger.EventName = "DockPositionChanged";

            UpdatePanel1.Triggers.Add(trigger);

            trigger = new AsyncPostBackTrigger();
            trigger.ControlID = dock.ID;
            trigger.EventName = "Command";

            UpdatePanel1.Triggers.Add(trigger);
        }

        /// <summary>
        /// Refresh periods in seconds, with the same text and value; Page_Init and SetRefreshCookie
        /// rely on SelectedValue being one of these numbers.
        /// </summary>
        private void PopulateCombobox()
        {

            ListItem item1 = new ListItem("15", "15");

            cmbRefreshTime.Items.Add(item1);


            ListItem item2 = new ListItem("30", "30");

            cmbRefreshTime.Items.Add(item2);


            ListItem item3 = new ListItem("60", "60");

            cmbRefreshTime.Items.Add(item3);


            ListItem item4 = new ListItem("90", "90");
            cmbRefreshTime.Items.Add(item4);


            ListItem item5 = new ListItem("120", "120");
            cmbRefreshTime.Items.Add(item5);

        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads the user control matching the dock's Tag into the dock and checks the widget's
        /// checkbox, so docks rebuilt from a cookie show as selected. A dock with an empty Tag gets
        /// no content. Any exception, from loading the control or adding it, is logged and the dock
        /// is left as it is.
        /// </summary>
        private void LoadWidget(RadDock dock)
        {
            try
            {
                Control ucWidget = null;

                if (string.IsNullOrEmpty(dock.Tag))
                {
                    return;
                }
                else
                {

                    switch (dock.Tag)
                    {
                        // These tag strings are stored in the layout cookie, so renaming one stops
                        // docks saved under the old tag from getting their content.
                        case "LastestBlocked":
                            ucWidget = LoadControl("LatestBlockedRequests.ascx");
                            chkBtnLatestBlockedUsers.Checked = true;
                            break;
                        case "LastestBlockedThreats":
                            ucWidget = LoadControl("LatestBlockedThreats.ascx");
                            chkBtnLatestBlockedThreats.Checked = true;
                            break;
                        case "LastestBlockedCategories":
                            ucWidget = LoadControl("LatestBlockedCategories.ascx");
                            chkBtnLatestBlockedCategories.Checked = true;
                            break;
                        case "TopCategoriesBW":
                            ucWidget = LoadControl("TopCategoriesByBandwidth.ascx");
                            chkBtnTopCatsByBW.Checked = true;
                            break;
                        case "TopCategoriesHits":
                            ucWidget = LoadControl("TopCategoriesByHits.ascx");
                            chkBtnTopCatsByHits.Checked = true;
                            break;
                        case "TopBlockedCats":
                            ucWidget = LoadControl("TopBlockedCategoriesByHits.ascx");
                            chkBtnTopBlockedCats.Checked = true;
                            break;
                        case "TodaysStats":
                            ucWidget = LoadControl("TodaysStats.ascx");
                            chkBtnTodaysStats.Checked = true;
                            break;
                        case "HitsOverTime":
                            ucWidget = LoadControl("HitsOverTime.ascx");
                            chkBtnHitsOverTime.Checked = true;
                            break;
                        case "BWUsage":
                            ucWidget = LoadControl("BandwidthUsageTrends.ascx");
                            chkBtnBWUsage.Checked = true;
                            break;
                        case "HitsBWChart":
                            ucWidget = LoadControl("HitsBandwidthChart.ascx");
                            chkBtnHitsBWChart.Checked = true;
                            break;

                    }
                    // The widget is added to the dock's content area, not to the dock's own
                    // control collection.
                    dock.ContentContainer.Controls.Add(ucWidget);
                }
            }
            catch (Exception ex)
            {
                // A failing widget is logged without stopping the remaining docks from loading.
                DebugHelper.LogWarning("Error loading user control(ascx)", "LANDETRO.WebMonitor.GUI");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");

            }
        }

        /// <summary>
        /// Rebuilds a dock from saved state. The ID is "RadDock" plus the UniqueName with
        /// apostrophes removed, e.g. "Today's Statistics" gives "RadDockTodays Statistics".
        /// ApplyState restores size, title, tag, closed and collapsed flags, and the close and
        /// collapse commands are added afterwards. Only docks rebuilt through this method get
        /// dock_Command attached, which is what unchecks a widget's checkbox when its close button
        /// is used.
        /// </summary>
        private RadDock CreateDockFromState(DockState dockState)
        {
            RadDock radDock = new RadDock();

            radDock.DockMode = DockMode.Docked;
            radDock.ID = string.Format("RadDock{0}", dockState.UniqueName.Replace("'", ""));
            radDock.ApplyState(dockState);

            //Change font size of dashboard items
            radDock.Attributes.Add("style", "font-size:11px;");

            //Handle the dock commands so that closing a widget unchecks its checkbox
            radDock.Command += new DockCommandEventHandler(dock_Command);

            //Add the dock close/shrink buttons
            radDock.Commands.Add(new DockCloseCommand());
            radDock.Commands.Add(new DockExpandCollapseCommand());

            return radDock;
        }

        //Command event handler for docked windows
        private void dock_Command(object sender, DockCommandEventArgs e)
        {
            // Only the Close command is handled; expand/collapse needs no checkbox change.
            if (e.Command.Name.Equals("Close")) //If close is clicked
            {

                RadDock dock = (RadDock)sender;

                CheckBox chkbx=null;

                // The cases must match the titles passed to CreateDock, since those titles become
                // the UniqueName saved in the cookie.
                switch (dock.UniqueName)
                {

                    case "Bandwidth Usage Trends":
                        chkbx = chkBtnBWUsage;                        
                        break;

                    case "Hits Over Time":
                        chkbx = chkBtnHitsOverTime;                        
                        break;

                    case "Today's Statistics":
                        chkbx = chkBtnTodaysStats;
                        break;

                    case "Top Blocked Categories":
                        chkbx = chkBtnTopBlockedCats;                        
                        break;

                    case "Top Categories(Sites)":
                        chkbx = chkBtnTopCatsByHits;                        
                        break;

                    case "Top Categories(Bandwidth)":
                        chkbx = chkBtnTopCatsByBW;                        
                        break;

                    case "Last Blocked Categories":
                         chkbx = chkBtnLatestBlockedCategories;                        
                        break;

                    case "Last Blocked Security Threats":
                        chkbx = chkBtnLatestBlockedThreats;                        
                        break;

                    case "Last Blocked Requests":
                        chkbx = chkBtnLatestBlockedUsers;                   
                        break;

                    case "Hits and Bandwidth Chart":
                        chkbx = chkBtnHitsBWChart;
                        break;
                }

                // The checkbox is cleared on the server and, through the script below, in the
                // browser, so the browser copy matches even if the partial update does not
                // re-render it.
                chkbx.Checked = false;

                System.Web.UI.ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "document.getElementById('" + chkbx.ClientID + "').checked=false", true);
            }
        }

        /// <summary>
        /// Builds a new, empty dock whose title is also its UniqueName and the suffix of its ID.
        /// Height is fixed at 250 pixels and width comes from the caller (450, or 900 for the two
        /// trend charts). While auto-refresh is on the dock is pinned and cannot be dragged,
        /// matching what chkbxAutoRefresh_CheckedChanged does to existing docks. No Tag is set
        /// here; callers set it before LoadWidget.
        /// </summary>
        private RadDock CreateDock(string dockTitle, int width)
        {

            // Read before the new dock exists; the property call also fills the dock-state cache
            // if it is still empty.
            int count = CurrentDockStates.Count;

            RadDock radDock;

            radDock = new RadDock();
            radDock.DockMode = DockMode.Docked;
            radDock.UniqueName = dockTitle;
            radDock.ID = string.Format("RadDock{0}", radDock.UniqueName);
            radDock.Title = dockTitle;

            //Change font size of dashboard items
            radDock.Attributes.Add("style", "font-size:11px;");

            radDock.Width = Unit.Pixel(width);
            radDock.Height = Unit.Pixel(250);

            if (chkbxAutoRefresh.Checked == true)
            {
                radDock.Pinned = true;
                radDock.EnableDrag = false;
            }


            //Add the dock close/shrink buttons
            radDock.Commands.Add(new DockCloseCommand());
            radDock.Commands.Add(new DockExpandCollapseCommand());

            return radDock;
        }

        /// <summary>
        /// Writes every dock registered with the layout to the "DynamicDBDockStates" cookie in the
        /// format CurrentDockStates reads. Each DockState is appended in its string form and joined
        /// by '|', e.g. two docks give "state1|state2". With no docks the value is empty, which the
        /// reader keeps as an empty layout instead of restoring the defaults. The cookie lasts one
        /// month from today, and a failure is logged without affecting the page.
        /// </summary>
        protected void RadDockLayout1_SaveDockLayout(object sender, DockLayoutEventArgs e)
        {
            try
            {
                //Save to cookies instead of session
                HttpCookie picker = this.Page.Response.Cookies.Get("DynamicDBDockStates");

                if (picker == null)
                {
                    picker = new HttpCookie("DynamicDBDockStates");
                    this.Page.Response.Cookies.Add(picker);
                }

                List<DockState> states = ((RadDockLayout)sender).GetRegisteredDocksState();

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < states.Count; i++)
                {
                    sb.Append(states[i]);
                    sb.Append("|");
                }

                // Removes the trailing separator left by the loop; with no states the builder is
                // empty and nothing is removed.
                if (sb.Length > 1)
                {
                    sb.Remove(sb.Length - 1, 1);

                }

                picker.Expires = DateTime.Today.AddMonths(1);

                picker.Value = sb.ToString();


            }
            catch (Exception ex)
            {

                DebugHelper.LogWarning("Error saving dock layout", "LANDETRO.WebMonitor.GUI");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Tells the layout where to put each dock, keyed by UniqueName, using the same list
        /// Page_Init rebuilt the docks from, so the dock IDs and positions match. Errors, including
        /// a bad cookie segment, are logged and the docks keep their default placement.
        /// </summary>
        protected void RadDockLayout1_LoadDockLayout(object sender, DockLayoutEventArgs e)
        {
            try
            {
                foreach (var dockState in this.CurrentDockStates)
                {
                    e.Positions[dockState.UniqueName] = dockState.DockZoneID;
                    e.Indices[dockState.UniqueName] = dockState.Index;
                }
            }
            catch(Exception ex)
            {
                DebugHelper.LogWarning("Error loading dock layout", "LANDETRO.WebMonitor.GUI");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Adds or closes the "Last Blocked Requests" dock. The same steps apply in the other
        /// widget handlers: build the dock, add it to the zone, register its async triggers, set
        /// its Tag, and load its control.
        /// </summary>
        protected void chkBtnLatestBlockedUsers_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnLatestBlockedUsers.Checked == true)
            {
                RadDock newRadDock = CreateDock("Last Blocked Requests", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    // Tag must be set before LoadWidget, which chooses the control from it; it is
                    // also saved in the layout so the dock can be rebuilt later.
                    newRadDock.Tag = "LastestBlocked";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                // Unchecking marks the dock closed rather than removing it, so the next saved
                // state records it as closed.
                RemoveDock("Last Blocked Requests");
            }

            // Calls the client-side hideLoadingGif function once the partial update reaches the
            // browser; every widget handler registers it under the same key.
            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);
        }

        protected void chkBtnLatestBlockedCategories_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnLatestBlockedCategories.Checked == true)
            {
                RadDock newRadDock = CreateDock("Last Blocked Categories", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    // This tag loads LatestBlockedCategories.ascx and checks
                    // chkBtnLatestBlockedCategories in LoadWidget.
                    newRadDock.Tag = "LastestBlockedCategories";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Last Blocked Categories");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }

        protected void chkBtnLatestBlockedThreats_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnLatestBlockedThreats.Checked == true)
            {
                // This title is also the key dock_Command uses to find chkBtnLatestBlockedThreats
                // when the dock is closed.
                RadDock newRadDock = CreateDock("Last Blocked Security Threats", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);
                    newRadDock.Tag = "LastestBlockedThreats";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Last Blocked Security Threats");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }

        protected void chkBtnTopCatsByBW_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnTopCatsByBW.Checked == true)
            {
                // The parentheses in the title are part of the UniqueName and of the dock ID, and
                // must match the dock_Command case.
                RadDock newRadDock = CreateDock("Top Categories(Bandwidth)", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);
                    newRadDock.Tag = "TopCategoriesBW";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Top Categories(Bandwidth)");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }


        protected void chkBtnTopCatsByHits_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnTopCatsByHits.Checked == true)
            {
                // Unlike its checkbox name, this dock is titled "(Sites)"; the title is what
                // RemoveDock and dock_Command compare against.
                RadDock newRadDock = CreateDock("Top Categories(Sites)", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "TopCategoriesHits";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Top Categories(Sites)");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }

        protected void chkBtnTopBlockedCats_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnTopBlockedCats.Checked == true)
            {
                // The title and the tag "TopBlockedCats" must both stay as they are for saved
                // layouts to map back to this checkbox and control.
                RadDock newRadDock = CreateDock("Top Blocked Categories", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "TopBlockedCats";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Top Blocked Categories");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);
        }

        protected void chkBtnTodaysStats_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnTodaysStats.Checked == true)
            {
                // This title matches the UniqueName of the first default dock, so the default and
                // a user-added dock are the same widget.
                RadDock newRadDock = CreateDock("Today's Statistics", 450);


                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "TodaysStats";
                    LoadWidget(newRadDock);
                }


            }
            else
            {
                RemoveDock("Today's Statistics");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);
        }

        protected void chkBtnHitsOverTime_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnHitsOverTime.Checked == true)
            {
                // One of two double-width (900 px) docks; the rest use 450 px.
                RadDock newRadDock = CreateDock("Hits Over Time", 900);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "HitsOverTime";
                    LoadWidget(newRadDock);
                }


            }
            else
            {
                RemoveDock("Hits Over Time");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }
        protected void chkBtnHitsBWChart_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnHitsBWChart.Checked == true)
            {
                // Matches the second default dock's UniqueName and Tag.
                RadDock newRadDock = CreateDock("Hits and Bandwidth Chart", 450);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "HitsBWChart";
                    LoadWidget(newRadDock);
                }


            }
            else
            {
                RemoveDock("Hits and Bandwidth Chart");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);
        }

        protected void chkBtnBWUsage_CheckedChanged(object sender, EventArgs e)
        {
            if (chkBtnBWUsage.Checked == true)
            {
                // Double-width dock whose tag "BWUsage" loads BandwidthUsageTrends.ascx.
                RadDock newRadDock = CreateDock("Bandwidth Usage Trends", 900);

                if (!RadDockZone1.Controls.Contains(newRadDock))
                {
                    this.RadDockZone1.Controls.Add(newRadDock);

                    CreateSaveStateTrigger(newRadDock);

                    newRadDock.Tag = "BWUsage";
                    LoadWidget(newRadDock);
                }

            }
            else
            {
                RemoveDock("Bandwidth Usage Trends");
            }

            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "script", "hideLoadingGif();", true);

        }

        /// <summary>
        /// Marks the first dock in RadDockZone1 whose UniqueName equals the title as closed; the
        /// dock stays in the zone until a later request skips rebuilding it. A title with no match
        /// changes nothing.
        /// </summary>
        private void RemoveDock(string dockTitle)
        {
            foreach (RadDock dock in RadDockZone1.Docks)
            {
                if (dock.UniqueName.Equals(dockTitle))
                {
                    dock.Closed = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Forces UpdatePanel2 to re-render, then pins and locks every dock while auto-refresh is
        /// on, or unpins and unlocks them when it is off, before storing the new setting.
        /// </summary>
        protected void chkbxAutoRefresh_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePanel2.Update();

            foreach (RadDock dock in RadDockZone1.Docks)
            {

                if (chkbxAutoRefresh.Checked == true)
                {
                    dock.Pinned = true;
                    dock.EnableDrag = false;
                }
                else
                {
                    dock.Pinned = false;
                    dock.EnableDrag = true;
                }
            }
            SetRefreshCookie();
        }

        /// <summary>
        /// Changing the period only stores it; the timer and registration change through
        /// SetRefreshCookie.
        /// </summary>
        protected void cmbRefreshTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetRefreshCookie();
        }

        /// <summary>
        /// Builds "&lt;bool&gt;,&lt;seconds&gt;" from the checkbox and dropdown, e.g. on with 60
        /// gives "True,60", sets the timer to 60000 ms and registers the dashboard with that
        /// interval. Off with 60 gives "False,60" and stops the timer without registering. The bool
        /// text comes from bool.ToString, so Convert.ToBoolean in Page_Init parses it back.
        /// </summary>
        private void SetRefreshCookie()
        {
            string refreshString = "";

            int refreshTime = Convert.ToInt32(cmbRefreshTime.SelectedValue) * 1000;

            if (chkbxAutoRefresh.Checked)
            {
                bool refreshEnabled = true;

                refreshString = refreshEnabled.ToString() + ",";

                RefreshTimer.Enabled = true;

                RefreshTimer.Interval = refreshTime;

                DashboardHandler.RegisterDashboard(refreshTime, DBHelper.GetDBRootPath(Request));

            }
            else
            {

                refreshString = false.ToString() + ",";

                RefreshTimer.Enabled = false;
            }


            refreshString += cmbRefreshTime.SelectedValue;

            CookieHelper.SetIDashboardRefreshCookie(refreshString, this.Response);
        }
        /// <summary>
        /// Only the status labels are updated by this handler.
        /// </summary>
        protected void RefreshTimer_Tick(object sender, EventArgs e)
        {
            PopulateStatus();
        }

        /// <summary>
        /// Sets the web security and web filter labels and images from native state codes,
        /// branching on the value of GetState(3). Security shows ACTIVE when any of the three
        /// engines reports 1 and any of their three status strings begins with "active" after
        /// trimming and lowercasing. The two conditions need not come from the same engine: engine
        /// 1 at state 1 with engine 3 reporting " Active" is enough. Otherwise it shows
        /// INITIALIZING if any engine reports 2, and INACTIVE if none does. Values of GetState(3)
        /// other than 0, 1, 3 and 4 leave both labels as they were.
        /// </summary>
        private void PopulateStatus()
        {
            try
            {
                bool bACompVer = false;
                bool bVSCompVer = false;
                bool bVirusCompVer = false;

                // Each flag is set true right after an AntiVirusEngine is constructed; if a
                // constructor throws, the catch below is reached and no label changes.
                new AntiVirusEngine();
                bACompVer = true;

                new AntiVirusEngine();
                bVSCompVer = true;

                new AntiVirusEngine();
                bVirusCompVer = true;

                int iAPIWS = 0;
                int iVirScana = 0;
                int iVirScanb = 0;
                int iWebFilter = 0;

                iWebFilter = GetState(3);

                iAPIWS = GetAVState(1);
                iVirScana = GetAVState(2);
                iVirScanb = GetAVState(3);

                // Trimming and lowercasing let StartsWith("active") match text such as "Active "
                // or "ACTIVE".
                string strAPIWSstatus = GetVirusStatus(1).Trim().ToLower();
                string strAPIWSstatusa = GetVirusStatus(2).Trim().ToLower();
                string strAPIWSstatusb = GetVirusStatus(3).Trim().ToLower();

                if (iWebFilter == 1) // license is valid
                {
                    if (bACompVer || bVSCompVer || bVirusCompVer)
                    {
                        if ((iAPIWS == 1 || iVirScana == 1 || iVirScanb == 1)
                            && (strAPIWSstatus.StartsWith("active") || strAPIWSstatusa.StartsWith("active") || strAPIWSstatusb.StartsWith("active")))
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/active.gif";
                            txtWebSecurityStatus.Text = "ACTIVE";
                            txtWebSecurityStatus.ForeColor = System.Drawing.Color.Green;
                        }
                        else
                        {
                            if (iAPIWS == 2 || iVirScana == 2 || iVirScanb == 2)
                            {
                                imgWebSecurityStatus.ImageUrl = "~/Images/initializing.gif";
                                txtWebSecurityStatus.Text = "INITIALIZING";
                                txtWebSecurityStatus.ForeColor = System.Drawing.Color.DarkOrange;
                            }
                            else
                            {
                                imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                                txtWebSecurityStatus.Text = "INACTIVE";
                                txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;
                            }
                        }
                    }
                    else
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebSecurityStatus.Text = "INACTIVE";
                        txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;
                    }

                }

                bool bCompVer = false;
                bCompVer = true;

                // Status string and state code for the URL filter both use index 4; the filter
                // counts as active only when the code is 1 and the text begins with "active".
                string strStatus = GetVirusStatus(4); // stauts of URL Filter
                strStatus = strStatus.Trim().ToLower();

                int iWebFilter_URLFilter = GetAVState(4);

                if (iWebFilter == 1) // License is valid
                {
                    // This check runs after the security block above, so a positive result
                    // replaces both labels, including a security status set moments earlier.
                    if (GetState(9) > 0) //iDaysExpired
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebFilterStatus.Text = "Expired(Renew Now)";
                        txtWebFilterStatus.ForeColor = System.Drawing.Color.Red;

                        imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebSecurityStatus.Text = "Expired(Renew Now)";
                        txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;
                    }
                    else if (bCompVer && iWebFilter_URLFilter == 1 && strStatus.StartsWith("active"))
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/active.gif";
                        txtWebFilterStatus.Text = "ACTIVE";
                        txtWebFilterStatus.ForeColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        // State 2 means INITIALIZING here just as for the security engines; any
                        // other value shows INACTIVE.
                        if (bCompVer && iWebFilter_URLFilter == 2)
                        {
                            imgWebFilterStatus.ImageUrl = "~/Images/initializing.gif";
                            txtWebFilterStatus.Text = "INITIALIZING";
                            txtWebFilterStatus.ForeColor = System.Drawing.Color.DarkOrange;
                        }
                        else
                        {
                            imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                            txtWebFilterStatus.Text = "INACTIVE";
                            txtWebFilterStatus.ForeColor = System.Drawing.Color.Red;

                        }
                    }
                }
                else if (iWebFilter == 3) // Expired license
                {
                    // Both indicators show "Expired" regardless of engine state.
                    imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebFilterStatus.Text = "Expired";
                    txtWebFilterStatus.ForeColor = System.Drawing.Color.Red;

                    imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebSecurityStatus.Text = "Expired";
                    txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;
                }
                else if (iWebFilter == 0) // Trial
                {
                    // Same rule as the licensed branch, but an active engine shows "Evaluation"
                    // instead of ACTIVE.
                    if ((iAPIWS == 1 || iVirScana == 1 || iVirScanb == 1)
                        && (strAPIWSstatus.StartsWith("active") || strAPIWSstatusa.StartsWith("active") || strAPIWSstatusb.StartsWith("active")))
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/active.gif";
                        txtWebSecurityStatus.Text = "Evaluation";
                        txtWebSecurityStatus.ForeColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        if (iAPIWS == 2 || iVirScana == 2 || iVirScanb == 2)
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/initializing.gif";
                            txtWebSecurityStatus.Text = "INITIALIZING";
                            txtWebSecurityStatus.ForeColor = System.Drawing.Color.DarkOrange;
                        }
                        else
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                            txtWebSecurityStatus.Text = "INACTIVE";
                            txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;
                        }
                    }

                    if (bCompVer && iWebFilter_URLFilter == 1 && strStatus.StartsWith("active"))
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/active.gif";
                        // The day count comes from GetState(4), e.g. 12 gives "Evaluation  (12
                        // days left)" with two spaces before the parenthesis.
                        txtWebFilterStatus.Text = "Evaluation  (" + Convert.ToString(GetState(4)) + " days left)";
                        txtWebFilterStatus.ForeColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        if (bCompVer && iWebFilter_URLFilter == 2)
                        {
                            imgWebFilterStatus.ImageUrl = "~/Images/initializing.gif";
                            txtWebFilterStatus.Text = "INITIALIZING";
                            txtWebFilterStatus.ForeColor = System.Drawing.Color.DarkOrange;
                        }
                        else
                        {
                            imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                            txtWebFilterStatus.Text = "INACTIVE";
                            txtWebFilterStatus.ForeColor = System.Drawing.Color.Red;

                        }
                    }

                }
                else if (iWebFilter == 4) //license key is not valid
                {
                    // Both indicators show "Unlicensed " with a trailing space, regardless of
                    // engine state.
                    imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebFilterStatus.Text = "Unlicensed ";
                    txtWebFilterStatus.ForeColor = System.Drawing.Color.Red;

                    imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebSecurityStatus.Text = "Unlicensed ";
                    txtWebSecurityStatus.ForeColor = System.Drawing.Color.Red;

                }
                

            }
            catch (Exception ex)
            {
                // Any failure, including a native call or a null status string, is logged, and the
                // labels keep whatever was set before the exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// function to check if the attendant service is running
        /// </summary>
        public static bool CheckForService()
        {
            // Pings the data service over an IPC client channel and reports whether the call
            // succeeded. It is called on every Page_Init, so the channel is registered and
            // unregistered on each call instead of staying open.
            IpcClientChannel channel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);

            try
            {
                // Activator.GetObject only builds a proxy and does not contact the server; the
                // connection is first tried by the call below.
                IDBCore database = (IDBCore)Activator.GetObject(
                    typeof(IDBCore), "ipc://WMonDataService/DBCore");

                // Any exception from this call, such as the service not listening, makes the
                // method return false.
                database.CheckService();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return false;
            }
            finally
            {
                // Runs on both success and failure so each call removes the channel it registered.
                ChannelHelper.UnregisterChannel(channel);
            }
            return true;

        }
    }
}
