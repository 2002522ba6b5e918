<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Blacklist" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Blacklist" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnApply_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="Label2" runat="server" CssClass="description" Text="Users, IP addresses and sites that are always blocked." />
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
    </form>
</body>
</html>
