<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.AccessMonitoring" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Access Monitoring" />
        <p><asp:Label ID="Label1" runat="server" Text="Reports of the web access allowed through LANDETRO WebMonitor, over a period you choose." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="By Users: the hits and bandwidth of each user." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="By Sites: the sites visited most." /></p>
        <p><asp:Label ID="Label4" runat="server" Text="By Domains: the domains visited most." /></p>
        <p><asp:Label ID="Label5" runat="server" Text="By Categories: the web categories of the sites visited." /></p>
    </form>
</body>
</html>
