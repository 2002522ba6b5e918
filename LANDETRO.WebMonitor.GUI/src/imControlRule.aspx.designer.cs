namespace LANDETRO.WebMonitor.GUI
{
    public partial class imControlRule
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::Telerik.Web.UI.RadTabStrip tabMain;
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected global::Telerik.Web.UI.RadPageView RadPageView1;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valrName;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.TextBox txtDescription;
        protected global::System.Web.UI.WebControls.HiddenField txtRuleID;
        protected global::Telerik.Web.UI.RadPageView RadPageView2;
        protected global::System.Web.UI.WebControls.RadioButton RdBtnIMAllYes;
        protected global::System.Web.UI.WebControls.Label lblBlockSummary;
        protected global::System.Web.UI.WebControls.RadioButton RdBtnIMAllNo;
        protected global::System.Web.UI.WebControls.Label lblAllowSummary;
        protected global::System.Web.UI.WebControls.CheckBox chkChat;
        protected global::System.Web.UI.WebControls.CheckBox chkFileIn;
        protected global::System.Web.UI.WebControls.CheckBox chkFileOut;
        protected global::Telerik.Web.UI.RadPageView RadPageView3;
        protected global::System.Web.UI.WebControls.Label lblDefaultText;
        protected global::System.Web.UI.WebControls.DropDownList cboUserTypes;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UsersDiv;
        protected global::Telerik.Web.UI.RadComboBox cboUsersUser;
        protected global::Telerik.Web.UI.RadComboBox cboUsersGroup;
        protected global::System.Web.UI.WebControls.TextBox txtUsersIP;
        protected global::System.Web.UI.WebControls.Panel pnlUsersIPRange;
        protected global::System.Web.UI.WebControls.TextBox txtUsersIPFrom;
        protected global::System.Web.UI.WebControls.Label lblUsersIPRange;
        protected global::System.Web.UI.WebControls.TextBox txtUsersIPTo;
        protected global::System.Web.UI.WebControls.Button btnUsersAdd;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UsersErrorDiv;
        protected global::System.Web.UI.WebControls.Label lblUsersError;
        protected global::System.Web.UI.WebControls.GridView grdUsers;
        protected global::System.Web.UI.WebControls.Label lblNote;
        protected global::Telerik.Web.UI.RadPageView RadPageView4;
        protected global::System.Web.UI.WebControls.CheckBox chkNotifyAdmins;
        protected global::System.Web.UI.WebControls.Label Label8;
        protected global::Telerik.Web.UI.RadComboBox cboNotificationsEmail;
        protected global::System.Web.UI.WebControls.Button btnNotificationsAdd;
        protected global::System.Web.UI.WebControls.Label lblNotificationsError;
        protected global::System.Web.UI.WebControls.GridView grdNotifications;
        protected global::System.Web.UI.WebControls.Label Label18;
        protected global::System.Web.UI.WebControls.TextBox txtAdminNotificationMessage;
        protected global::System.Web.UI.WebControls.CheckBox chkNotifyUsers;
        protected global::System.Web.UI.WebControls.Label Label19;
        protected global::System.Web.UI.WebControls.Label Label21;
        protected global::System.Web.UI.WebControls.TextBox txtUserNotificationMessage;
        protected global::Telerik.Web.UI.RadToolTip tt_AppliesToIP;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
