namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizard
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected Telerik.Web.UI.RadStyleSheetManager RadStyleSheetManager1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected System.Web.UI.WebControls.Wizard Wizard1;
        protected System.Web.UI.WebControls.WizardStep WizardStep1;
        protected CertificateWizardWelcome Step1Ctrl;
        protected System.Web.UI.WebControls.WizardStep WizardStep2;
        protected CertificateWizardNotification Step2Ctrl;
        protected System.Web.UI.WebControls.WizardStep WizardStep3;
        protected CertificateWizardCreateImport Step3Ctrl;
        protected System.Web.UI.WebControls.WizardStep WizardStep4;
        protected CertificateWizardChecks Step4Ctrl;
        protected System.Web.UI.WebControls.WizardStep WizardStep5;
        protected CertificateWizardExport Step5Ctrl;
    }
}
