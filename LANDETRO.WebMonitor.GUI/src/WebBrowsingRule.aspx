<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.WebBrowsingRule" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="ScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Web Browsing Quota Policy" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="A policy limits the time or bandwidth the users it applies to may spend browsing, on all sites or on some sites and categories." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="General" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Quota" PageViewID="RadPageView2" />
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
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <asp:Label ID="Label1" runat="server" Text="Limit browsing:" />
                <div>
                    <asp:RadioButton ID="rdbtnByTime" runat="server" GroupName="Quota" Text="By time:" AutoPostBack="true" OnCheckedChanged="rdbtnByTime_CheckedChanged" CausesValidation="false" />
                    <asp:TextBox ID="txtHours" runat="server" Columns="5" />
                    <asp:DropDownList ID="ddlTimeFrame" runat="server"><asp:ListItem Value="minutes" Text="minutes" /><asp:ListItem Value="hours" Text="hours" /></asp:DropDownList>
                    <asp:Label ID="lblHoursTime" runat="server" Text="per" />
                    <asp:DropDownList ID="ddlTime" runat="server"><asp:ListItem Value="Day" Text="Day" /><asp:ListItem Value="Week" Text="Week" /><asp:ListItem Value="Month" Text="Month" /></asp:DropDownList>
                </div>
                <div>
                    <asp:RadioButton ID="rdbtnByBW" runat="server" GroupName="Quota" Text="By bandwidth:" AutoPostBack="true" OnCheckedChanged="rdbtnByBW_CheckedChanged" CausesValidation="false" />
                    <asp:TextBox ID="txtBW" runat="server" Columns="5" />
                    <asp:DropDownList ID="ddlBandwithFrame" runat="server"><asp:ListItem Value="kb" Text="KB" /><asp:ListItem Value="mb" Text="MB" /></asp:DropDownList>
                    <asp:Label ID="Label6" runat="server" Text="per" />
                    <asp:DropDownList ID="ddlBW" runat="server"><asp:ListItem Value="Day" Text="Day" /><asp:ListItem Value="Week" Text="Week" /><asp:ListItem Value="Month" Text="Month" /></asp:DropDownList>
                </div>
                <asp:Label ID="lblErrorThreshold" runat="server" CssClass="error" />
                <div>
                    <asp:Label ID="Label2" runat="server" Text="Counts browsing of:" />
                    <asp:DropDownList ID="ddlURLCat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlURLCat_SelectedIndexChanged" CausesValidation="false"><asp:ListItem Value="Site" Text="Site" /><asp:ListItem Value="Category" Text="Category" /></asp:DropDownList>
                    <asp:TextBox ID="txtSite" runat="server" Columns="40" />
                    <asp:DropDownList ID="ddlCategories" runat="server" />
                    <asp:Button ID="btnBrowsingAdd" runat="server" CssClass="button" Text="Add" OnClick="btnBrowsingAdd_Click" CausesValidation="false" />
                    <asp:Label ID="lblErrorCatSite" runat="server" CssClass="error" />
                </div>
                <asp:GridView ID="GVSiteCat" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="GVSiteCat_RowDeleting" OnRowDataBound="GVSiteCat_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="Value" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnCatSiteDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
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
                        <asp:BoundField DataField="site" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnBlacklistDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:Label ID="Label13" runat="server" Text="" />
                <telerik:RadToolTip ID="tt_UsersSiteB" runat="server" TargetControlID="txtBlacklist" Text="A site, e.g. www.example.com" />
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
                <asp:Label ID="Label5" runat="server" Text="" />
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
        <telerik:RadToolTip ID="tt_UsersSiteW" runat="server" TargetControlID="txtSite" Text="A site, e.g. www.example.com" />
        <asp:HiddenField ID="hfAllAllowed" runat="server" />
        <asp:HiddenField ID="hfAllBlocked" runat="server" />
    </form>
</body>
</html>
