<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Search" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
        // The first view searches for a user: the user input is hidden, as the server does for that choice.
        function ShowForUser() {
            SetDisplay(['lblUser', 'txtUserIp', 'lblUserNote'], 'none');
        }
        function ShowSearchingMessage() {
            HideWB();
            SetDisplay(['searching'], '');
        }
        function HideSearchingMessage() {
            SetDisplay(['searching'], 'none');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Image ID="imgMain" runat="server" ImageUrl="images/search_16.gif" AlternateText="" />
        <asp:Label ID="lblMain" runat="server" CssClass="title" Text="Search" />
        <p><asp:Label ID="lblDescription" runat="server" Text="Find the users, sites or categories of a period and open their report." /></p>
        <div id="searching" style="display:none">Searching...</div>
        <table>
            <tr>
                <td><asp:Label ID="lblSearchfor" runat="server" Text="Search for:" /></td>
                <td>
                    <asp:RadioButton ID="rdbtnSearchForUser" runat="server" GroupName="SearchFor" Text="Users" AutoPostBack="true" OnCheckedChanged="rdbtnSearchForUser_CheckedChanged" />
                    <asp:RadioButton ID="rdbtnSearchForSite" runat="server" GroupName="SearchFor" Text="Sites" AutoPostBack="true" OnCheckedChanged="rdbtnSearchForSite_CheckedChanged" />
                    <asp:RadioButton ID="rdbtnSearchForCategory" runat="server" GroupName="SearchFor" Text="Categories" AutoPostBack="true" OnCheckedChanged="rdbtnSearchForCategory_CheckedChanged" />
                </td>
            </tr>
            <tr><td colspan="2"><asp:Label ID="lblWhere" runat="server" Text="Where:" /> <asp:Label ID="Label3" runat="server" Text="(leave a field empty to match all)" /></td></tr>
            <tr>
                <td><asp:Label ID="lblUser" runat="server" Text="User / IP:" /></td>
                <td><telerik:RadComboBox ID="txtUserIp" runat="server" OnItemsRequested="txtUserIp_ItemsRequested" /> <asp:Label ID="lblUserNote" runat="server" Text="user name or IP address" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblSite" runat="server" Text="Site:" /></td>
                <td><asp:TextBox ID="txtSite" runat="server" /> <asp:Label ID="lblSiteNote" runat="server" Text="e.g. www.example.com" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lblCategory" runat="server" Text="Category:" /></td>
                <td><asp:DropDownList ID="ddlCategories" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label2" runat="server" Text="From:" /></td>
                <td><telerik:RadDatePicker ID="dtDateFrom" runat="server" /> <asp:Label ID="Label7" runat="server" Text="To:" /> <telerik:RadDatePicker ID="dtDateTo" runat="server" /></td>
            </tr>
        </table>
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClientClick="ShowSearchingMessage()" OnClick="btnSearch_Click" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    </form>
</body>
</html>
