<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.categoryDetails" %>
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
        <asp:Image ID="imgChartHits" runat="server" Visible="false" AlternateText="" />
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
            <MasterTableView>
                <Columns>
                    <telerik:GridTemplateColumn UniqueName="UserName" HeaderText="User" SortExpression="username">
                        <ItemTemplate><asp:HyperLink ID="lnkUser" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("username"))) %>' NavigateUrl='<%# "UserDetails.aspx?user=" + HttpUtility.UrlEncode(Convert.ToString(Eval("username"))) + "&IsCat=true&SearchURL=" + HttpUtility.UrlEncode(Request.Params["Category"]) %>' /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridTemplateColumn UniqueName="SiteName" HeaderText="Site" SortExpression="sitename">
                        <ItemTemplate><asp:HyperLink ID="lnkSite" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("sitename"))) %>' NavigateUrl='<%# "URLDetails.aspx?Site=" + HttpUtility.UrlEncode(Convert.ToString(Eval("sitename"))) %>' /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="Bandwidth" HeaderText="Bandwidth (In / Out)" DataField="bandwidth" SortExpression="bandwidth" />
                    <telerik:GridBoundColumn UniqueName="Hits" HeaderText="Hits" DataField="count" SortExpression="hits" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
