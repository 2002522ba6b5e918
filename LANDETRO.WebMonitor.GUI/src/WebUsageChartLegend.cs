using System;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Web.Security;
using System.Runtime.Remoting.Channels;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Drawing.Imaging;
using System.Drawing;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "http://tempuri.org/")]
    public class WebUsageChartLegend : GeneralChart, IHttpHandler
    {
        /// <summary>
        /// Dispatch request to respective methods.
        /// </summary>
        /// <param name="context">HTTP context sent by ASP.NET runtime environment.</param>
        public void ProcessRequest(HttpContext context)
        {
            DrawLegend(context);
        }

        /// <summary>
        /// This property lets you indicate whether your HTTP handler is reusable or not.
        /// </summary>
        public bool IsReusable
        {
            // Not reusable, so a new instance serves each request.
            get { return false; }
        }

        /// <summary>
        /// draws the webusage chart legend image
        /// </summary>
        /// <param name="context"></param>
        private void DrawLegend(HttpContext context)
        {
            try
            {
                // The size of 290x25 matches the small chart legend. The colour passed in is the
                // background colour.
                Bitmap b = GetWebUsageChartLegend(290, 25, Color.White);

                //set response for image (png)
                MemoryStream ms = new MemoryStream();
                context.Response.ContentType = "image/png";
                // The PNG is encoded into memory before copying it to the response, because the
                // GDI+ PNG encoder needs a seekable stream.
                b.Save(ms, ImageFormat.Png);
                ms.WriteTo(context.Response.OutputStream);

                // The bitmap and stream are disposed only on success. On an exception the error is
                // logged and no image is sent.
                b.Dispose();
                ms.Close();
                ms.Dispose();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
