<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Anonymization" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
        // After the check box changed: the password boxes the server disabled look disabled.
        function UpdateTextboxes() {
            var ids = ['Password1', 'Password1Confirm', 'Password2', 'Password2Confirm'];
            for (var i = 0; i < ids.length; i++) {
                var box = document.getElementById(ids[i]);
                if (box) {
                    box.className = box.disabled ? 'editbox editbox_disabled' : 'editbox';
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Anonymization" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" />
        <asp:CheckBox ID="anonEnabled" runat="server" CssClass="checkbox" Text="Enable anonymization" AutoPostBack="true" OnCheckedChanged="CheckChanged" />
        <asp:Panel ID="EnablePanel" runat="server">
            <table>
                <tr><td colspan="2"><asp:Label ID="Label1" runat="server" Text="Responsible Person 1" /></td></tr>
                <tr><td>Password:</td><td><asp:TextBox ID="Password1" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                <tr><td>Confirm password:</td><td><asp:TextBox ID="Password1Confirm" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                <tr><td colspan="2"><asp:Label ID="Label2" runat="server" Text="Responsible Person 2" /></td></tr>
                <tr><td>Password:</td><td><asp:TextBox ID="Password2" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                <tr><td>Confirm password:</td><td><asp:TextBox ID="Password2Confirm" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
            </table>
        </asp:Panel>
        <asp:Panel ID="DisablePanel" runat="server">
            <asp:Label ID="Label3" runat="server" Text="Passwords of Responsible Person 1 and 2:" />
            <table>
                <tr><td>Responsible Person 1:</td><td><asp:TextBox ID="DisablePassword1" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
                <tr><td>Responsible Person 2:</td><td><asp:TextBox ID="DisablePassword2" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
            </table>
            <asp:Button ID="validateButton" runat="server" CssClass="button" Text="Validate" OnClick="validateButton_Click" />
        </asp:Panel>
    </form>
</body>
</html>
