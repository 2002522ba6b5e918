<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.imConfiguration" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="IM Configuration" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnApply_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="A disclaimer added to instant messaging conversations." />
        <asp:CheckBox ID="chkbxDisclaimers" runat="server" CssClass="checkbox" Text="" />
        <asp:Label ID="Label12" runat="server" Text="Add a disclaimer to IM conversations" />
        <div>
            <asp:Label ID="Label2" runat="server" Text="Disclaimer text:" /><br />
            <asp:TextBox ID="txtDisclaimer" runat="server" CssClass="editbox" TextMode="MultiLine" Rows="5" Columns="60" />
        </div>
    </form>
</body>
</html>
