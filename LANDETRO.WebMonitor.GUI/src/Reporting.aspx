<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.Reporting" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Reporting" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Copies the collected data into a Microsoft SQL Server database for the LANDETRO WebMonitor Report Pack." />
        <asp:CheckBox ID="chkEnable" runat="server" CssClass="checkbox" Text="" />
        <asp:Label ID="Label1" runat="server" Text="Enable reporting to Microsoft SQL Server" />
        <fieldset>
            <legend><asp:Label ID="Label2" runat="server" Text="SQL Server" /></legend>
            <table>
                <tr><td>Server:</td><td><telerik:RadComboBox ID="cboSQLServer" runat="server" OnItemsRequested="cboSQLServer_ItemsRequested" /></td></tr>
                <tr><td><asp:Label ID="Label3" runat="server" Text="User:" /></td><td><asp:TextBox ID="txtUser" runat="server" CssClass="editbox" /></td></tr>
                <tr><td><asp:Label ID="Label4" runat="server" Text="Password:" /></td><td><asp:TextBox ID="txtPassword" runat="server" CssClass="editbox" Width="300px" /></td></tr>
                <tr><td><asp:Label ID="Label5" runat="server" Text="Database:" /></td><td><telerik:RadComboBox ID="cboDatabase" runat="server" />
                    <asp:Button ID="btnGetDBs" runat="server" CssClass="button" Text="Get Databases" OnClick="btnGetDBs_Click" /></td></tr>
            </table>
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label11" runat="server" Text="Back Track" /></legend>
            <asp:Label ID="Label12" runat="server" Text="Status:" />
            <asp:Label ID="lblTBStatus" runat="server" />
            <asp:Label ID="Label14" runat="server" CssClass="description" Text="A back track copies the history kept by LANDETRO WebMonitor into the SQL Server database." />
            <asp:Label ID="Label15" runat="server" Text="" />
            <asp:Label ID="Label16" runat="server" Text="" />
            <asp:Button ID="btnTrackBack" runat="server" CssClass="button" Text="Back Track" OnClick="btnTrackBack_Click" />
        </fieldset>
    </form>
</body>
</html>
