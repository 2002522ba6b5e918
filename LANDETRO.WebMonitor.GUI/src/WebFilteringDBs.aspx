<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.WebFilteringDBs" %>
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
            <asp:Label ID="Label1" runat="server" CssClass="title" Text="Web Filtering Databases" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="The databases that categorise sites." />
        <telerik:RadGrid ID="RadGrid" runat="server" AutoGenerateColumns="false" OnItemCommand="RadGrid_ItemCommand">
            <MasterTableView>
                <Columns>
                    <telerik:GridTemplateColumn UniqueName="Enabled" HeaderText="Enabled">
                        <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" AutoPostBack="true" Checked='<%# Eval("Enabled") %>' OnCheckedChanged="chkRow_CheckedChanged" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="Icon" DataField="Icon" HeaderText="" />
                    <telerik:GridBoundColumn UniqueName="Database" DataField="Database" HeaderText="Database" />
                    <telerik:GridBoundColumn UniqueName="Status" DataField="Status" HeaderText="Status" />
                    <telerik:GridBoundColumn UniqueName="Page" DataField="Page" Visible="false" />
                    <telerik:GridBoundColumn UniqueName="ID" DataField="ID" Visible="false" />
                    <telerik:GridTemplateColumn UniqueName="Edit">
                        <ItemTemplate><asp:ImageButton ID="imgEdit" runat="server" CommandName="Edit" ImageUrl="images/editsettings16.gif" AlternateText="Edit" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <table>
            <tr><td><asp:Label ID="Label17" runat="server" Text="Engine version:" /></td><td><asp:Label ID="lblEngineVersion" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label5" runat="server" Text="License status:" /></td><td><asp:Label ID="lblLicenseStatus" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:CheckBox ID="chkUseOnlineLookups" runat="server" Text="" /><asp:Label ID="lblLookup" runat="server" Text="Look up unknown sites online" /></td></tr>
            <tr><td colspan="2"><asp:CheckBox ID="chkManageUpdates" runat="server" Text="" /><asp:Label ID="Label11" runat="server" Text="Check for updates every" />
                <asp:TextBox ID="txtHours" runat="server" Columns="4" /><asp:Label ID="Label12" runat="server" Text="hours" /></td></tr>
            <tr><td colspan="2"><asp:CheckBox ID="chkNotifyAdmin" runat="server" Text="" /><asp:Label ID="Label13" runat="server" Text="Notify the administrator when an update fails" /></td></tr>
            <tr><td><asp:Label ID="Label14" runat="server" Text="Updates" /><asp:Label ID="Label15" runat="server" Text="Last updated:" /></td><td><asp:Label ID="lblLastUpdated" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:Button ID="btnUpdateNow" runat="server" CssClass="button" Text="Update Now" OnClick="btnUpdateNow_Click" /></td></tr>
        </table>
        <div>
            <asp:Label ID="Label2" runat="server" CssClass="title" Text="Site lookup" />
            <asp:Label ID="Label4" runat="server" Text="Shows the category of a site." />
            <asp:Panel ID="pnlUrl" runat="server" DefaultButton="btnCheckURL">
                <asp:TextBox ID="txtURL" runat="server" Columns="50" />
                <asp:Button ID="btnCheckURL" runat="server" CssClass="button" Text="Check" OnClick="btnCheckURL_Click" />
                <asp:Button ID="Button1" runat="server" CssClass="button" Text="Clear" OnClientClick="document.getElementById('txtURL').value=''; return false;" />
            </asp:Panel>
            <asp:Label ID="lblURLCategoryReply" runat="server" />
        </div>
    </form>
</body>
</html>
