<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizardExport" %>
<div class="title">Export the Certificate</div>
<p>Click Finish to save the HTTPS inspection settings. Then export the certificate on the HTTPS Inspection tab of
Proxy Settings (CER, certificate only) and install it as a trusted root certificate authority on every client.</p>
