<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.QuarantineDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="title"><img src="images/quarantine16.gif" alt="" /> <asp:Label ID="Label5" runat="server" Text="Quarantined item" /></div>
        <div class="buttons">
            <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
            <asp:Button ID="btnApprove" runat="server" Text="Approve" OnClick="btnApprove_Click" />
            <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
        </div>
        <table>
            <tr><td><asp:Label ID="Label1" runat="server" Text="Downloaded by:" /></td><td><asp:Label ID="lblDownloadedBy" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label3" runat="server" Text="Download URL:" /></td><td><asp:Label ID="lblDownloadURL" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label6" runat="server" Text="Quarantine reason:" /></td><td><asp:Label ID="lblQuarantineReason" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label8" runat="server" Text="Quarantined on:" /></td><td><asp:Label ID="lblQuarantinedOn" runat="server" /></td></tr>
        </table>
    </form>
</body>
</html>
