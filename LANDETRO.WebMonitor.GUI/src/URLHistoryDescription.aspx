<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.URLHistoryDescription" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="URL History" />
        <p><asp:Label ID="Label1" runat="server" Text="The sites visited through LANDETRO WebMonitor, day by day." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="Choose a day to list the URLs requested on it." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Select a URL to see who requested it and when." /></p>
    </form>
</body>
</html>
