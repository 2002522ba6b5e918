<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.WebBrowsingSearch" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
function ShowResults() { SetDisplay(['results'], ''); }
function HideResults() { SetDisplay(['results'], 'none'); }
function HideSearchingMessage() { }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
        <div class="pageheader">
            <asp:Image ID="imgMain" runat="server" ImageUrl="images/webbrowsing32.gif" AlternateText="" />
            <asp:Label ID="lblMain" runat="server" CssClass="title" Text="Web Browsing Quota Search" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Finds users' quota use under the web browsing policies; a user's count can be reset." />
        <asp:Label ID="Label3" runat="server" Text="Search" />
        <table id="Table1" runat="server">
            <tr><td><asp:Label ID="lblRule" runat="server" Text="Policy:" /></td>
                <td><div id="UsersDiv" runat="server"><asp:DropDownList ID="ddlPolicies" runat="server" /></div></td></tr>
            <tr><td><asp:Label ID="Label1" runat="server" Text="User or IP:" /></td>
                <td><telerik:RadComboBox ID="txtUserIp" runat="server" OnItemsRequested="txtUserIp_ItemsRequested" />
                    <asp:Label ID="Label4" runat="server" Text="(empty: all users)" /></td></tr>
            <tr><td></td><td><asp:Button ID="btnSearch" runat="server" CssClass="button" Text="Search" OnClick="btnSearch_Click" /></td></tr>
        </table>
        <div id="results">
            <asp:Label ID="Label2" runat="server" CssClass="title" Text="Results" />
            <telerik:RadGrid ID="RadGridResults" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGrid_ItemEvent" OnItemCommand="RadGrid_ItemCommand">
                <MasterTableView>
                    <Columns>
                        <telerik:GridBoundColumn UniqueName="UserIP" DataField="SzUser" HeaderText="User / IP" />
                        <telerik:GridBoundColumn UniqueName="policy" DataField="SzRule" HeaderText="Policy" />
                        <telerik:GridBoundColumn UniqueName="CurrentCount" DataField="CurrentCount" HeaderText="Used" />
                        <telerik:GridBoundColumn UniqueName="ImThreshold" DataField="ImThreshold" HeaderText="Quota" />
                        <telerik:GridButtonColumn UniqueName="Reset" CommandName="Reset" ButtonType="ImageButton" ImageUrl="images/refresh.gif" Text="Reset" />
                    </Columns>
                </MasterTableView>
            </telerik:RadGrid>
        </div>
    </form>
</body>
</html>
