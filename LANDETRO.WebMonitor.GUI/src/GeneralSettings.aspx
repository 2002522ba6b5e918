<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.GeneralSettings" %>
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
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="General Settings" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Data retention, download cache, temporary whitelist, report paging and download window settings." />
        <fieldset>
            <legend><asp:Label ID="Label1" runat="server" Text="Data Retention" /></legend>
            <asp:Label ID="Label2" runat="server" Text="Keep the browsing history for" />
            <asp:TextBox ID="txtDataRetention" runat="server" CssClass="editbox" Columns="6" />
            <asp:Label ID="Label3" runat="server" Text="days" />
            <asp:Label ID="Label4" runat="server" CssClass="description" Text="Older records are deleted." />
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label5" runat="server" Text="Download Cache" /></legend>
            <asp:Label ID="Label6" runat="server" Text="Keep downloaded files in the cache for" />
            <asp:Label ID="Label7" runat="server" Text="" />
            <asp:Label ID="Label8" runat="server" Text="" />
            <asp:Label ID="Label9" runat="server" Text="" />
            <asp:TextBox ID="txtDownloadCache" runat="server" CssClass="editbox" Columns="6" />
            <asp:Label ID="Label10" runat="server" Text="hours" />
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label11" runat="server" Text="Temporary Whitelist" /></legend>
            <asp:Label ID="Label12" runat="server" Text="Temporary access is granted for" />
            <asp:Label ID="Label13" runat="server" Text="" />
            <asp:Label ID="Label14" runat="server" Text="" />
            <asp:Label ID="Label15" runat="server" Text="" />
            <asp:TextBox ID="txtTTL" runat="server" CssClass="editbox" Columns="6" />
            <asp:Label ID="Label16" runat="server" Text="hours" />
            <asp:Label ID="Label17" runat="server" Text="" />
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label23" runat="server" Text="Reports" /></legend>
            <asp:Label ID="Label24" runat="server" Text="Results per page" />
            <asp:Label ID="Label28" runat="server" Text="" />
            <asp:Label ID="Label26" runat="server" Text="" />
            <asp:TextBox ID="txtResultsPerPage" runat="server" CssClass="editbox" Columns="6" />
            <asp:Label ID="Label27" runat="server" Text="(100 - 2000)" />
            <asp:Label ID="Label25" runat="server" Text="" />
        </fieldset>
        <fieldset id="fsproxyarray">
            <legend><asp:Label ID="Label18" runat="server" Text="Proxy Array" /></legend>
            <asp:Label ID="Label19" runat="server" Text="IP addresses of the array's proxies, separated by ';'" />
            <asp:TextBox ID="txtProxyArray" runat="server" CssClass="editbox" Width="300px" />
            <asp:Label ID="Label20" runat="server" Text="" />
        </fieldset>
        <fieldset>
            <legend><asp:Label ID="Label21" runat="server" Text="Download Window" /></legend>
            <asp:Label ID="Label22" runat="server" Text="Language:" />
            <asp:DropDownList ID="cmbDownloadWindowLanguage" runat="server" />
            <asp:Label ID="lblProxyLangNote" runat="server" CssClass="description" />
        </fieldset>
    </form>
</body>
</html>
