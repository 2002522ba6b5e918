<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.TopBWConsumptionSite" %>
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
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/site16.gif" AlternateText="" />
        <asp:Label ID="lblTitle" runat="server" CssClass="title" />
        <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server"><img src="images/LoadingProgress.gif" alt="Loading" /></telerik:RadAjaxLoadingPanel>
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
            <asp:Button ID="btnExportCSV" runat="server" Text="Export to CSV" OnClick="btnExportCSV_Click" />
        </p>
        <p>
            <asp:Label ID="lblFilter" runat="server" Text="Filter:" />
            <asp:CheckBox ID="chkGroupDomains" runat="server" Text="Group by domain" Checked="true" AutoPostBack="true" OnCheckedChanged="chkGroupDomains_CheckedChanged" />
            <asp:CheckBox ID="chkbxNonRef" runat="server" Text="Hide Referrals" AutoPostBack="true" OnCheckedChanged="chkbxNonRef_CheckedChanged" />
            <telerik:RadToolTip ID="tt_NonReferral" runat="server" TargetControlID="chkbxNonRef">Referrals are the sites a page loads by itself (images, adverts, scripts); hiding them leaves the sites users went to.</telerik:RadToolTip>
        </p>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
            <MasterTableView DataKeyNames="rowid">
                <Columns>
                    <telerik:GridHyperLinkColumn UniqueName="Name" HeaderText="Site" DataTextField="name" DataNavigateUrlFields="name" DataNavigateUrlFormatString="URLDetails.aspx?Site={0}" SortExpression="name" />
                    <telerik:GridBoundColumn UniqueName="SiteCategory" HeaderText="Category" DataField="sitecategory" SortExpression="sitecategory" />
                    <telerik:GridBoundColumn UniqueName="Bandwidth" HeaderText="Bandwidth (In / Out)" DataField="sitebytesin" SortExpression="sitebytesin" />
                    <telerik:GridBoundColumn UniqueName="Hits" HeaderText="Hits" DataField="hits" SortExpression="hits" />
                    <telerik:GridTemplateColumn UniqueName="Chart">
                        <HeaderTemplate><img src="SmallChartLegend.ashx" alt="Hits per 5 minutes" /></HeaderTemplate>
                        <ItemTemplate><asp:Image ID="imgChart" runat="server" ImageUrl='<%# "InlineChart.ashx?ID=" + Eval("rowid") %>' AlternateText="" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadGrid ID="RadGrid2" runat="server" AllowSorting="true" AutoGenerateColumns="false" Visible="false" OnSortCommand="RadGrid_SortCommand" OnDetailTableDataBind="RadGrid2_DetailTableDataBind">
            <MasterTableView DataKeyNames="Sites">
                <Columns>
                    <telerik:GridHyperLinkColumn UniqueName="Name" HeaderText="Domain" DataTextField="name" DataNavigateUrlFields="sites,name" DataNavigateUrlFormatString="URLDetails.aspx?Site={0}&amp;Name={1}" SortExpression="name" />
                    <telerik:GridBoundColumn UniqueName="SiteCategory" HeaderText="Category" DataField="sitecategory" SortExpression="sitecategory" />
                    <telerik:GridBoundColumn UniqueName="Bandwidth" HeaderText="Bandwidth (In / Out)" DataField="sitebytesin" SortExpression="sitebytesin" />
                    <telerik:GridBoundColumn UniqueName="Hits" HeaderText="Hits" DataField="hits" SortExpression="hits" />
                </Columns>
                <DetailTables>
                    <telerik:GridTableView Name="Sites">
                        <Columns>
                            <telerik:GridHyperLinkColumn UniqueName="SubName" HeaderText="Site" DataTextField="name" DataNavigateUrlFields="name" DataNavigateUrlFormatString="URLDetails.aspx?Site={0}" />
                            <telerik:GridBoundColumn UniqueName="SubSiteCategory" HeaderText="Category" DataField="sitecategory" />
                            <telerik:GridBoundColumn UniqueName="SubBandwidth" HeaderText="Bandwidth (In / Out)" DataField="sitebytesin" />
                            <telerik:GridBoundColumn UniqueName="SubHits" HeaderText="Hits" DataField="hits" />
                        </Columns>
                    </telerik:GridTableView>
                </DetailTables>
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
