<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.ActiveConnections" %>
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
        <div class="title"><img src="images/currentconnections16.gif" alt="" /> Active Connections</div>
        <asp:Panel ID="warningPanel" runat="server" Visible="false" CssClass="error">
            The connection list is not available: the WebMonitor engine does not answer.
        </asp:Panel>
        <asp:Panel ID="contentPanel" runat="server" Visible="false">
            <p class="description">Connections the proxy is serving now.</p>
            <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand">
                <MasterTableView>
                    <Columns>
                    <telerik:GridBoundColumn UniqueName="User" HeaderText="User" DataField="User" SortExpression="User" />
                    <telerik:GridBoundColumn UniqueName="IP" HeaderText="IP Address" DataField="IP" SortExpression="IP" />
                    <telerik:GridBoundColumn UniqueName="Category" HeaderText="Category" DataField="Category" SortExpression="Category" />
                    <telerik:GridBoundColumn UniqueName="Bytes" HeaderText="Bytes (In / Out)" DataField="Bytes" SortExpression="BytesReceived" />
                    <telerik:GridBoundColumn UniqueName="Status" HeaderText="Status" DataField="Status" SortExpression="Status" />
                    <telerik:GridBoundColumn UniqueName="Url" HeaderText="URL" DataField="Url" SortExpression="Url" />
                    <telerik:GridTemplateColumn UniqueName="Kill" HeaderText="">
                        <ItemTemplate><asp:HyperLink ID="lnkKill" runat="server" Text="Stop" ToolTip="Stop this connection" Visible='<%# Eval("ShowStatusButton") %>' NavigateUrl='<%# "KillConnection.aspx?killid=" + Eval("KillId") + "&killpass=" + Eval("KillPass") %>' /></ItemTemplate>
                    </telerik:GridTemplateColumn>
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
        </asp:Panel>
        <asp:HiddenField ID="hfPageNumber" runat="server" />
        <asp:HiddenField ID="hfPageSize" runat="server" />
        <asp:HiddenField ID="hfTotalPages" runat="server" />
        <asp:HiddenField ID="hfSortColumn" runat="server" />
        <asp:HiddenField ID="hfSortDirection" runat="server" />
        <telerik:RadAjaxManager ID="AjaxManager" runat="server" />
    </form>
</body>
</html>
