<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.BlockedPolicyReport" %>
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
        <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server">
            <input type="hidden" id="radGridClickedRowIndex" name="radGridClickedRowIndex" value="" />
        </telerik:RadCodeBlock>
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/report16.gif" AlternateText="" />
        <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Blocked Policies Report" />
        <asp:Label ID="lblFilterTitle" runat="server" CssClass="subtitle" />
        <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:Button ID="btnBack" runat="server" Text="Back" Visible="false" OnClick="btnBack_Click" />
            <asp:Button ID="btnExportCSV" runat="server" Text="Export to CSV" OnClick="btnExportCSV_Click" />
        </p>
        <p>
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <asp:DropDownList ID="ddlRange" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlRange_SelectedIndexChanged">
                <asp:ListItem Value="0" Text="Today" />
                <asp:ListItem Value="1" Text="Last 7 days" />
                <asp:ListItem Value="2" Text="Last 30 days" />
                <asp:ListItem Value="3" Text="Custom" />
            </asp:DropDownList>
            <asp:Panel ID="pnlTogglelblFromVisibility" runat="server" CssClass="inline"><asp:Label ID="lblFrom" runat="server" Text="From:" /></asp:Panel>
            <asp:Panel ID="pnlToggledtDateFromVisibility" runat="server" CssClass="inline"><telerik:RadDatePicker ID="dtDateFrom" runat="server" /></asp:Panel>
            <asp:Panel ID="pnlTogglelblToVisibility" runat="server" CssClass="inline"><asp:Label ID="lblTo" runat="server" Text="To:" /></asp:Panel>
            <asp:Panel ID="pnlToggledtDateToVisibility" runat="server" CssClass="inline"><telerik:RadDatePicker ID="dtDateTo" runat="server" /></asp:Panel>
            <asp:Button ID="btnApplyDate" runat="server" Text="Apply" OnClick="btnApplyDate_Click" />
        </p>
        <telerik:RadGrid ID="RadGrid" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSortCommand="RadGrid_SortCommand">
            <ClientSettings>
                <ClientEvents OnRowClick="ShowReportMenu" OnRowContextMenu="ShowReportMenu" />
            </ClientSettings>
            <MasterTableView>
                <Columns>
                    <telerik:GridBoundColumn UniqueName="PolicyType" DataField="PolicyType" HeaderText="Policy Type" />
                    <telerik:GridBoundColumn UniqueName="PolicyName" DataField="PolicyName" HeaderText="Policy" />
                    <telerik:GridBoundColumn UniqueName="NumberOfBreaches" DataField="NumberOfBreaches" HeaderText="Breaches" />
                    <telerik:GridBoundColumn UniqueName="NumberOfUsers" DataField="NumberOfUsers" HeaderText="Users" />
                    <telerik:GridBoundColumn UniqueName="NumberOfSites" DataField="NumberOfSites" HeaderText="Sites" />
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
        <input type="hidden" id="hTotalPages" runat="server" />
        <input type="hidden" id="hRecordsPerPage" runat="server" />
        <input type="hidden" id="hPageNumber" runat="server" />
        <input type="hidden" id="hCategoryName" runat="server" />
        <input type="hidden" id="hPolicyTypeName" runat="server" />
        <input type="hidden" id="hUserName" runat="server" />
        <input type="hidden" id="hDateFrom" runat="server" />
        <input type="hidden" id="hDateTo" runat="server" />
        <input type="hidden" id="hFromPage" runat="server" />
        <input type="hidden" id="sortOnField" runat="server" />
        <telerik:RadContextMenu ID="RadMenu1" runat="server" OnItemClick="RadMenu1_ItemClick">
            <Items>
                <telerik:RadMenuItem Text="View Blocked Users" />
                <telerik:RadMenuItem Text="View Blocked Categories" />
                <telerik:RadMenuItem Text="View Blocked Activity Log" />
            </Items>
        </telerik:RadContextMenu>
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
    </form>
</body>
</html>
