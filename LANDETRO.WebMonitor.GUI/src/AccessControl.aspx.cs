/*
 * Edits the administrative access-control list, which is kept as a DataTable in
 * Session["AccessControlList"] between postbacks. LoadConfiguration reads the list from the
 * tb_AdministrativeAccessControl configuration table. It builds a table with Icon, Value, ItemType
 * and Delete columns, and PopulateList sorts and binds that table. Adding and deleting rows change
 * only the session copy and show an unsaved-settings note. SaveConfiguration writes the rows back
 * as value-to-type pairs and then calls the native ConfigChanged. Cancel reloads the list from the
 * database. Every handler logs exceptions through DebugHelper, and load and save failures also
 * appear in a client-side error note.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;
using ADUserList = LANDETRO.WebMonitor.ActiveDirectory.ADUserList;

namespace LANDETRO.WebMonitor.GUI
{
	public class AccessControl : SuperPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.DropDownList cboUserTypes;
		protected System.Web.UI.HtmlControls.HtmlGenericControl UsersDiv;
		protected Telerik.Web.UI.RadComboBox cboUser;
		protected System.Web.UI.WebControls.TextBox txtGroup;
		protected System.Web.UI.WebControls.TextBox txtIP;
		protected System.Web.UI.WebControls.Panel pnlIPRange;
		protected System.Web.UI.WebControls.TextBox txtIPFrom;
		protected System.Web.UI.WebControls.Label lblIPRange;
		protected System.Web.UI.WebControls.TextBox txtIPTo;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.HtmlControls.HtmlGenericControl UsersErrorDiv;
		protected System.Web.UI.WebControls.Label lblUsersError;
		protected System.Web.UI.WebControls.GridView grdList;
		protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        /// <summary>
        /// Native export from wmlh.dll. SaveConfiguration calls it with an empty path after the
        /// list has been written.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
                // Setup runs only on the first request. Running LoadConfiguration again on a
                // postback would replace the session list and drop unsaved edits.
                if (!IsPostBack)
                {

                    grdList.EmptyDataText = "No records available.";

                    // Only the User and IP types are offered, and IP is preselected.
                    cboUserTypes.Items.Clear();
                    ListItem li = new ListItem("User", "user");
                    cboUserTypes.Items.Add(li);
                    li = new ListItem("IP", "ip");
                    cboUserTypes.Items.Add(li);

                    cboUserTypes.SelectedValue = "ip";

                    LoadConfiguration();
                }
            }
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		/// <summary>
		/// Load-on-demand handler for the user combo. The trimmed typed text goes to ADUserList,
		/// and each returned name becomes an item. If an exception occurs, it is logged and only
		/// the names added so far remain.
		/// </summary>
		protected void cboUser_ItemsRequested(object o, Telerik.Web.UI.RadComboBoxItemsRequestedEventArgs e)
		{
			try
			{
				DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                Telerik.Web.UI.RadComboBox combo = (Telerik.Web.UI.RadComboBox)o;

                ADUserList userList = new ADUserList(e.Text.Trim());
                
				Telerik.Web.UI.RadComboBoxItem comboItem;

				foreach(string username in userList.UserList)
				{
					comboItem = new Telerik.Web.UI.RadComboBoxItem(username);

					combo.Items.Add(comboItem);
				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		private void ShowErrorNote(string p_sErrorMessage)
		{
			// The message is JavaScript-encoded so that quotes or line breaks in it cannot end the
			// single-quoted argument of the queued DisplayWB call.
			this.RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
		}
		
		private void HideErrorNote()
		{
			this.RadAjaxManager.ResponseScripts.Add("HideWB();");
		}

        /// <summary>
        /// These helpers queue client script that RadAjaxManager sends with the response, showing
        /// or hiding the DisplayMB/HideMB and DisplayAB/HideAB notes.
        /// </summary>
        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            this.RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            this.RadAjaxManager.ResponseScripts.Add("HideAB();");
        }
		

		private void PopulateList()
		{
			try
			{
				System.Data.DataTable dt = Session["AccessControlList"] as System.Data.DataTable;
				System.Data.DataView dv = dt.DefaultView;

				dv.Sort = "[" + dt.Columns[2].ColumnName + "],[" + dt.Columns[1].ColumnName + "] asc";

                System.Data.DataTable dt2 = dt.DefaultView.ToTable();

                // The sorted copy replaces the session table so that its row order matches the
                // grid's row order. grdList_RowDeleting relies on this to remove a row by
                // e.RowIndex.
                Session["AccessControlList"] = dt2;

				// A bound DataTable is shown through its DefaultView, so the grid shows the same
				// sorted order.
				this.grdList.DataSource = dt;
				this.grdList.DataBind();
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		protected void grdList_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			try
			{
				System.Data.DataTable dt = Session["AccessControlList"] as System.Data.DataTable;

				// Deletes only from the session copy. The change reaches the configuration only
				// when SaveConfiguration runs.
				dt.Rows.RemoveAt(e.RowIndex);
				PopulateList();
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		protected void grdList_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			try
			{
				if (e.Row.RowType == DataControlRowType.DataRow)
				{
					// Each data row is expected to hold an ImageButton named btnDelete. The hover
					// script swaps its image, and the click script shows the unsaved-settings note
					// in the browser before the postback.
					ImageButton lb = (ImageButton)e.Row.FindControl("btnDelete");
					lb.Attributes.Add("onmouseover","this.src='Images/remove_light.gif';");
					lb.Attributes.Add("onmouseout","this.src='Images/remove.gif';");

                    lb.OnClientClick = "DisplayAB('This page has unsaved settings');";

				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}

		}

		protected void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
                // Each branch validates the input for the selected type. The prepared row is added
                // only when valid is set; otherwise lblUsersError holds the reason and the table
                // is unchanged.
                bool valid = false;
                
                System.Data.DataTable dt = Session["AccessControlList"] as System.Data.DataTable;
				System.Data.DataRow dr = dt.NewRow();
                
                if (dt != null)
				{
					if (cboUserTypes.SelectedValue == "user")
					{
						if(ValidatorMethods.IsValueInList(dt, this.cboUser.Text) == false)
						{
							if(this.cboUser.Text.Trim() != "")
							{
								dr["Icon"] = @"images/singleuser16.gif";
								dr["ItemType"] = "user";
								dr["Value"] = this.cboUser.Text.Trim();
								dr["Delete"] = @"images/remove16.gif";

								valid = true;
							}
							else
							{
								valid = false;
								this.lblUsersError.Text = "Invalid User!";
							}
						}
						else
						{
							valid = false;
							this.lblUsersError.Text = "User already in list!";
						}
					}
					else if (cboUserTypes.SelectedValue == "group")
					{
						if(ValidatorMethods.IsValueInList(dt, this.txtGroup.Text) == false)
						{
							if(this.txtGroup.Text.Trim() != "")
							{
								dr["Icon"] = @"images/multiuser16.gif";
								dr["ItemType"] = "group";
								dr["Value"] = this.txtGroup.Text.Trim();
								dr["Delete"] = @"images/remove16.gif";

								valid = true;
							}
							else
							{
								valid = false;
								this.lblUsersError.Text = "Invalid Group!";
							}
						}
						else
						{
							valid = false;
							this.lblUsersError.Text = "Group already in list!";
						}
					}
					else if (cboUserTypes.SelectedValue == "ip")
					{
						if(ValidatorMethods.IsValueInList(dt, this.txtIP.Text) == false)
						{
                            // A single IP must pass IPValid and contain no '-'. This keeps it from
                            // taking the 'from - to' form that range values use.
                            if (ValidatorMethods.IPValid(this.txtIP.Text.Trim()) && !this.txtIP.Text.Trim().Contains("-"))
                            {
								dr["Icon"] = @"images/singleip16.gif";
								dr["ItemType"] = "ip";
								dr["Value"] = this.txtIP.Text.Trim();
								dr["Delete"] = @"images/remove16.gif";

								valid = true;
							}
							else
							{
								valid = false;
								this.lblUsersError.Text = "Invalid IP Address!";
							}
						}
						else
						{
							valid = false;
							this.lblUsersError.Text = "IP already in list!";
						}
					}
					else if (cboUserTypes.SelectedValue == "iprange")
					{
						if(ValidatorMethods.IPValid(this.txtIPFrom.Text.Trim()) && ValidatorMethods.IPValid(this.txtIPTo.Text.Trim()))
						{
							dr["Icon"] = @"images/multiip16.gif";
							dr["ItemType"] = "iprange";
                            dr["Value"] = this.txtIPFrom.Text.Trim() + " - " + this.txtIPTo.Text.Trim();
							dr["Delete"] = @"images/remove16.gif";

							valid = true;
						}
						else
						{
							valid = false;
							this.lblUsersError.Text = "Invalid IP Address Range!";
						}
					}

                    // After a successful add, the list is re-sorted and re-bound, the attention
                    // note flags unsaved changes, and all inputs and the error label are cleared.
                    if (valid == true)
					{
						dt.Rows.Add(dr);
						PopulateList();

                        ShowAttentionNote("This page has unsaved settings");

						this.cboUser.Text = string.Empty;
						this.txtGroup.Text = string.Empty;
						this.txtIP.Text = string.Empty;
						this.txtIPFrom.Text = string.Empty;
						this.txtIPTo.Text = string.Empty;
						this.lblUsersError.Text = string.Empty;
					}
				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		/// <summary>
		/// Shows only the input control for the selected type and clears it, so text typed for
		/// another type is not carried over.
		/// </summary>
		protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (cboUserTypes.SelectedValue == "user")
				{
					cboUser.Text = string.Empty;
					cboUser.Visible = true;
					txtGroup.Visible = false;
					txtIP.Visible = false;
					pnlIPRange.Visible = false;
				}
				else if (cboUserTypes.SelectedValue == "group")
				{
					cboUser.Visible = false;
					txtGroup.Text = string.Empty;
					txtGroup.Visible = true;
					txtIP.Visible = false;
					pnlIPRange.Visible = false;
				}
				else if (cboUserTypes.SelectedValue == "ip")
				{
					cboUser.Visible = false;
					txtGroup.Visible = false;
					txtIP.Text = string.Empty;
					txtIP.Visible = true;
					pnlIPRange.Visible = false;
				}
				else if (cboUserTypes.SelectedValue == "iprange")
				{
					cboUser.Visible = false;
					txtGroup.Visible = false;
					txtIP.Visible = false;
					pnlIPRange.Visible = true;
					txtIPFrom.Text = string.Empty;
					txtIPTo.Text = string.Empty;
				}

			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}

		}

		protected void btnApply_Click(object sender, System.EventArgs e)
		{
			SaveConfiguration();
		}

		protected void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Discards unsaved session edits by reloading the list from the configuration
			// database.
			LoadConfiguration();
		}

		private void LoadConfiguration()
		{
			try
			{
				HideErrorNote();

				// Cleared first, so that if reading fails, no earlier list is left in Session.
				Session["AccessControlList"] = null;
				LANDETRO.WebMonitor.DataHandler.ConfigSettings cfg = new LANDETRO.WebMonitor.DataHandler.ConfigSettings(DBHelper.GetConfigurationDBPath(this.Request), "tb_AdministrativeAccessControl");

				// Each entry maps a stored value (a user name or an IP) to its type. Being a
				// SortedList, it arrives in key order and holds no repeated values.
				System.Collections.SortedList sl = cfg.GetAccessControlList();

				// Column order matters, because PopulateList sorts by column indexes 2 and 1,
				// which are ItemType and Value.
				System.Data.DataTable dt = new System.Data.DataTable("table");

				System.Data.DataColumn dc = new System.Data.DataColumn("Icon", typeof(System.String));
				dt.Columns.Add(dc);

				dc = new System.Data.DataColumn("Value", typeof(System.String));
				dt.Columns.Add(dc);

				dc = new System.Data.DataColumn("ItemType", typeof(System.String));
				dt.Columns.Add(dc);

				dc = new System.Data.DataColumn("Delete", typeof(System.String));
				dt.Columns.Add(dc);
                
				System.Data.DataRow dr;

                foreach (System.Collections.DictionaryEntry entry in sl)
                {
                    string key = entry.Key.ToString();
                    string value = entry.Value.ToString();

                    dr = dt.NewRow();

                    // Types other than 'user' and 'ip' leave Icon and ItemType unset.
                    switch (value.ToString())
                    {
                        case "user":
                            dr["Icon"] = "images/singleuser16.gif";
                            dr["ItemType"] = "user";
                            break;

                        case "ip":
                            dr["Icon"] = "images/singleip16.gif";
                            dr["ItemType"] = "ip";
                            break;
                    }

                    dr["Value"] = key;
                    dr["Delete"] = "images/remove.gif";

                    dt.Rows.Add(dr);
                }

				Session["AccessControlList"] = dt;
                
				this.PopulateList();
			}
			catch (Exception ex)
			{
                // On a failed load, the add, save and cancel buttons are disabled and styled as
                // disabled, so no edits can be made against a list that was not read.
                this.ShowErrorNote("Error loading configuration! " + ex.Message);
                btnAdd.Enabled = false;
                btnSave.Enabled = false;
                btnCancel.Enabled = false;
                btnAdd.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}

		private void SaveConfiguration()
		{
			try
			{
				HideErrorNote();

				// When CheckForLiveRules returns true, the save is refused before anything is
				// written.
				if (FileHelper.CheckForLiveRules(Request))
				{
					ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
					return;
				}


				LANDETRO.WebMonitor.DataHandler.ConfigSettings cfg = new LANDETRO.WebMonitor.DataHandler.ConfigSettings(DBHelper.GetConfigurationDBPath(this.Request), "tb_AdministrativeAccessControl");
				System.Data.DataTable dt = Session["AccessControlList"] as System.Data.DataTable;

				if(dt != null)
				{
					System.Collections.SortedList sl = new System.Collections.SortedList();

					// Rows become value-to-type pairs, the same shape GetAccessControlList
					// returns. SortedList.Add throws on a repeated Value, which sends the save to
					// the catch and shows an error.
					foreach(System.Data.DataRow dr in dt.Rows)
					{
						sl.Add(dr["Value"].ToString(), dr["ItemType"].ToString());
					}

					cfg.UpdateAccessControlList(sl);
				}
                // Runs even when no session table exists, and the success note is shown
                // afterwards.
                ConfigChanged("");
                ShowSaveSuccessfulNote("Settings Saved");
			}
			catch (Exception ex)
			{
				this.ShowErrorNote("Error updating configuration! " + ex.Message);
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
	
	}
}
