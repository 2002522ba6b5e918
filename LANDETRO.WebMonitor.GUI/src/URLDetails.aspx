<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.URLDetails" %>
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
        <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server"><img src="images/LoadingProgress.gif" alt="Loading" /></telerik:RadAjaxLoadingPanel>
        <asp:Label ID="lblSnapshot" runat="server" />
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:CheckBox ID="chkTrafficOverTimeChart" runat="server" Text="Traffic over time" Checked="true" />
            <asp:CheckBox ID="chkHitsOverTimeChart" runat="server" Text="Hits over time" Checked="true" />
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <telerik:RadDatePicker ID="dtDate" runat="server" />
            <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" />
            <asp:Button ID="btnPrevious" runat="server" Text="&lt; Previous" OnClick="btnPrevious_Click" />
            <asp:Button ID="btnNext" runat="server" Text="Next &gt;" OnClick="btnNext_Click" />
        </p>
        <div id="sitetrafficchart"><asp:Image ID="imgChartDownloads" runat="server" AlternateText="Traffic over time" /></div>
        <div id="sitehitschart"><asp:Image ID="imgChartHits" runat="server" AlternateText="Hits over time" /></div>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
            <MasterTableView DataKeyNames="UserID">
                <Columns>
                    <telerik:GridBoundColumn UniqueName="UserName" HeaderText="User" DataField="UserName" SortExpression="username" />
                    <telerik:GridBoundColumn UniqueName="Usage" HeaderText="Bandwidth (In / Out)" DataField="Usage" SortExpression="usage" />
                    <telerik:GridBoundColumn UniqueName="UserHits" HeaderText="Hits" DataField="UserHits" SortExpression="userhits" />
                    <telerik:GridBoundColumn UniqueName="FileTypes" HeaderText="File Types" DataField="FileTypes" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadGrid ID="RadGridGrouped" runat="server" AllowSorting="true" AutoGenerateColumns="false" Visible="false" OnSortCommand="RadGridGrouped_SortCommand" OnDetailTableDataBind="RadGridGrouped_DetailTableDataBind">
            <MasterTableView DataKeyNames="Name">
                <Columns>
                    <telerik:GridHyperLinkColumn UniqueName="Name" HeaderText="Site" DataTextField="name" DataNavigateUrlFields="name" DataNavigateUrlFormatString="URLDetails.aspx?Site={0}" SortExpression="name" />
                    <telerik:GridBoundColumn UniqueName="SiteCategory" HeaderText="Category" DataField="sitecategory" SortExpression="sitecategory" />
                    <telerik:GridBoundColumn UniqueName="Bandwidth" HeaderText="Bandwidth (In / Out)" DataField="sitebytesin" SortExpression="sitebytesin" />
                    <telerik:GridBoundColumn UniqueName="Hits" HeaderText="Hits" DataField="hits" SortExpression="hits" />
                </Columns>
                <DetailTables>
                    <telerik:GridTableView Name="Users">
                        <Columns>
                            <telerik:GridBoundColumn UniqueName="SubUserName" HeaderText="User" DataField="UserName" />
                            <telerik:GridBoundColumn UniqueName="SubUsage" HeaderText="Bandwidth (In / Out)" DataField="Usage" />
                            <telerik:GridBoundColumn UniqueName="SubUserHits" HeaderText="Hits" DataField="UserHits" />
                            <telerik:GridBoundColumn UniqueName="SubFileTypes" HeaderText="File Types" DataField="FileTypes" />
                        </Columns>
                    </telerik:GridTableView>
                </DetailTables>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
