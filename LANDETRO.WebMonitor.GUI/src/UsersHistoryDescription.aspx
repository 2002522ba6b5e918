<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.UsersHistoryDescription" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Users History" />
        <p><asp:Label ID="Label1" runat="server" Text="The web activity of each user, day by day." /></p>
        <p><asp:Label ID="Label2" runat="server" Text="Choose a day to list the users active on it." /></p>
        <p><asp:Label ID="Label3" runat="server" Text="Select a user to see the sites requested." /></p>
        <p><asp:Label ID="Label4" runat="server" Text="The totals show hits and bandwidth per user." /></p>
    </form>
</body>
</html>
