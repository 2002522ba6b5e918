<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Notification" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Notifications" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnApply_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="The mail server and the administrators notified by e-mail." />
        <fieldset>
            <legend><asp:Label ID="Label12" runat="server" Text="Mail Server" /></legend>
            <table>
                <tr><td><asp:Label ID="Label1" runat="server" Text="Sender e-mail address:" /></td><td><asp:TextBox ID="txtFrom" runat="server" CssClass="editbox" Width="250px" /></td></tr>
                <tr><td><asp:Label ID="Label2" runat="server" Text="SMTP server:" /></td><td><asp:TextBox ID="txtSMTPServer" runat="server" CssClass="editbox" Width="200px" />
                    <asp:Label ID="Label3" runat="server" Text="Port:" /><asp:TextBox ID="txtSMTPPort" runat="server" CssClass="editbox" Columns="5" /></td></tr>
            </table>
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label4" runat="server" Text="Recipients" /></legend>
            <asp:Label ID="Label5" runat="server" Text="E-mail address:" />
            <telerik:RadComboBox ID="cboEmail" runat="server" OnItemsRequested="cboEmail_ItemsRequested" />
            <asp:Button ID="btnAdd" runat="server" CssClass="button" Text="Add" OnClick="btnAdd_Click" />
            <div><asp:Label ID="lblEmailError" runat="server" CssClass="error" /></div>
            <asp:GridView ID="grdList" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdList_RowDeleting" OnRowDataBound="grdList_RowDataBound">
                <Columns>
                    <asp:ImageField DataImageUrlField="Icon" />
                    <asp:BoundField DataField="Value" />
                    <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnDelete" runat="server" CommandName="Delete" ImageUrl="images/remove.gif" AlternateText="Remove" /></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
        </fieldset>
    </form>
</body>
</html>
