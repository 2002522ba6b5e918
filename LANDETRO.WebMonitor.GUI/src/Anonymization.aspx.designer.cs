namespace LANDETRO.WebMonitor.GUI
{
    public partial class Anonymization
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::System.Web.UI.WebControls.CheckBox anonEnabled;
        protected global::System.Web.UI.WebControls.Panel EnablePanel;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox Password1;
        protected global::System.Web.UI.WebControls.TextBox Password1Confirm;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox Password2;
        protected global::System.Web.UI.WebControls.TextBox Password2Confirm;
        protected global::System.Web.UI.WebControls.Panel DisablePanel;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox DisablePassword1;
        protected global::System.Web.UI.WebControls.TextBox DisablePassword2;
        protected global::System.Web.UI.WebControls.Button validateButton;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
