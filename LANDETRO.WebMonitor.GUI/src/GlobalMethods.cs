/*
 * Shared static helpers for the web pages: GetWeekStart moves a date back to the Monday of its
 * week, GetHTML maps an HTMLElement value to a fixed 16-pixel img tag under images/, and the
 * Set*Attributes methods attach client-side focus and mouse handlers that swap CSS classes on a
 * form control. The attribute methods all rely on a page-level script variable ElementInFocus,
 * which the focus handlers set and the blur handlers clear, so the mouse-out handlers leave the
 * highlight on whichever element has focus. None of the methods keep state on the server side.
 */
namespace LANDETRO.WebMonitor.GUI
{
    using LANDETRO.WebMonitor.Common;
    using System;
    using System.Web.UI.WebControls;

    public static class GlobalMethods
    {
        /// <summary>
        /// Returns the Monday on or before p_dtDay and keeps its time of day. Weeks are taken to
        /// start on Monday, so a Sunday belongs to the week that began six days earlier. Example: a
        /// Sunday at 14:30 gets offset -6 and yields the previous Monday at 14:30, while a Monday
        /// gets 0 and is returned unchanged.
        /// </summary>
        public static DateTime GetWeekStart(DateTime p_dtDay)
        {
            // Offset in days back to Monday; it stays 0 if no case matches or the switch fails.
            int num = 0;
            try
            {
                switch (p_dtDay.DayOfWeek)
                {
                    case DayOfWeek.Tuesday:
                        num = -1;
                        break;

                    case DayOfWeek.Wednesday:
                        num = -2;
                        break;

                    case DayOfWeek.Thursday:
                        num = -3;
                        break;

                    case DayOfWeek.Friday:
                        num = -4;
                        break;

                    case DayOfWeek.Saturday:
                        num = -5;
                        break;

                    case DayOfWeek.Sunday:
                        num = -6;
                        break;

                    case DayOfWeek.Monday:
                        num = 0;
                        break;
                }
            }
            catch (Exception exception)
            {
                DebugHelper.LogError(exception, "LANDETRO.WebMonitor.GUI");
            }
            // AddDays sits outside the try, so a result before DateTime.MinValue throws to the
            // caller rather than being logged.
            return p_dtDay.AddDays((double)num);
        }

        /// <summary>
        /// Returns the markup for one icon. Every tag has height 16, and the title attribute
        /// supplies the tooltip. A value outside the listed cases falls through to the empty string
        /// held in str.
        /// </summary>
        public static string GetHTML(HTMLElement p_HTMLElement)
        {
            string str = "";
            try
            {
                switch (p_HTMLElement)
                {
                    case HTMLElement.AllowIcon:
                        return "<img height='16' src='images/actionallow16.gif' title='Allow' />";

                    case HTMLElement.WarnIcon:
                        return "<img height='16' src='images/actionwarn16.gif' title='Warn' />";

                    case HTMLElement.QuarantineIcon:
                        return "<img height='16' src='images/actionquarantine16.gif' title='Quarantine' />";

                    case HTMLElement.BlockIcon:
                        return "<img height='16' src='images/actionblock16.gif' title='Block' />";

                    case HTMLElement.AVKaspersky_Enabled:
                        return "<img height='16' src='images/av_kaspersky16.gif' title='Kaspersky' />";

                    case HTMLElement.AVNorman_Enabled:
                        return "<img height='16' src='images/av_norman16.gif' title='Norman' />";

                    case HTMLElement.AVBitDefender_Enabled:
                        return "<img height='16' src='images/av_bitdefender16.gif' title='BitDefender' />";

                    // The _Disabled variants reuse the enabled image name with a _g suffix and
                    // keep the same title, so only the image differs between the two states.
                    case HTMLElement.AVKaspersky_Disabled:
                        return "<img height='16' src='images/av_kaspersky16_g.gif' title='Kaspersky' />";

                    case HTMLElement.AVNorman_Disabled:
                        return "<img height='16' src='images/av_norman16_g.gif' title='Norman' />";

                    case HTMLElement.AVBitDefender_Disabled:
                        return "<img height='16' src='images/av_bitdefender16_g.gif' title='BitDefender' />";

                    case HTMLElement.User:
                        return "<img height='16' src='images/singleuser16.gif' title='User' />";

                    case HTMLElement.Group:
                        return "<img height='16' src='images/multiuser16.gif' title='Group' />";

                    case HTMLElement.IPAddress:
                        return "<img height='16' src='images/singleip16.gif' title='IP Address' />";

                    case HTMLElement.IPRange:
                        return "<img height='16' src='images/multiip16.gif' title='IP Range' />";

                    // WarnAndAllow, BlockAndQuarantine and BlockAndDelete reuse the warn,
                    // quarantine and block images of the single-action icons and differ from them
                    // only in their title.
                    case HTMLElement.WarnAndAllow:
                        return "<img height='16' src='images/actionwarn16.gif' title='Warn and Allow' />";

                    case HTMLElement.BlockAndQuarantine:
                        return "<img height='16' src='images/actionquarantine16.gif' title='Block and Quarantine' />";

                    case HTMLElement.BlockAndDelete:
                        return "<img height='16' src='images/actionblock16.gif' title='Block and Delete' />";

                    case HTMLElement.DownloadControlWindow:
                        return "<img height='16' src='images/downloadstatus16.gif' title='Display Download Progress and Status' />";
                }
            }
            catch (Exception exception)
            {
                DebugHelper.LogError(exception, "LANDETRO.WebMonitor.GUI");
            }
            // Reached only for values with no case or after a logged exception; callers then get
            // an empty string, which renders nothing.
            return str;
        }

        /// <summary>
        /// Each Set*Attributes method accepts any control and does nothing unless the control is of
        /// the named type, so a caller can pass controls of mixed types. For a Button, focus and
        /// mouse-over add button_highlight. Blur restores the plain button class and clears
        /// ElementInFocus, and mouse-out restores the class only when the button is not the focused
        /// element.
        /// </summary>
        public static void SetButtonAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is Button)
            {
                Button button = (Button)ctrl;
                button.Attributes.Add("onfocus", "ElementInFocus=this; this.className='button button_highlight'");
                button.Attributes.Add("onmouseover", "this.className='button button_highlight'");
                button.Attributes.Add("onblur", "ElementInFocus=null; this.className='button'");
                // Checking ElementInFocus here keeps a focused button highlighted when the pointer
                // leaves it; this depends on the onfocus handler having stored the element first.
                button.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='button';}");
            }
        }

        /// <summary>
        /// Uses the same scheme with checkbox classes, except that onfocus records and styles
        /// this.parentNode and onblur restores this.parentNode, while the mouse handlers style the
        /// element itself.
        /// </summary>
        public static void SetCheckBoxAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is CheckBox)
            {
                CheckBox box = (CheckBox)ctrl;
                box.Attributes.Add("onfocus", "ElementInFocus=this.parentNode; ElementInFocus.className='checkbox checkbox_highlight'");
                box.Attributes.Add("onmouseover", "this.className='checkbox checkbox_highlight'");
                box.Attributes.Add("onblur", "ElementInFocus=null; this.parentNode.className='checkbox'");
                box.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='checkbox';}");
            }
        }

        /// <summary>
        /// Drop-down lists, list boxes and text boxes share the editbox and editbox_focus classes,
        /// so the three methods emit identical scripts.
        /// </summary>
        public static void SetDropDownListAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is DropDownList)
            {
                DropDownList list = (DropDownList)ctrl;
                list.Attributes.Add("onfocus", "ElementInFocus=this; this.className='editbox editbox_focus'");
                list.Attributes.Add("onmouseover", "this.className='editbox editbox_focus'");
                list.Attributes.Add("onblur", "ElementInFocus=null; this.className='editbox'");
                list.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='editbox';}");
            }
        }

        public static void SetListBoxAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is ListBox)
            {
                ListBox box = (ListBox)ctrl;
                box.Attributes.Add("onfocus", "ElementInFocus=this; this.className='editbox editbox_focus'");
                box.Attributes.Add("onmouseover", "this.className='editbox editbox_focus'");
                box.Attributes.Add("onblur", "ElementInFocus=null; this.className='editbox'");
                box.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='editbox';}");
            }
        }

        /// <summary>
        /// Mirrors the checkbox method with radio_button classes: focus and blur act on the parent
        /// node, and mouse-over and mouse-out act on the element.
        /// </summary>
        public static void SetRadioButtonAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is RadioButton)
            {
                RadioButton button = (RadioButton)ctrl;
                button.Attributes.Add("onfocus", "ElementInFocus=this.parentNode; ElementInFocus.className='radio_button radio_button_highlight'");
                button.Attributes.Add("onmouseover", "this.className='radio_button radio_button_highlight'");
                button.Attributes.Add("onblur", "ElementInFocus=null; this.parentNode.className='radio_button'");
                button.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='radio_button';}");
            }
        }

        /// <summary>
        /// Text boxes get the same editbox scripts, and the mouse-out check again needs onfocus to
        /// have assigned ElementInFocus.
        /// </summary>
        public static void SetTextBoxAttributes(System.Web.UI.Control ctrl)
        {
            if (ctrl is TextBox)
            {
                TextBox box = (TextBox)ctrl;
                box.Attributes.Add("onfocus", "ElementInFocus=this; this.className='editbox editbox_focus'");
                box.Attributes.Add("onmouseover", "this.className='editbox editbox_focus'");
                box.Attributes.Add("onblur", "ElementInFocus=null; this.className='editbox'");
                box.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='editbox';}");
            }
        }

        /// <summary>
        /// Keys for GetHTML, where each member has its own case. No member sets an explicit value,
        /// so the members number from 0 in declaration order.
        /// </summary>
        public enum HTMLElement
        {
            AllowIcon,
            WarnIcon,
            QuarantineIcon,
            BlockIcon,
            AVKaspersky_Enabled,
            AVNorman_Enabled,
            AVBitDefender_Enabled,
            AVKaspersky_Disabled,
            AVNorman_Disabled,
            AVBitDefender_Disabled,
            User,
            Group,
            IPAddress,
            IPRange,
            WarnAndAllow,
            BlockAndQuarantine,
            BlockAndDelete,
            DownloadControlWindow
        }
    }
}
