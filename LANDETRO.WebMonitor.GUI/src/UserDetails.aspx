<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.UserDetails" %>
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
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/singleuser16.gif" AlternateText="" />
        <asp:Label ID="lblTitle" runat="server" CssClass="title" />
        <asp:Label ID="lblSnapshot" runat="server" />
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:CheckBox ID="chkTrafficOverTimeChart" runat="server" Text="Traffic over time" Checked="true" />
            <asp:CheckBox ID="chkHitsOverTimeChart" runat="server" Text="Hits over time" Checked="true" />
            <asp:CheckBox ID="chkIMhitsOverTimeChart" runat="server" Text="IM messages over time" AutoPostBack="true" OnCheckedChanged="chkIMhitsOverTimeChart_CheckedChanged" />
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <telerik:RadDatePicker ID="dtDate" runat="server" />
            <asp:Button ID="btnGo" runat="server" Text="Go" OnClick="btnGo_Click" />
            <asp:Button ID="btnPrevious" runat="server" Text="&lt; Previous" OnClick="btnPrevious_Click" />
            <asp:Button ID="btnNext" runat="server" Text="Next &gt;" OnClick="btnNext_Click" />
        </p>
        <div id="usertrafficchart"><asp:Image ID="imgChartDownloads" runat="server" AlternateText="Traffic over time" /></div>
        <div id="userhitschart"><asp:Image ID="imgChartHits" runat="server" AlternateText="Hits over time" /></div>
        <div><asp:Image ID="imgIMHitsChart" runat="server" AlternateText="IM messages over time" /></div>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
            <MasterTableView DataKeyNames="SiteID">
                <Columns>
                    <telerik:GridBoundColumn UniqueName="SiteName" HeaderText="Site" DataField="SiteName" SortExpression="sitename" />
                    <telerik:GridBoundColumn UniqueName="SiteHits" HeaderText="Hits" DataField="SiteHits" SortExpression="sitehits" />
                    <telerik:GridBoundColumn UniqueName="Usage" HeaderText="Bandwidth (In / Out)" DataField="Usage" SortExpression="usage" />
                    <telerik:GridBoundColumn UniqueName="FileTypes" HeaderText="File Types" DataField="FileTypes" />
                    <telerik:GridBoundColumn UniqueName="SiteCategory" HeaderText="Category" DataField="SiteCategory" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
