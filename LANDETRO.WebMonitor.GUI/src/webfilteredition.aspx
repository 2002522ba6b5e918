<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.WebFilterEdition" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="WebFilter Edition" />
        <p><asp:Label ID="Label1" runat="server" Text="Controls which sites users may visit and when." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="Web Browsing Policies and Thresholds: time and bandwidth limits." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Web Filtering Policies and the WebGrade Database: access by site category." /></p>
    </form>
</body>
</html>
