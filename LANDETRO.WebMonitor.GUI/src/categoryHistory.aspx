<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.categoryHistory" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/sitecategories16.gif" AlternateText="" />
        <asp:Label ID="lblTitle" runat="server" CssClass="title" />
        <asp:Label ID="lblSnapshot" runat="server" />
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <telerik:RadDatePicker ID="dtDate" runat="server" />
            <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" />
            <asp:Button ID="btnPrevious" runat="server" Text="&lt; Previous" OnClick="btnPrevious_Click" />
            <asp:Button ID="btnNext" runat="server" Text="Next &gt;" OnClick="btnNext_Click" />
        </p>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand" OnItemDataBound="RadGrid_ItemDataBound">
            <MasterTableView>
                <Columns>
                    <telerik:GridBoundColumn UniqueName="Usage" HeaderText="Bandwidth (In / Out)" DataField="usage" SortExpression="bandwidth" />
                    <telerik:GridHyperLinkColumn UniqueName="Category" HeaderText="Category" DataTextField="siteinfo" DataNavigateUrlFields="siteinfo" DataNavigateUrlFormatString="categoryDetails.aspx?Category={0}" SortExpression="category" />
                    <telerik:GridBoundColumn UniqueName="Sites" HeaderText="Sites" DataField="sites" SortExpression="sites" />
                    <telerik:GridBoundColumn UniqueName="Users" HeaderText="Users" DataField="users" SortExpression="users" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
