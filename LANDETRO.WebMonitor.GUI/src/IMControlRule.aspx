<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.imControlRule" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
// Block-all checked: the single choices below it do not apply.
function DisableRadioButtons2(allYes) {
    var disabled = allYes != null && allYes.checked;
    var ids = ['chkChat', 'chkFileIn', 'chkFileOut'];
    for (var i = 0; i < ids.length; i++) {
        var element = document.getElementById(ids[i]);
        if (element) {
            element.disabled = disabled;
        }
    }
}
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="IM Control Policy" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="A policy blocks or allows instant messaging chat and file transfers for the users it applies to." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="General" PageViewID="RadPageView1" />
                <telerik:RadTab Text="IM Control" PageViewID="RadPageView2" />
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
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <div>
                    <asp:RadioButton ID="RdBtnIMAllYes" runat="server" GroupName="IMAll" Text="Block all instant messaging" onclick="DisableRadioButtons2(this);" />
                    <asp:Label ID="lblBlockSummary" runat="server" Text="Chat and file transfers are blocked." />
                </div>
                <div>
                    <asp:RadioButton ID="RdBtnIMAllNo" runat="server" GroupName="IMAll" Text="Block only:" onclick="DisableRadioButtons2(document.getElementById('RdBtnIMAllYes'));" />
                    <asp:Label ID="lblAllowSummary" runat="server" Text="Instant messaging is allowed except what is checked below." />
                    <div>
                        <asp:CheckBox ID="chkChat" runat="server" Text="Chat" />
                        <asp:CheckBox ID="chkFileIn" runat="server" Text="Incoming file transfers" />
                        <asp:CheckBox ID="chkFileOut" runat="server" Text="Outgoing file transfers" />
                    </div>
                </div>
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
                <asp:Label ID="lblNote" runat="server" Text="Note: users are recognised by the IP address of their computer." />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView4" runat="server">
                <div>
                    <asp:CheckBox ID="chkNotifyAdmins" runat="server" Text="Notify administrators" />
                    <asp:Label ID="Label8" runat="server" Text="E-mail:" />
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
    </form>
</body>
</html>
