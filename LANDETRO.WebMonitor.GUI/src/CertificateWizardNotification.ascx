<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizardNotification" %>
<telerik:RadAjaxPanel ID="RadAjaxPanel1" runat="server">
    <div class="title"><asp:Label ID="Label2" runat="server" Text="User Notification" /></div>
    <asp:Label ID="Label1" runat="server" CssClass="description" Text="Users can be shown a page telling them that their HTTPS traffic is inspected." />
    <asp:CheckBox ID="chkShowScanningWarning" runat="server" CssClass="checkbox" Text="Show the HTTPS inspection notification page" AutoPostBack="true" OnCheckedChanged="chkShowScanningWarning_CheckedChanged" />
</telerik:RadAjaxPanel>
