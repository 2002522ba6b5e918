<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.WebMonitor.GUI.CertificateWizard" %>
<%@ Register TagPrefix="wmon" TagName="CertificateWizardWelcome" Src="CertificateWizardWelcome.ascx" %>
<%@ Register TagPrefix="wmon" TagName="CertificateWizardNotification" Src="CertificateWizardNotification.ascx" %>
<%@ Register TagPrefix="wmon" TagName="CertificateWizardCreateImport" Src="CertificateWizardCreateImport.ascx" %>
<%@ Register TagPrefix="wmon" TagName="CertificateWizardChecks" Src="CertificateWizardChecks.ascx" %>
<%@ Register TagPrefix="wmon" TagName="CertificateWizardExport" Src="CertificateWizardExport.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>HTTPS Inspection Wizard</title>
    <link href="WebMonitor.css" rel="stylesheet" type="text/css" />
    <script type="text/javascript" src="WebMonitor.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadStyleSheetManager ID="RadStyleSheetManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
        <asp:Wizard ID="Wizard1" runat="server" ActiveStepIndex="0" DisplaySideBar="false" OnNextButtonClick="Wizard1_NextButtonClick" OnPreviousButtonClick="Wizard1_PreviousButtonClick" OnFinishButtonClick="Wizard1_FinishButtonClick">
            <WizardSteps>
                <asp:WizardStep ID="WizardStep1" runat="server" Title="Welcome" StepType="Start">
                    <wmon:CertificateWizardWelcome ID="Step1Ctrl" runat="server" />
                </asp:WizardStep>
                <asp:WizardStep ID="WizardStep2" runat="server" Title="Notification">
                    <wmon:CertificateWizardNotification ID="Step2Ctrl" runat="server" />
                </asp:WizardStep>
                <asp:WizardStep ID="WizardStep3" runat="server" Title="Certificate">
                    <wmon:CertificateWizardCreateImport ID="Step3Ctrl" runat="server" />
                </asp:WizardStep>
                <asp:WizardStep ID="WizardStep4" runat="server" Title="Checks">
                    <wmon:CertificateWizardChecks ID="Step4Ctrl" runat="server" />
                </asp:WizardStep>
                <asp:WizardStep ID="WizardStep5" runat="server" Title="Export" StepType="Finish">
                    <wmon:CertificateWizardExport ID="Step5Ctrl" runat="server" />
                </asp:WizardStep>
                <asp:WizardStep runat="server" Title="Done" StepType="Complete">
                    Saving the HTTPS inspection settings...
                    <script type="text/javascript">
                        // The wizard runs in Proxy Settings' window: that page saves what the wizard collected.
                        if (window.parent && window.parent !== window && window.parent['RadAjaxManager']) {
                            window.parent['RadAjaxManager'].ajaxRequest('SaveFromWizard');
                        }
                    </script>
                </asp:WizardStep>
            </WizardSteps>
        </asp:Wizard>
    </form>
</body>
</html>
