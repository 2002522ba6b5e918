<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.URLHistory" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/site16.gif" AlternateText="" />
        <asp:Label ID="lblTitle" runat="server" CssClass="title" />
        <asp:Label ID="lblSnapshot" runat="server" />
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:CheckBox ID="chkShowCharts" runat="server" Text="Show charts" AutoPostBack="true" OnCheckedChanged="chkShowCharts_CheckedChanged" />
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <telerik:RadDatePicker ID="dtDate" runat="server" />
            <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" />
            <asp:Button ID="btnPrevious" runat="server" Text="&lt; Previous" OnClick="btnPrevious_Click" />
            <asp:Button ID="btnNext" runat="server" Text="Next &gt;" OnClick="btnNext_Click" />
        </p>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
            <MasterTableView DataKeyNames="rowid">
                <Columns>
                    <telerik:GridHyperLinkColumn UniqueName="Name" HeaderText="Site" DataTextField="name" DataNavigateUrlFields="name" DataNavigateUrlFormatString="URLDetails.aspx?Site={0}" SortExpression="name" />
                    <telerik:GridBoundColumn UniqueName="SiteCategory" HeaderText="Category" DataField="sitecategory" />
                    <telerik:GridBoundColumn UniqueName="SurfTime" HeaderText="Surf Time" DataField="sitesurftime" SortExpression="sitesurftime" />
                    <telerik:GridBoundColumn UniqueName="Bandwidth" HeaderText="Bandwidth (In / Out)" DataField="sitebytesin" SortExpression="sitebytesin" />
                    <telerik:GridBoundColumn UniqueName="Hits" HeaderText="Hits" DataField="hits" SortExpression="hits" />
                    <telerik:GridBoundColumn UniqueName="Users" HeaderText="Users" DataField="usersorip" />
                    <telerik:GridTemplateColumn UniqueName="Chart">
                        <HeaderTemplate><img src="SmallChartLegend.ashx" alt="Hits per 5 minutes" /></HeaderTemplate>
                        <ItemTemplate><asp:Image ID="imgChart" runat="server" ImageUrl='<%# "InlineChart.ashx?ID=" + Eval("rowid") %>' AlternateText="" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="FileTypes" HeaderText="File Types" DataField="filetypes" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <asp:Panel ID="pnlPaging" runat="server" CssClass="paging">
            <asp:LinkButton ID="btnFirst_DC" runat="server" Text="First" OnClick="btnFirst_DC_Click" />
            <asp:LinkButton ID="btnPrevious_DC" runat="server" Text="Previous" OnClick="btnPrevious_DC_Click" />
            <asp:Label ID="Label1" runat="server" Text="Page" />
            <asp:Label ID="lblCurrentPage" runat="server" />
            <asp:Label ID="Label3" runat="server" Text="of" />
            <asp:Label ID="lblTotalPages" runat="server" />
            <asp:LinkButton ID="btnNext_DC" runat="server" Text="Next" OnClick="btnNext_DC_Click" />
            <asp:LinkButton ID="btnLast_DC" runat="server" Text="Last" OnClick="btnLast_DC_Click" />
            <asp:TextBox ID="txtCurrentPage" runat="server" Columns="4" />
            <asp:Button ID="btnGo_DC" runat="server" Text="Go" OnClick="btnGo_DC_Click" />
        </asp:Panel>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
