/*
 * Writes a centred loading image, plus script that shows it, straight into the response and
 * flushes at once, so the browser can display it while the rest of the page is still being
 * produced.
 */
using System.Web;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class Wait
    {
        private const string MAIN_IMAGE = "images/LoadingProgress.gif";
        
        public Wait()
        {
        }

        public static void Send_Wait_Info(HttpResponse Response)
        {
            Response.Write("<div id=\"mydiv\" align=\"center\" style=\"position:absolute;top:50%;left:45%;\">");
            Response.Write("<img src=\""+ MAIN_IMAGE + "\">");
            Response.Write("</div>");
            Response.Write("<script language=javascript>");
            Response.Write("function Start_Wait(){mydiv.style.visibility = \"visible\";}");
            // The div stays visible until page script calls Stop_Wait.
            Response.Write("function Stop_Wait(){ mydiv.style.visibility = \"hidden\";window.clearInterval();}");
            Response.Write("Start_Wait();</script>");
            Response.Flush();
        }

    }
}
