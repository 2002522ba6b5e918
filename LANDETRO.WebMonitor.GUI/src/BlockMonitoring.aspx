<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.BlockMonitoring" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Blocked Monitoring" />
        <p><asp:Label ID="Label1" runat="server" Text="Reports of the web requests that LANDETRO WebMonitor blocked." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="By Users: the blocked requests of each user." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="By Policy: the policies that blocked requests." /></p>
        <p><asp:Label ID="Label4" runat="server" Text="By Policy Type: blocked requests by type of policy." /></p>
        <p><asp:Label ID="Label5" runat="server" Text="By Categories: blocked requests by web category." /></p>
        <p><asp:Label ID="Label6" runat="server" Text="Activity Log: every blocked request in turn." /></p>
    </form>
</body>
</html>
