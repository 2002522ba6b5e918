<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.VersionInformation" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="pageheader">
            <asp:Image ID="imgMain" runat="server" ImageUrl="images/version16.gif" AlternateText="" />
            <asp:Label ID="lblMain" runat="server" CssClass="title" Text="Version Information" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="The version and build of LANDETRO WebMonitor installed on this computer." />
        <table>
            <tr><td><asp:Label ID="Label1" runat="server" Text="Product:" /></td><td><asp:Label ID="lblProductName" runat="server" Text="LANDETRO WebMonitor" /></td></tr>
            <tr><td><asp:Label ID="Label3" runat="server" Text="Version:" /></td><td><asp:Label ID="lblVersionNumber" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label6" runat="server" Text="Build:" /></td><td><asp:Label ID="lblBuild" runat="server" /></td></tr>
        </table>
        <asp:Button ID="btnCkeckNewBuild" runat="server" CssClass="button" Text="Check for New Build" />
    </form>
</body>
</html>
