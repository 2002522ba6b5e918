<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.SiteCategoryAccessRule" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
function hideLoadingGif() {
    SetDisplay(['loadingGif'], 'none');
}
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="ScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Web Filtering Policy" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="A policy allows, quarantines or blocks sites by category for the users it applies to." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="General" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Categories" PageViewID="RadPageView2" />
                <telerik:RadTab Text="Exceptions" PageViewID="RadPageView5" />
                <telerik:RadTab Text="Users" PageViewID="RadPageView3" />
                <telerik:RadTab Text="Notifications" PageViewID="RadPageView4" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <table>
                    <tr><td><asp:Label ID="Label3" runat="server" Text="Name:" /></td>
                        <td><asp:TextBox ID="txtName" runat="server" Columns="50" />
                            <asp:RequiredFieldValidator ID="valrName" runat="server" ControlToValidate="txtName" ErrorMessage="A name is required" Text="*" /></td></tr>
                    <tr><td><asp:Label ID="Label4" runat="server" Text="Description:" /></td>
                        <td><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></td></tr>
                </table>
                <asp:HiddenField ID="txtRuleID" runat="server" />
                <asp:HiddenField ID="txtRuleSchedule" runat="server" />
                <asp:Label ID="Label8" runat="server" Text="" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <asp:Label ID="Label6" runat="server" Text="Action for each site category:" />
                <asp:Label ID="lblCategoryWarning" runat="server" CssClass="error" Visible="false" Text="The web filtering database is not available: the categories cannot be listed." />
                <telerik:RadGrid ID="RadGridCategories" runat="server" AutoGenerateColumns="false" OnItemCommand="RadGridCategories_ItemCommand">
                    <MasterTableView>
                        <Columns>
                            <telerik:GridTemplateColumn UniqueName="Allow" HeaderText="Allow">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnAllowAll" runat="server" ImageUrl="images/actionallow16.gif" AlternateText="Allow all" OnClick="imgBtnAllowAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="Allow" ImageUrl='<%# Eval("AllowIcon") %>' AlternateText="Allow" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Quarantine" HeaderText="Block and quarantine">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnQuarAll" runat="server" ImageUrl="images/actionquarantine16.gif" AlternateText="Block and quarantine all" OnClick="imgBtnQuarAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="BlockQuarantine" ImageUrl='<%# Eval("QuarIcon") %>' AlternateText="Block and quarantine" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Block" HeaderText="Block">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnBlockAll" runat="server" ImageUrl="images/actionblock16.gif" AlternateText="Block all" OnClick="imgBtnBlockAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="BlockDelete" ImageUrl='<%# Eval("BlockIcon") %>' AlternateText="Block" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="Category" DataField="Category" HeaderText="Category" />
                            <telerik:GridBoundColumn UniqueName="ID" DataField="ID" Visible="false" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <div>
                    <asp:Label ID="Label7" runat="server" Text="Legend:" />
                    <asp:Label ID="Label14" runat="server" Text="Allow" />
                    <asp:Label ID="Label9" runat="server" Text="Block and quarantine" />
                    <asp:Label ID="Label12" runat="server" Text="Block" />
                </div>
                <asp:Button ID="btnAdvancedOptions" runat="server" CssClass="button" Text="Show Advanced Options &gt;&gt;&gt;" OnClick="btnAdvancedOptions_Click" CausesValidation="false" />
                <div>
                    <asp:Label ID="lbl_OverrideRules" runat="server" Text="Conditions (they override the actions above, highest first):" />
                    <asp:Label ID="Label10" runat="server" Text="" />
                    <telerik:RadGrid ID="grdSiteCategoryAccess" runat="server" AutoGenerateColumns="false" OnItemCreated="grdSiteCategoryAccess_ItemEvent" OnItemDataBound="grdSiteCategoryAccess_ItemDataBound" OnItemCommand="grdSiteCategoryAccess_ItemCommand" OnDeleteCommand="grdSiteCategoryAccess_DeleteCommand">
                        <MasterTableView>
                            <Columns>
                                <telerik:GridBoundColumn UniqueName="Icon" DataField="Icon" HeaderText="Action" />
                                <telerik:GridTemplateColumn UniqueName="Categories" HeaderText="Categories">
                                    <ItemTemplate><asp:LinkButton runat="server" CommandName="EditCondition" Text='<%# Eval("Categories") %>' CausesValidation="false" /></ItemTemplate>
                                </telerik:GridTemplateColumn>
                                <telerik:GridBoundColumn UniqueName="ID" DataField="ID" Visible="false" />
                                <telerik:GridTemplateColumn UniqueName="Actions">
                                    <ItemTemplate>
                                    <asp:ImageButton ID="imgUp" runat="server" ImageUrl="images/uparrow16.gif" AlternateText="Up" OnClick="imgUp_Click" CausesValidation="false" />
                                    <asp:ImageButton ID="imgDown" runat="server" ImageUrl="images/downarrow16.gif" AlternateText="Down" OnClick="imgDown_Click" CausesValidation="false" />
                                    <asp:ImageButton ID="imgRemove" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" />
                                    </ItemTemplate>
                                </telerik:GridTemplateColumn>
                            </Columns>
                        </MasterTableView>
                    </telerik:RadGrid>
                    <asp:Button ID="btnAddCondition" runat="server" CssClass="button" Text="Add Condition" OnClick="btnAddCondition_Click" CausesValidation="false" />
                </div>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView5" runat="server">
                <asp:Label ID="Label15" runat="server" Text="Blacklist (sites):" />
                <div>
                    <asp:TextBox ID="txtBlacklist" runat="server" Columns="40" />
                    <asp:Button ID="btnBlacklistAdd" runat="server" CssClass="button" Text="Add" OnClick="btnBlacklistAdd_Click" CausesValidation="false" />
                    <asp:Label ID="lblBlacklistError" runat="server" CssClass="error" />
                </div>
                <asp:GridView ID="grdBlacklist" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdBlacklist_RowDeleting" OnRowDataBound="grdBlacklist_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="icon" />
                        <asp:BoundField DataField="url" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnBlacklistDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:Label ID="Label13" runat="server" Text="" />
                <telerik:RadToolTip ID="tt_UsersSiteB" runat="server" TargetControlID="txtBlacklist" Text="A site, e.g. www.example.com" />
                <asp:Label ID="Label16" runat="server" Text="Whitelist (sites):" />
                <div>
                    <asp:TextBox ID="txtWhitelist" runat="server" Columns="40" />
                    <asp:Button ID="btnWhitelistAdd" runat="server" CssClass="button" Text="Add" OnClick="btnWhitelistAdd_Click" CausesValidation="false" />
                    <asp:Label ID="lblWhitelistError" runat="server" CssClass="error" />
                </div>
                <asp:GridView ID="grdWhitelist" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdWhitelist_RowDeleting" OnRowDataBound="grdWhitelist_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="icon" />
                        <asp:BoundField DataField="url" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnWhitelistDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:Label ID="Label133" runat="server" Text="" />
                <telerik:RadToolTip ID="tt_UsersSiteW" runat="server" TargetControlID="txtWhitelist" Text="A site, e.g. www.example.com" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView3" runat="server">
                <asp:Label ID="lblDefaultText" runat="server" Text="This policy applies to all users." Visible="false" />
                <div>
                    <asp:DropDownList ID="cboUserTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboUserTypes_SelectedIndexChanged" CausesValidation="false" />
                    <div id="UsersDiv" runat="server" style="display:inline">
                        <telerik:RadComboBox ID="cboUsersUser" runat="server" OnItemsRequested="cboUsersUser_ItemsRequested" />
                        <telerik:RadComboBox ID="cboUsersGroup" runat="server" Visible="false" OnItemsRequested="cboUsersGroup_ItemsRequested" />
                        <asp:TextBox ID="txtUsersIP" runat="server" Visible="false" />
                        <asp:Panel ID="pnlUsersIPRange" runat="server" Visible="false" style="display:inline">
                            <asp:TextBox ID="txtUsersIPFrom" runat="server" />
                            <asp:Label ID="lblUsersIPRange" runat="server" Text=" - " />
                            <asp:TextBox ID="txtUsersIPTo" runat="server" />
                        </asp:Panel>
                    </div>
                    <asp:Button ID="btnUsersAdd" runat="server" CssClass="button" Text="Add" OnClick="btnUsersAdd_Click" CausesValidation="false" />
                    <telerik:RadToolTip ID="tt_AppliesToIP" runat="server" TargetControlID="txtUsersIP" Text="An IP address (e.g. 192.168.0.10)." />
                </div>
                <div id="UsersErrorDiv" runat="server"><asp:Label ID="lblUsersError" runat="server" CssClass="error" /></div>
                <asp:GridView ID="grdUsers" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdUsers_RowDeleting" OnRowDataBound="grdUsers_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="DisplayName" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnUsersDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView4" runat="server">
                <div>
                    <asp:CheckBox ID="chkNotifyAdmins" runat="server" Text="Notify administrators" />
                    <asp:Label ID="Label11" runat="server" Text="E-mail:" />
                    <telerik:RadComboBox ID="cboNotificationsEmail" runat="server" OnItemsRequested="cboNotificationsEmail_ItemsRequested" />
                    <asp:Button ID="btnNotificationsAdd" runat="server" CssClass="button" Text="Add" OnClick="btnNotificationsAdd_Click" CausesValidation="false" />
                    <asp:Label ID="lblNotificationsError" runat="server" CssClass="error" />
                </div>
                <asp:GridView ID="grdNotifications" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdNotifications_RowDeleting" OnRowDataBound="grdNotifications_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="Value" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnNotificationsDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <div>
                    <asp:Label ID="Label18" runat="server" Text="Administrator message:" /><br />
                    <asp:TextBox ID="txtAdminNotificationMessage" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
                </div>
                <div>
                    <asp:CheckBox ID="chkNotifyUsers" runat="server" Text="Notify users" />
                    <asp:Label ID="Label19" runat="server" Text="User message:" />
                    <asp:Label ID="Label21" runat="server" Text="(shown to the user in the browser)" /><br />
                    <asp:TextBox ID="txtUserNotificationMessage" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
                </div>
            </telerik:RadPageView>
        </telerik:RadMultiPage>
        <div id="categoriesPopupMask"></div><div id="categoriesPopupShadow"></div>
        <div id="categoriesPopupWindow" class="popupsection">
            <div class="popuptitle">Condition</div>
            <asp:Label ID="Label49" runat="server" Text="A condition applies its action to sites in all of the used categories." />
            <input type="hidden" id="txtID" runat="server" />
            <div><asp:Label ID="Label1" runat="server" Text="Condition:" /> <asp:Label ID="lblConcatinatedString" runat="server" /></div>
            <table>
                <tr><td><asp:Label ID="Label2" runat="server" Text="Available categories:" /><br /><asp:ListBox ID="lstAvailableCategories" runat="server" Rows="8" /></td>
                    <td><asp:Button ID="btnUseCategory" runat="server" CssClass="button" Text="&gt;&gt;" OnClick="btnUseCategory_Click" CausesValidation="false" /><br />
                        <asp:Button ID="btnRemoveCategory" runat="server" CssClass="button" Text="&lt;&lt;" OnClick="btnRemoveCategory_Click" CausesValidation="false" /></td>
                    <td><asp:Label ID="Label5" runat="server" Text="Used categories:" /><br /><asp:ListBox ID="lstUsedCategories" runat="server" Rows="8" /></td></tr>
            </table>
            <asp:Label ID="lblActionLabel" runat="server" Text="Action:" />
            <asp:DropDownList ID="cboAction" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboAction_SelectedIndexChanged" CausesValidation="false" />
            <asp:Image ID="imgAction" runat="server" ImageUrl="images/actionallow16.gif" AlternateText="" />
            <asp:Button ID="btnP_OK" runat="server" CssClass="button" Text="OK" OnClick="btnP_OK_Click" CausesValidation="false" />
            <asp:Button ID="btnP_Cancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnP_Cancel_Click" CausesValidation="false" />
        </div>
        <asp:HiddenField ID="hfAllAllowed" runat="server" />
        <asp:HiddenField ID="hfAllBlocked" runat="server" />
    </form>
</body>
</html>
