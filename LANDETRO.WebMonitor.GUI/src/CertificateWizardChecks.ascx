<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizardChecks" %>
<telerik:RadAjaxPanel ID="RadAjaxPanel1" runat="server">
    <div class="title"><asp:Label ID="Label11" runat="server" Text="Certificate Checks" /></div>
    <asp:Label ID="Label1" runat="server" CssClass="description" Text="Sites whose certificates fail these checks are blocked." />
    <div><asp:CheckBox ID="chkBlockUnvalidated" runat="server" CssClass="checkbox" Text="" AutoPostBack="true" OnCheckedChanged="chkBlockUnvalidated_CheckedChanged" />
        <asp:Label ID="Label2" runat="server" Text="Block certificates that are not yet valid" /></div>
    <div><asp:CheckBox ID="chkBlockedExpired" runat="server" CssClass="checkbox" Text="Block expired certificates" AutoPostBack="true" OnCheckedChanged="chkBlockedExpired_CheckedChanged" />
        <asp:Label ID="lblCertExpDaysDesc" runat="server" Text="accepted for" />
        <asp:TextBox ID="txtCertExpDays" runat="server" CssClass="editbox" Columns="4" />
        <asp:Label ID="lblCertExpDays" runat="server" Text="days after expiration" /></div>
    <div><asp:Label ID="Label3" runat="server" Text="" />
        <asp:CheckBox ID="chkRevocationCheck" runat="server" CssClass="checkbox" Text="" AutoPostBack="true" OnCheckedChanged="chkRevocationCheck_CheckedChanged" />
        <asp:Label ID="Label4" runat="server" Text="Check certificate revocation" /></div>
    <asp:Label ID="Label5" runat="server" Text="" /><asp:Label ID="Label6" runat="server" Text="" /><asp:Label ID="Label7" runat="server" Text="" />
    <div><asp:Label ID="lblError" runat="server" CssClass="error" Visible="false" /></div>
</telerik:RadAjaxPanel>
