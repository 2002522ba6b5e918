<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.VirusScanningRule" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>LANDETRO WebMonitor</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
    <script type="text/javascript">
function hideLoadingGif() {
    SetDisplay(['loadingGif'], 'none');
}
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
        <div class="pageheader">
            <asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Virus Scanning Policy" />
            <asp:Button ID="btnSave" runat="server" CssClass="button" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
        <asp:Label ID="lblDescription" runat="server" CssClass="description" Text="A policy chooses the anti-virus engines that scan each file type and content type, and what happens to an infected download." />
        <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="RadMultiPage1">
            <Tabs>
                <telerik:RadTab Text="General" PageViewID="RadPageView1" />
                <telerik:RadTab Text="File Types" PageViewID="RadPageView2" />
                <telerik:RadTab Text="Users" PageViewID="RadPageView3" />
                <telerik:RadTab Text="Notifications" PageViewID="RadPageView4" />
            </Tabs>
        </telerik:RadTabStrip>
        <telerik:RadMultiPage ID="RadMultiPage1" runat="server">
            <telerik:RadPageView ID="RadPageView1" runat="server">
                <table>
                    <tr><td><asp:Label ID="Label3" runat="server" Text="Name:" /></td>
                        <td><asp:TextBox ID="txtName" runat="server" Columns="50" />
                            <asp:RequiredFieldValidator ID="valrName" runat="server" ControlToValidate="txtName" ErrorMessage="A name is required" Text="*" /></td></tr>
                    <tr><td><asp:Label ID="Label4" runat="server" Text="Description:" /></td>
                        <td><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></td></tr>
                </table>
                <asp:HiddenField ID="txtRuleID" runat="server" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView2" runat="server">
                <div>
                    <asp:Label ID="Label10" runat="server" Text="Action" />
                    <asp:Label ID="Label12" runat="server" Text="Type" />
                    <asp:Label ID="Label11" runat="server" Text="Engines" />
                </div>
                <telerik:RadGrid ID="RadGridDownloadControl" runat="server" AutoGenerateColumns="false" OnItemCreated="RadGridDownloadControl_ItemEvent" OnItemDataBound="RadGridDownloadControl_ItemDataBound" OnItemCommand="RadGridDownloadControl_ItemCommand" OnDeleteCommand="RadGridDownloadControl_DeleteCommand">
                    <MasterTableView>
                        <Columns>
                            <telerik:GridTemplateColumn UniqueName="Warn" HeaderText="Warn and allow">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnWarnAll" runat="server" ImageUrl="images/actionwarn16.gif" AlternateText="Warn and allow all" OnClick="imgBtnWarnAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="Warn" ImageUrl='<%# Eval("WarnIcon") %>' AlternateText="Warn and allow" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Quarantine" HeaderText="Block and quarantine">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnQuarAll" runat="server" ImageUrl="images/actionquarantine16.gif" AlternateText="Block and quarantine all" OnClick="imgBtnQuarAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="BlockQuarantine" ImageUrl='<%# Eval("QuarIcon") %>' AlternateText="Block and quarantine" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Block" HeaderText="Block and delete">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnBlockAll" runat="server" ImageUrl="images/actionblock16.gif" AlternateText="Block and delete all" OnClick="imgBtnBlockAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="BlockDelete" ImageUrl='<%# Eval("BlockIcon") %>' AlternateText="Block and delete" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="FileType" DataField="FileType" Visible="false" />
                            <telerik:GridTemplateColumn UniqueName="FileTypeName" HeaderText="File Type">
                                <ItemTemplate><asp:LinkButton runat="server" CommandName="EditType" Text='<%# Eval("FileTypeName") %>' CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridBoundColumn UniqueName="Type" DataField="Type" Visible="false" />
                            <telerik:GridTemplateColumn UniqueName="DCWindow" HeaderText="Download window">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnShowDCWindowAll" runat="server" ImageUrl="images/downloadwindow16.gif" AlternateText="Download window all" OnClick="imgBtnShowDCWindowAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton runat="server" CommandName="ShowDCWindow" ImageUrl='<%# Eval("DCWindowIcon") %>' AlternateText="Download window" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="BitDefender" HeaderText="BitDefender">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnBitDefenderAll" runat="server" ImageUrl="images/av_bitdefender16.gif" AlternateText="BitDefender all" OnClick="imgBtnBitDefenderAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton ID="imgBitDefender" runat="server" CommandName="BitDefender" ImageUrl='<%# Eval("BitDefenderIcon") %>' AlternateText="BitDefender" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Kaspersky" HeaderText="Kaspersky">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnKasperskyAll" runat="server" ImageUrl="images/av_kaspersky16.gif" AlternateText="Kaspersky all" OnClick="imgBtnKasperskyAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton ID="imgKaspersky" runat="server" CommandName="Kaspersky" ImageUrl='<%# Eval("KasperskyIcon") %>' AlternateText="Kaspersky" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Norman" HeaderText="Norman">
                                <HeaderTemplate><asp:ImageButton ID="imgBtnNormanAll" runat="server" ImageUrl="images/av_norman16.gif" AlternateText="Norman all" OnClick="imgBtnNormanAll_Click" CausesValidation="false" /></HeaderTemplate>
                                <ItemTemplate><asp:ImageButton ID="imgNorman" runat="server" CommandName="Norman" ImageUrl='<%# Eval("NormanIcon") %>' AlternateText="Norman" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridTemplateColumn UniqueName="Remove">
                                <ItemTemplate><asp:ImageButton ID="imgRemove" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <div>
                    <asp:Label ID="Label13" runat="server" Text="Legend:" />
                    <asp:Label ID="Label14" runat="server" Text="Warn and allow" />
                    <asp:Label ID="Label17" runat="server" Text="Block and quarantine" />
                    <asp:Label ID="Label15" runat="server" Text="Block and delete" />
                    <asp:Label ID="Label20" runat="server" Text="Download window" />
                    <asp:Label ID="Label16" runat="server" Text="BitDefender" />
                    <asp:Label ID="Label22" runat="server" Text="Kaspersky" />
                    <asp:Label ID="Label23" runat="server" Text="Norman" />
                </div>
                <asp:Button ID="btnAddContentType" runat="server" CssClass="button" Text="Add Content Type" OnClientClick="DisplayPopup('contenttypesPopupMask', 'contenttypesPopupShadow', 'contenttypesPopupWindow'); return false;" />
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView3" runat="server">
                <asp:Label ID="lblDefaultText" runat="server" Text="This policy applies to all users." Visible="false" />
                <div>
                    <asp:DropDownList ID="cboUserTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboUserTypes_SelectedIndexChanged" CausesValidation="false" />
                    <div id="UsersDiv" runat="server" style="display:inline">
                        <telerik:RadComboBox ID="cboUsersUser" runat="server" OnItemsRequested="cboUsersUser_ItemsRequested" />
                        <telerik:RadComboBox ID="cboUsersGroup" runat="server" Visible="false" OnItemsRequested="cboUsersGroup_ItemsRequested" />
                        <asp:TextBox ID="txtUsersIP" runat="server" Visible="false" />
                        <asp:Panel ID="pnlUsersIPRange" runat="server" Visible="false" style="display:inline">
                            <asp:TextBox ID="txtUsersIPFrom" runat="server" />
                            <asp:Label ID="lblUsersIPRange" runat="server" Text=" - " />
                            <asp:TextBox ID="txtUsersIPTo" runat="server" />
                        </asp:Panel>
                    </div>
                    <asp:Button ID="btnUsersAdd" runat="server" CssClass="button" Text="Add" OnClick="btnUsersAdd_Click" CausesValidation="false" />
                    <telerik:RadToolTip ID="tt_AppliesToIP" runat="server" TargetControlID="txtUsersIP" Text="An IP address (e.g. 192.168.0.10)." />
                </div>
                <div id="UsersErrorDiv" runat="server"><asp:Label ID="lblUsersError" runat="server" CssClass="error" /></div>
                <asp:GridView ID="grdUsers" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdUsers_RowDeleting" OnRowDataBound="grdUsers_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="DisplayName" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnUsersDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </telerik:RadPageView>
            <telerik:RadPageView ID="RadPageView4" runat="server">
                <div>
                    <asp:CheckBox ID="chkNotifyAdmins" runat="server" Text="Notify administrators" />
                    <asp:Label ID="Label9" runat="server" Text="E-mail:" />
                    <telerik:RadComboBox ID="cboNotificationsEmail" runat="server" OnItemsRequested="cboNotificationsEmail_ItemsRequested" />
                    <asp:Button ID="btnNotificationsAdd" runat="server" CssClass="button" Text="Add" OnClick="btnNotificationsAdd_Click" CausesValidation="false" />
                    <asp:Label ID="lblNotificationsError" runat="server" CssClass="error" />
                </div>
                <asp:GridView ID="grdNotifications" runat="server" AutoGenerateColumns="false" ShowHeader="false" OnRowDeleting="grdNotifications_RowDeleting" OnRowDataBound="grdNotifications_RowDataBound">
                    <Columns>
                        <asp:ImageField DataImageUrlField="Icon" />
                        <asp:BoundField DataField="Value" />
                        <asp:TemplateField><ItemTemplate><asp:ImageButton ID="btnNotificationsDelete" runat="server" CommandName="Delete" ImageUrl="images/remove16.gif" AlternateText="Remove" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <div>
                    <asp:Label ID="Label18" runat="server" Text="Administrator message:" /><br />
                    <asp:TextBox ID="txtAdminNotificationMessage" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
                </div>
                <div>
                    <asp:CheckBox ID="chkNotifyUsers" runat="server" Text="Notify users" />
                    <asp:Label ID="Label19" runat="server" Text="User message:" />
                    <asp:Label ID="Label21" runat="server" Text="(shown to the user in the browser)" /><br />
                    <asp:TextBox ID="txtUserNotificationMessage" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
                </div>
            </telerik:RadPageView>
        </telerik:RadMultiPage>
        <div id="filetypesPopupMask"></div><div id="filetypesPopupShadow"></div>
        <div id="filetypesPopupWindow" class="popupsection">
            <div class="popuptitle">File Type</div>
            <asp:Label ID="Label49" runat="server" Text="Edit the action for the selected type." />
            <asp:HiddenField ID="txtFileTypeID" runat="server" />
            <asp:HiddenField ID="txtType" runat="server" />
            <table>
                <tr><td><asp:Label ID="lblPFTypeFileTypeLabel" runat="server" Text="File type:" /></td><td><asp:Label ID="lblPFTypeFileTypeName" runat="server" /></td></tr>
                <tr><td><asp:Label ID="Label1" runat="server" Text="Content types:" /></td><td><asp:Label ID="lblFTypeContentType" runat="server" /></td></tr>
                <tr><td><asp:Label ID="Label5" runat="server" Text="Description:" /></td><td><asp:Label ID="lblPFTypeDescription" runat="server" /></td></tr>
            </table>
            <div>
                <asp:Image ID="Image4" runat="server" ImageUrl="images/downloadwindow16.gif" AlternateText="" />
                <asp:CheckBox ID="chkDownloadStatusWindow" runat="server" Text="Display download progress and status" />
            </div>
            <div>
                <asp:Label ID="Label8" runat="server" Text="Scan with:" />
                <asp:Image ID="Image1" runat="server" ImageUrl="images/av_bitdefender16.gif" AlternateText="" /><asp:CheckBox ID="chkAVBitDefender" runat="server" Text="BitDefender" />
                <asp:Image ID="Image2" runat="server" ImageUrl="images/av_kaspersky16.gif" AlternateText="" /><asp:CheckBox ID="chkAVKaspersky" runat="server" Text="Kaspersky" />
                <asp:Image ID="Image3" runat="server" ImageUrl="images/av_norman16.gif" AlternateText="" /><asp:CheckBox ID="chkAVNorman" runat="server" Text="Norman" />
            </div>
            <asp:Label ID="lblActionLabel" runat="server" Text="Action:" />
            <asp:DropDownList ID="cboAVAction" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboAVAction_SelectedIndexChanged" CausesValidation="false" />
            <asp:Image ID="imgAVAction" runat="server" ImageUrl="images/actionwarn16.gif" AlternateText="" />
            <asp:Button ID="btnPFTypeAdd" runat="server" CssClass="button" Text="OK" OnClick="btnPFTypeAdd_Click" CausesValidation="false" />
            <asp:Button ID="btnPFTypeCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnPFTypeCancel_Click" CausesValidation="false" />
        </div>
        <div id="contenttypesPopupMask"></div><div id="contenttypesPopupShadow"></div>
        <div id="contenttypesPopupWindow" class="popupsection">
            <div class="popuptitle">Content Type</div>
            <asp:Label ID="Label2" runat="server" Text="Add a content type to this policy." />
            <table>
                <tr><td><asp:Label ID="Label6" runat="server" Text="Content type:" /></td><td><asp:TextBox ID="txtCTypeContentType" runat="server" /> <asp:Label ID="lblContentTypeError" runat="server" CssClass="error" /></td></tr>
                <tr><td><asp:Label ID="Label7" runat="server" Text="Description:" /></td><td><asp:TextBox ID="txtCTypeDescription" runat="server" /></td></tr>
            </table>
            <asp:Button ID="btnPCTypeAdd" runat="server" CssClass="button" Text="Add" OnClick="btnPCTypeAdd_Click" CausesValidation="false" />
            <asp:Button ID="btnPCTypeCancel" runat="server" CssClass="button" Text="Cancel" OnClick="btnPCTypeCancel_Click" CausesValidation="false" />
        </div>
        <asp:HiddenField ID="HFDcWindowAll" runat="server" />
        <asp:HiddenField ID="HFBitDefenderAll" runat="server" />
        <asp:HiddenField ID="HFKasperskyAll" runat="server" />
        <asp:HiddenField ID="HFNormanAll" runat="server" />
        <asp:HiddenField ID="HFBitDefenderEnabled" runat="server" />
        <asp:HiddenField ID="HFKasperskyEnabled" runat="server" />
        <asp:HiddenField ID="HFNormanEnabled" runat="server" />
    </form>
</body>
</html>
