<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizardCreateImport" %>
<telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
<div class="title"><asp:Label ID="Label1" runat="server" Text="Certificate" /></div>
<asp:Label ID="Label2" runat="server" CssClass="description" Text="The proxy signs the certificates of inspected sites with this certificate authority." />
<asp:Label ID="Label3" runat="server" Text="Create a new certificate or import an existing one:" />
<div><asp:RadioButton ID="rdbtnCreateCert" runat="server" GroupName="CertSource" Text="Create a new certificate" AutoPostBack="true" OnCheckedChanged="rdbtnCreateCert_CheckedChanged" /></div>
<table>
    <tr><td><asp:Label ID="Label28" runat="server" Text="Name:" /></td><td><asp:TextBox ID="txtNewCertName" runat="server" CssClass="editbox" /></td></tr>
    <tr><td><asp:Label ID="Label29" runat="server" Text="Expires on:" /></td><td><telerik:RadDatePicker ID="dtCertExpiration" runat="server" /></td></tr>
</table>
<div><asp:RadioButton ID="rdbtnImportCert" runat="server" GroupName="CertSource" Text="Import a certificate" AutoPostBack="true" OnCheckedChanged="rdbtnImportCert_CheckedChanged" /></div>
<table>
    <tr><td><asp:Label ID="Label36" runat="server" Text="File:" /></td><td><telerik:RadUpload ID="radUploadCert" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label40" runat="server" Text="Password:" /></td><td><asp:TextBox ID="txtCertPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
</table>
<asp:CustomValidator ID="Customvalidator1" runat="server" Display="Dynamic" />
<asp:Label ID="Label4" runat="server" Text="" />
<div><asp:Label ID="lblError" runat="server" CssClass="error" Visible="false" /></div>
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<asp:HiddenField ID="hfCreateNewCert" runat="server" />
<asp:HiddenField ID="hExpirationDate" runat="server" />
