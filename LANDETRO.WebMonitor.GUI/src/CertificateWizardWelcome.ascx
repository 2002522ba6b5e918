<%@ Control Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizardWelcome" %>
<div class="title">Welcome to the HTTPS Inspection Wizard</div>
<p>HTTPS inspection lets LANDETRO WebMonitor filter and scan encrypted web traffic. The proxy decrypts each HTTPS
connection with a certificate of its own, which the clients must trust.</p>
<p>The wizard will ask whether users are told about the inspection, create or import the certificate, set the
certificate checks, and tell you how to export the certificate to the clients. Click Next to begin.</p>
