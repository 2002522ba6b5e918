/*
 * Code-behind for a page that only declares label controls bound from its markup and adds no
 * behavior of its own to SuperPage.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public class Monitoring : SuperPage
	{
		/// <summary>
		/// ASP.NET assigns these fields to the markup controls with matching IDs.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.Label Label5;
	}
}
