<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Whitelist" %>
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
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Whitelist" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnApply_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="Label2" runat="server" CssClass="description" Text="Users, IP addresses and sites that are never blocked, permanently or for some hours." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="Permanent" PageViewID="RadPageView1" />
                <telerik:RadTab Text="Temporary" PageViewID="RadPageView2" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <div>
                    <asp:DropDownList ID="cboUserTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboUserTypes_SelectedIndexChanged" />
                    <div id="UsersDiv" runat="server" style="display:inline">
                        <telerik:RadComboBox ID="cboUsersUser" runat="server" Visible="false" OnItemsRequested="cboUsersUser_ItemsRequested" />
                        <asp:TextBox ID="txtUsersIP" runat="server" Visible="false" />
                        <asp:TextBox ID="txtUsersSite" runat="server" />
                    </div>
                    <asp:Button ID="btnUsersAdd" runat="server" CssClass="button" Text="Add" OnClick="btnUsersAdd_Click" />
                </div>
                <div id="UsersErrorDiv" runat="server"><asp:Label ID="lblUsersError" runat="server" CssClass="error" /></div>
                <telerik:RadToolTip ID="tt_UsersSite" runat="server" TargetControlID="txtUsersSite" Text="A site, e.g. www.example.com" />
                <asp:GridView ID="grdList" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdList_RowDeleting" OnRowDataBound="grdList_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="Value" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <telerik:RadToolTip ID="tt_AppliesToIP" runat="server" TargetControlID="txtUsersIP" Text="An IP address (e.g. 192.168.0.10)." />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <asp:Label ID="Label1" runat="server" CssClass="description" />
                <asp:Button ID="btnAddTempWhitelist" runat="server" CssClass="button" Text="Grant Temporary Access" OnClientClick="DisplayPopup('grantAccessPopupMask', 'grantAccessPopupShadow', 'grantAccessPopupWindow'); return false;" />
                <telerik:RadGrid ID="RadGridTempWhitelist" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGridTempWhitelist_ItemEvent" OnItemCommand="RadGridTempWhitelist_ItemCommand" OnItemDataBound="RadGridTempWhitelist_ItemDataBound" OnDeleteCommand="RadGridTempWhitelist_DeleteCommand">
                    <MasterTableView>
                        <Columns>
                            <telerik:GridBoundColumn UniqueName="GrantTo" DataField="GrantTo" HeaderText="Granted To" />
                            <telerik:GridBoundColumn UniqueName="AccessTo" DataField="AccessTo" HeaderText="Access To" />
                            <telerik:GridBoundColumn UniqueName="Hours" DataField="Hours" HeaderText="Hours Left" />
                            <telerik:GridTemplateColumn UniqueName="Delete">
                                <ItemTemplate><asp:ImageButton ID="imgRemove" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:Button ID="btnDeleteAll" runat="server" CssClass="button" Text="Remove All" OnClick="btnDeleteAll_Click" />
                <div id="grantAccessPopupMask"></div><div id="grantAccessPopupShadow"></div>
                <div id="grantAccessPopupWindow" class="popupsection">
                    <div class="popuptitle">Grant Temporary Access</div>
                    <asp:Label ID="Label3" runat="server" Text="Grant temporary access to a blocked site." />
                    <asp:Label ID="lblError" runat="server" CssClass="error" Visible="false" Text="Please fill in every field (hours: a whole number above 0)." />
                    <table>
                        <tr><td><asp:Label ID="Label4" runat="server" Text="Grant to:" /></td>
                            <td><asp:DropDownList ID="cboTempUser" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboTempUser_SelectedIndexChanged" />
                                <div id="TempUsersDiv" runat="server" style="display:inline">
                                    <telerik:RadComboBox ID="cboUser" runat="server" OnItemsRequested="cboUser_ItemsRequested" />
                                    <asp:TextBox ID="txtTempIP" runat="server" Visible="false" />
                                </div></td></tr>
                        <tr><td><asp:Label ID="Label5" runat="server" Text="Access to:" /></td><td><asp:TextBox ID="txtTempAccessTo" runat="server" /></td></tr>
                        <tr><td><asp:Label ID="Label6" runat="server" Text="For:" /></td><td><asp:TextBox ID="txtTempHours" runat="server" Columns="4" /><asp:Label ID="Label7" runat="server" Text="hours" /></td></tr>
                    </table>
                    <asp:Button ID="btnTempAdd" runat="server" CssClass="button" Text="Add" OnClick="btnTempAdd_Click" />
                    <asp:Button ID="btnTempCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnTempCancel_Click" />
                    <telerik:RadToolTip ID="tt_AppliesToIPTemp" runat="server" TargetControlID="txtTempIP" Text="An IP address (e.g. 192.168.0.10)." />
                    <telerik:RadToolTip ID="tt_TempAccessTo" runat="server" TargetControlID="txtTempAccessTo" Text="A site, e.g. www.example.com" />
                </div>
            </telerik:RadPageView>
        </telerik:RadMultiPage>
    </form>
</body>
</html>
