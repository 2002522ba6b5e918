<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.hiddenDownloads" %>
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
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
        <asp:Image ID="imgTitle" runat="server" ImageUrl="images/hiddendownloads16.gif" AlternateText="" />
        <asp:Label ID="Label2" runat="server" CssClass="title" Text="Hidden&nbsp;Downloads" />
        <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server"><img src="images/LoadingProgress.gif" alt="Loading" /></telerik:RadAjaxLoadingPanel>
        <asp:ImageButton ID="btnRefresh" runat="server" ImageUrl="images/refresh.gif" AlternateText="Refresh" OnClick="btnRefresh_Click" />
        <p>
            <asp:Label ID="Label3" runat="server" Text="Downloads that software makes in the background, without a page asking for them." />
            <asp:Label ID="Label10" runat="server" Text="Whitelist a host to let its downloads through." />
        </p>
        <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <p>
            <asp:Label ID="Label1" runat="server" Text="Group by:" />
            <asp:RadioButton ID="rdbtnURL" runat="server" GroupName="GroupBy" Text="URL" AutoPostBack="true" OnCheckedChanged="rdbtnURL_CheckedChanged" />
            <asp:RadioButton ID="rdbtnAgent" runat="server" GroupName="GroupBy" Text="User agent" AutoPostBack="true" OnCheckedChanged="rdbtnAgent_CheckedChanged" />
            <asp:RadioButton ID="rdbtnIP" runat="server" GroupName="GroupBy" Text="IP" AutoPostBack="true" OnCheckedChanged="rdbtnIP_CheckedChanged" />
            <asp:Label ID="lblViewDataFor" runat="server" Text="View data for:" />
            <asp:DropDownList ID="cmbRange" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbRange_SelectedIndexChanged">
                <asp:ListItem Value="0" Text="Today" />
                <asp:ListItem Value="1" Text="Since yesterday" />
                <asp:ListItem Value="7" Text="Last 7 days" />
                <asp:ListItem Value="30" Text="Last 30 days" />
            </asp:DropDownList>
            <asp:Label ID="Label4" runat="server" Text="Show:" />
            <asp:RadioButton ID="rdbtnAll" runat="server" GroupName="Filter" Text="All" AutoPostBack="true" OnCheckedChanged="rdbtnAll_CheckedChanged" />
            <asp:RadioButton ID="rdbtnPackages" runat="server" GroupName="Filter" Text="Packages" Checked="true" AutoPostBack="true" OnCheckedChanged="rdbtnPackages_CheckedChanged" />
        </p>
        <telerik:RadGrid ID="RadGrid" runat="server" AllowSorting="true" AutoGenerateColumns="false" OnSortCommand="RadGrid_SortCommand" OnItemCommand="RadGrid_ItemCommand" OnDetailTableDataBind="RadGrid_DetailTableDataBind">
            <MasterTableView DataKeyNames="URL">
                <Columns>
                    <telerik:GridBoundColumn UniqueName="LastTime" HeaderText="Last Download" DataField="LastTime" SortExpression="lasttime" />
                    <telerik:GridBoundColumn UniqueName="Count" HeaderText="Downloads" DataField="Count" SortExpression="count" />
                    <telerik:GridBoundColumn UniqueName="FileType" HeaderText="File Type" DataField="FileType" SortExpression="filetype" />
                    <telerik:GridBoundColumn UniqueName="ContentType" HeaderText="Content Type" DataField="ContentType" SortExpression="contenttype" />
                    <telerik:GridBoundColumn UniqueName="URL" HeaderText="URL" DataField="URL" SortExpression="url" />
                    <telerik:GridBoundColumn UniqueName="UserAgent" HeaderText="User Agent" DataField="UserAgent" SortExpression="useragent" />
                    <telerik:GridBoundColumn UniqueName="MainIP" HeaderText="IP" DataField="MainIP" SortExpression="ip" />
                    <telerik:GridButtonColumn UniqueName="Whitelist" CommandName="Whitelist" Text="Whitelist" />
                </Columns>
                <DetailTables>
                    <telerik:GridTableView Name="Downloads">
                        <Columns>
                            <telerik:GridBoundColumn UniqueName="subtime" HeaderText="Last Download" DataField="LastTime" />
                            <telerik:GridBoundColumn UniqueName="subcount" HeaderText="Downloads" DataField="Count" />
                            <telerik:GridTemplateColumn UniqueName="iplink" HeaderText="IP">
                                <ItemTemplate><asp:LinkButton ID="lnkIP" runat="server" CommandName="FilterByIP" Text='<%# Eval("ip") %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="userlink" HeaderText="User">
                                <ItemTemplate><asp:LinkButton ID="lnkUser" runat="server" CommandName="FilterByUser" Text='<%# Eval("user") %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="suburl" HeaderText="URL (whitelist)">
                                <ItemTemplate><asp:LinkButton ID="lnkURL" runat="server" CommandName="SubWhitelist" Text='<%# Eval("URL") %>' /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="subuseragent" HeaderText="User Agent" DataField="UserAgent" />
                        </Columns>
                    </telerik:GridTableView>
                </DetailTables>
            </MasterTableView>
        </telerik:RadGrid>
        <asp:Label ID="Label6" runat="server" Text="Click a row's + to see its single downloads; click an IP or user to show only theirs." />
    </form>
</body>
</html>
