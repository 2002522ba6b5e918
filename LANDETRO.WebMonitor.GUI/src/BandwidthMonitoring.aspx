<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.BandwidthMonitoring" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Bandwidth Monitoring" />
        <p><asp:Label ID="Label1" runat="server" Text="The bandwidth used through LANDETRO WebMonitor." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="By Users: the bandwidth each user consumed." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="By Sites: the sites that consumed the most bandwidth." /></p>
        <p><asp:Label ID="Label4" runat="server" Text="By Categories: the bandwidth of each web category." /></p>
    </form>
</body>
</html>
