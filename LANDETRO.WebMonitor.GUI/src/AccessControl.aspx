<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.AccessControl" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Access Control" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnApply_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Users and IP addresses allowed to open this console. When the list is empty everyone may open it." />
        <div>
            <asp:DropDownList ID="cboUserTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboUserTypes_SelectedIndexChanged" />
            <div id="UsersDiv" runat="server" style="display:inline">
                <telerik:RadComboBox ID="cboUser" runat="server" Visible="false" OnItemsRequested="cboUser_ItemsRequested" />
                <asp:TextBox ID="txtGroup" runat="server" Visible="false" />
                <asp:TextBox ID="txtIP" runat="server" />
                <asp:Panel ID="pnlIPRange" runat="server" Visible="false" style="display:inline">
                    <asp:TextBox ID="txtIPFrom" runat="server" />
                    <asp:Label ID="lblIPRange" runat="server" Text=" - " />
                    <asp:TextBox ID="txtIPTo" runat="server" />
                </asp:Panel>
            </div>
            <asp:Button ID="btnAdd" runat="server" CssClass="button" Text="Add" OnClick="btnAdd_Click" />
        </div>
        <div id="UsersErrorDiv" runat="server"><asp:Label ID="lblUsersError" runat="server" CssClass="error" /></div>
        <asp:GridView ID="grdList" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdList_RowDeleting" OnRowDataBound="grdList_RowDataBound">
            <Columns>
                <asp:ImageField DataImageUrlField="Icon" />
                <asp:BoundField DataField="Value" />
                <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
