namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Step control of CertificateWizard without logic of its own; its markup holds the step's text.
    /// </summary>
    public partial class CertificateWizardWelcome : System.Web.UI.UserControl
    {
    }
}
