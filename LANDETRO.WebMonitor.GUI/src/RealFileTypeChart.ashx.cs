/*
 * Answers every request with the plain-text body "Hello World"; IsReusable returns false, so
 * ASP.NET does not reuse a handler instance across requests.
 */
using System.Web;
using System.Web.Services;

namespace LANDETRO.WebMonitor.GUI
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class RealFileTypeChart : IHttpHandler {
        
        public void ProcessRequest (HttpContext context) {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
        }
 
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
