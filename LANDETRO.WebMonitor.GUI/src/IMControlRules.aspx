<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.imControlRules" %>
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
            <asp:Label ID="Label1" runat="server" CssClass="title" Text="IM Control" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="Policies that control instant messaging: chat and file transfers." />
        <asp:Panel ID="pnlError" runat="server" CssClass="messagebox messagebox_WB" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSaved" runat="server" CssClass="messagebox messagebox_MB" Visible="false"><asp:Label ID="lblSaveSuccessful" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlAttentionNote" runat="server" CssClass="messagebox messagebox_AB" Visible="false"><asp:Label ID="lblAttentionNote" runat="server" /></asp:Panel>
        <div class="toolbar">
            <asp:Button ID="btnAddRule" runat="server" CssClass="button" Text="Add Policy" OnClick="btnAddRule_Click" />
        </div>
        <telerik:RadGrid ID="RadGrid" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGrid_ItemCreated" OnItemDataBound="RadGrid_ItemDataBound" OnItemCommand="RadGrid_ItemCommand">
            <MasterTableView>
                <Columns>
                    <telerik:GridTemplateColumn UniqueName="Enabled" HeaderText="Enabled">
                        <ItemTemplate><asp:CheckBox ID="chkRow" runat="server" AutoPostBack="true" Checked='<%# Eval("Enabled") %>' OnCheckedChanged="chkRow_CheckedChanged" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="Rule" DataField="Rule" HeaderText="Policy" />
                    <telerik:GridBoundColumn UniqueName="Applies" DataField="Applies" HeaderText="Applies To" />
                    <telerik:GridBoundColumn UniqueName="Order" DataField="Order" HeaderText="Order" Visible="false" />
                    <telerik:GridBoundColumn UniqueName="RuleID" DataField="RuleID" HeaderText="ID" Visible="false" />
                    <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="">
                        <ItemTemplate>
                        <asp:ImageButton ID="imgUp" runat="server" ImageUrl="images/uparrow16.gif" AlternateText="Up" OnClick="imgUp_Click" />
                        <asp:ImageButton ID="imgDown" runat="server" ImageUrl="images/downarrow16.gif" AlternateText="Down" OnClick="imgDown_Click" />
                        <asp:ImageButton ID="imgEdit" runat="server" ImageUrl="images/editsettings16.gif" AlternateText="Edit" OnClick="imgEdit_Click" />
                        <asp:ImageButton ID="imgClone" runat="server" ImageUrl="images/PolicyCloning_16.gif" AlternateText="Clone" OnClick="imgClone_Click" />
                        <asp:ImageButton ID="imgRemove" runat="server" ImageUrl="images/remove16.gif" AlternateText="Remove" OnClick="imgRemove_Click" />
                        </ItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </form>
</body>
</html>
