namespace LANDETRO.WebMonitor.GUI
{
    public partial class Blacklist
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.DropDownList cboUserTypes;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UsersDiv;
        protected global::Telerik.Web.UI.RadComboBox cboUsersUser;
        protected global::System.Web.UI.WebControls.TextBox txtUsersIP;
        protected global::System.Web.UI.WebControls.TextBox txtUsersSite;
        protected global::System.Web.UI.WebControls.Button btnUsersAdd;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UsersErrorDiv;
        protected global::System.Web.UI.WebControls.Label lblUsersError;
        protected global::Telerik.Web.UI.RadToolTip tt_UsersSite;
        protected global::System.Web.UI.WebControls.GridView grdList;
        protected global::Telerik.Web.UI.RadToolTip tt_AppliesToIP;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
