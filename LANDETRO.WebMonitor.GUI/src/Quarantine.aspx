<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Quarantine" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="title"><img src="images/quarantine16.gif" alt="" /> <asp:Label ID="lblTitle" runat="server" Text="Quarantine" /></div>
        <asp:Label ID="Label2" runat="server" CssClass="description" Text="Downloads held back by the download control, web filtering and virus scanning policies wait here for approval." />
        <p>
            <asp:Label ID="Label3" runat="server" Text="Search:" />
            <asp:TextBox ID="txtSearch" runat="server" Columns="40" />
            <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtSearch" ErrorMessage="Enter a text to search for." Display="Dynamic" />
        </p>
        <table>
            <tr><th><asp:Label ID="Label13" runat="server" Text="Quarantined items" /></th><th><asp:Label ID="Label14" runat="server" Text="Count" /></th></tr>
            <tr><td><asp:LinkButton ID="lblToday" runat="server" CausesValidation="false" OnClientClick="location.href='QuarantineItems.aspx?ID=today'; return false;" /></td><td><asp:Label ID="lblTodayCount" runat="server" /></td></tr>
            <tr><td><asp:LinkButton ID="lblYesterday" runat="server" CausesValidation="false" OnClientClick="location.href='QuarantineItems.aspx?ID=yesterday'; return false;" /></td><td><asp:Label ID="lblYesterdayCount" runat="server" /></td></tr>
            <tr><td><asp:LinkButton ID="lblThisWeek" runat="server" CausesValidation="false" OnClientClick="location.href='QuarantineItems.aspx?ID=thisweek'; return false;" /></td><td><asp:Label ID="lblThisWeekCount" runat="server" /></td></tr>
            <tr><td><asp:LinkButton ID="lblAllItems" runat="server" CausesValidation="false" OnClientClick="location.href='QuarantineItems.aspx?ID=allitems'; return false;" /></td><td><asp:Label ID="lblAllItemsCount" runat="server" /></td></tr>
        </table>
    </form>
</body>
</html>
