<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.AntiPhishingRule" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Anti-Phishing" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Blocks access to known phishing sites." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="General" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Notifications" PageViewID="RadPageView2" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <asp:CheckBox ID="chkBlockAccess" runat="server" Text="Block access to phishing sites" />
                <table>
                    <tr><td><asp:Label ID="Label17" runat="server" Text="Engine version:" /></td><td><asp:Label ID="lblEngineVersion" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="Label23" runat="server" Text="License status:" /></td><td><asp:Label ID="lblLicenseStatus" runat="server" /></td></tr>
                    <tr><td colspan="2"><asp:CheckBox ID="chkManageUpdates" runat="server" Text="" /><asp:Label ID="Label11" runat="server" Text="Check for updates every" />
                        <asp:TextBox ID="txtHours" runat="server" Columns="4" /><asp:Label ID="Label12" runat="server" Text="hours" /></td></tr>
                    <tr><td colspan="2"><asp:CheckBox ID="chkNotifyAdmin" runat="server" Text="" /><asp:Label ID="Label13" runat="server" Text="Notify the administrator when an update fails" /></td></tr>
                    <tr><td><asp:Label ID="Label14" runat="server" Text="Updates" /><asp:Label ID="Label15" runat="server" Text="Last updated:" /></td><td><asp:Label ID="lblLastUpdated" runat="server" /></td></tr>
                    <tr><td colspan="2"><asp:Button ID="btnUpdateNow" runat="server" CssClass="button" Text="Update Now" OnClick="btnUpdateNow_Click" /></td></tr>
                </table>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <div>
                    <asp:CheckBox ID="chkNotifyAdmins" runat="server" Text="Notify administrators" />
                    <asp:Label ID="Label1" runat="server" Text="E-mail:" />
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
