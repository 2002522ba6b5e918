<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.BitDefender" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="BitDefender" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Settings of the BitDefender anti-virus engine." />
        <table>
            <tr><td><asp:Label ID="Label17" runat="server" Text="Engine version:" /></td><td><asp:Label ID="lblEngineVersion" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label21" runat="server" Text="License status:" /></td><td><asp:Label ID="lblLicenseStatus" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:CheckBox ID="chkManageUpdates" runat="server" Text="" /><asp:Label ID="Label11" runat="server" Text="Check for updates every" />
                <asp:TextBox ID="txtHours" runat="server" Columns="4" /><asp:Label ID="Label12" runat="server" Text="hours" /></td></tr>
            <tr><td colspan="2"><asp:CheckBox ID="chkNotifyAdmin" runat="server" Text="" /><asp:Label ID="Label13" runat="server" Text="Notify the administrator when an update fails" /></td></tr>
            <tr><td><asp:Label ID="Label14" runat="server" Text="Updates" /><asp:Label ID="Label15" runat="server" Text="Last updated:" /></td><td><asp:Label ID="lblLastUpdated" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:Button ID="btnUpdateNow" runat="server" CssClass="button" Text="Update Now" OnClick="btnUpdateNow_Click" /></td></tr>
        </table>
    </form>
</body>
</html>
