<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.iDashboard" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
        function showLoadingGif() { document.getElementById('loadingGif').style.display = ''; }
        function hideLoadingGif() { document.getElementById('loadingGif').style.display = 'none'; }
    </script>
</head>
<body onload="hideLoadingGif()">
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <div class="title"><img src="images/dashboard16.gif" alt="" /> Dashboard</div>
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <telerik:RadWindowManager ID="RadWindowManager1" runat="server">
            <Windows>
                <telerik:RadWindow ID="maxWindow" runat="server" NavigateUrl="about:blank" Width="920px" Height="460px" CssClass="popupwindow" />
            </Windows>
        </telerik:RadWindowManager>
        <div class="widgets" onclick="if ((event.target || event.srcElement).type == 'checkbox') showLoadingGif();">
            Widgets:
            <asp:CheckBox ID="chkBtnLatestBlockedUsers" runat="server" Text="Last Blocked Requests" AutoPostBack="true" OnCheckedChanged="chkBtnLatestBlockedUsers_CheckedChanged" />
            <asp:CheckBox ID="chkBtnLatestBlockedThreats" runat="server" Text="Last Blocked Security Threats" AutoPostBack="true" OnCheckedChanged="chkBtnLatestBlockedThreats_CheckedChanged" />
            <asp:CheckBox ID="chkBtnLatestBlockedCategories" runat="server" Text="Last Blocked Categories" AutoPostBack="true" OnCheckedChanged="chkBtnLatestBlockedCategories_CheckedChanged" />
            <asp:CheckBox ID="chkBtnTopCatsByBW" runat="server" Text="Top Categories (Bandwidth)" AutoPostBack="true" OnCheckedChanged="chkBtnTopCatsByBW_CheckedChanged" />
            <asp:CheckBox ID="chkBtnTopCatsByHits" runat="server" Text="Top Categories (Sites)" AutoPostBack="true" OnCheckedChanged="chkBtnTopCatsByHits_CheckedChanged" />
            <asp:CheckBox ID="chkBtnHitsBWChart" runat="server" Text="Hits and Bandwidth Chart" AutoPostBack="true" OnCheckedChanged="chkBtnHitsBWChart_CheckedChanged" />
            <asp:CheckBox ID="chkBtnTopBlockedCats" runat="server" Text="Top Blocked Categories" AutoPostBack="true" OnCheckedChanged="chkBtnTopBlockedCats_CheckedChanged" />
            <asp:CheckBox ID="chkBtnTodaysStats" runat="server" Text="Today's Statistics" AutoPostBack="true" OnCheckedChanged="chkBtnTodaysStats_CheckedChanged" />
            <asp:CheckBox ID="chkBtnHitsOverTime" runat="server" Text="Hits Over Time" AutoPostBack="true" OnCheckedChanged="chkBtnHitsOverTime_CheckedChanged" />
            <asp:CheckBox ID="chkBtnBWUsage" runat="server" Text="Bandwidth Usage Trends" AutoPostBack="true" OnCheckedChanged="chkBtnBWUsage_CheckedChanged" />
        </div>
        <asp:UpdatePanel ID="UpdatePanel3" runat="server">
            <ContentTemplate>
                <asp:Timer ID="RefreshTimer" runat="server" Enabled="false" OnTick="RefreshTimer_Tick" />
                <table class="status">
                    <tr><td><asp:Label ID="Label4" runat="server" Text="Web security:" /></td>
                        <td><asp:Image ID="imgWebSecurityStatus" runat="server" ImageUrl="images/inactive.gif" AlternateText="" /> <asp:Label ID="txtWebSecurityStatus" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="Label23" runat="server" Text="Web filtering:" /></td>
                        <td><asp:Image ID="imgWebFilterStatus" runat="server" ImageUrl="images/inactive.gif" AlternateText="" /> <asp:Label ID="txtWebFilterStatus" runat="server" /></td></tr>
                </table>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:CheckBox ID="chkbxAutoRefresh" runat="server" Text="Auto refresh" AutoPostBack="true" OnCheckedChanged="chkbxAutoRefresh_CheckedChanged" />
                <asp:Label ID="Label6" runat="server" Text="Refresh every" />
                <asp:DropDownList ID="cmbRefreshTime" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbRefreshTime_SelectedIndexChanged" />
                <asp:Label ID="Label12" runat="server" Text="seconds" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <div id="loadingGif">
            <asp:Image ID="Image1" runat="server" ImageUrl="images/LoadingProgress.gif" AlternateText="" />
            <asp:Label ID="loadinggiftitlelable" runat="server" Text="Loading..." />
        </div>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <telerik:RadDockLayout ID="RadDockLayout1" runat="server" OnSaveDockLayout="RadDockLayout1_SaveDockLayout" OnLoadDockLayout="RadDockLayout1_LoadDockLayout">
                    <telerik:RadDockZone ID="RadDockZone1" runat="server" CssClass="dockzone" />
                </telerik:RadDockLayout>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Label ID="Label1" runat="server" CssClass="note" Text="Choose the widgets above; close or collapse them with the buttons on their title bars." />
    </form>
</body>
</html>
