/*
 * Sets the page cookie through CookieHelper on every load, before ParentPage sets control
 * attributes and the page's Load handlers run.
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
	public class SuperPage : ParentPage
	{
		protected override void OnLoad(EventArgs e)
		{
    		CookieHelper.SetPageCookie(Request, Response);
			base.OnLoad(e);
		}

	}
}
