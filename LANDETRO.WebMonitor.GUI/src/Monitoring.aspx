<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Monitoring" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label2" runat="server" CssClass="title" Text="Monitoring" />
        <p><asp:Label ID="Label1" runat="server" Text="Watch the web traffic that passes through LANDETRO WebMonitor as it happens." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Active Connections" /></p>
        <p><asp:Label ID="Label4" runat="server" Text="The connections open right now: user, site, category and bytes transferred. A connection can be ended from here." /></p>
        <p><asp:Label ID="Label9" runat="server" Text="Past Connections" /></p>
        <p><asp:Label ID="Label10" runat="server" Text="The connections that ended most recently." /></p>
        <p><asp:Label ID="Label8" runat="server" Text="Hidden Downloads" /></p>
        <p><asp:Label ID="Label5" runat="server" Text="Downloads that continue in the background, with their progress and status." /></p>
    </form>
</body>
</html>
