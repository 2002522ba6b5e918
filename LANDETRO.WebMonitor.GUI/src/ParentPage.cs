/*
 * Base page that sets the header title on every load. It walks every control under the form
 * recursively and hands each button, text box, list box, radio button and check box to
 * GlobalMethods for attributes before the page's own Load handlers run.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.Common;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
	public class ParentPage : System.Web.UI.Page
	{

		protected override void OnLoad(EventArgs e)
		{
        
        	this.Page.Header.Title = "LANDETRO WebMonitor";

            // Top-level form controls are handled here, and LoopControls descends into their
            // children.
            foreach (Control c in Form.Controls)
            {
                SetControlAttributes(c);
                LoopControls(c);
            }

			// Called last, so Load handlers in derived pages see controls whose attributes are
			// already set.
			base.OnLoad(e);
		}
        private void LoopControls(Control FormControl)
        {
            foreach (Control c in FormControl.Controls)
            {
                SetControlAttributes(c);
                if (c.HasControls())
                {
                    LoopControls(c);
                }
            }
        }
        private void SetControlAttributes(Control ctrl)
        {
            if (ctrl is Button)
            {
                GlobalMethods.SetButtonAttributes(ctrl);
            }

            if (ctrl is TextBox)
            {
                GlobalMethods.SetTextBoxAttributes(ctrl);
            }
            if (ctrl is ListBox)
            {
                GlobalMethods.SetListBoxAttributes(ctrl);
            }

            if (ctrl is RadioButton)
            {
                GlobalMethods.SetRadioButtonAttributes(ctrl);
            }

            // RadioButton derives from CheckBox, so this exclusion keeps radio buttons from also
            // receiving check-box attributes.
            if (ctrl is CheckBox && !(ctrl is RadioButton))
            {
                GlobalMethods.SetCheckBoxAttributes(ctrl);
            }
        }

    }
}
