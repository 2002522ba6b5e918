/*
 * Code-behind that declares the head, form, title and five label controls, with an empty
 * Page_Load. It derives from Page directly, so it gets neither ParentPage's control styling nor
 * SuperPage's cookie.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace LANDETRO.WebMonitor.GUI
{
	public class AccessMonitoring : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;

		protected void Page_Load(object sender, System.EventArgs e)
		{
	
		}
	}
}
