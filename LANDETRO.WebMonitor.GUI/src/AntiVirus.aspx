<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.AntiVirus" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="Label1" runat="server" CssClass="title" Text="Anti-Virus" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="The anti-virus engines that scan downloads. Open an engine for its settings." />
        <telerik:RadGrid ID="RadGrid" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGrid_ItemEvent" OnItemCommand="RadGrid_ItemCommand">
            <MasterTableView>
                <Columns>
                    <telerik:GridTemplateColumn UniqueName="Enabled" HeaderText="Enabled">
                        <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" AutoPostBack="true" Checked='<%# Eval("Enabled") %>' OnCheckedChanged="chkRow_CheckedChanged" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="Icon" DataField="Icon" HeaderText="" />
                    <telerik:GridBoundColumn UniqueName="Engine" DataField="Engine" HeaderText="Engine" />
                    <telerik:GridBoundColumn UniqueName="Status" DataField="Status" HeaderText="Status" />
                    <telerik:GridBoundColumn UniqueName="AVPage" DataField="AVPage" Visible="false" />
                    <telerik:GridBoundColumn UniqueName="ID" DataField="ID" Visible="false" />
                    <telerik:GridTemplateColumn UniqueName="Edit">
                        <ItemTemplate><asp:ImageButton ID="imgEdit" runat="server" CommandName="Edit" ImageUrl="images/editsettings16.gif" AlternateText="Edit" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </form>
</body>
</html>
