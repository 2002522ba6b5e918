/*
 * Serves a PNG legend image straight to the HTTP response. It is 290 by 25 pixels. The inherited
 * GetInlineChartLegendBar supplies the top 10 rows, and a light strip below carries tick marks at
 * each tenth of the width and the labels 0, 500 (Hits) and 1000. Errors are only logged, so a
 * failing request may return no image.
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Drawing;
using System.Web.Security;
using System.Runtime.Remoting.Channels;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Drawing.Imaging;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class SmallChartLegend : GeneralChart, IHttpHandler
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
            // Returning false makes ASP.NET use a new handler instance for each request.
            get { return false; }
        }

        private void DrawLegend(HttpContext context)
        {
            try
            {
                int width = 290;
                int height = 10;
                int totalHeight = 25; //height + lowerMargin
                // The Bitmap(Image, width, height) constructor scales the returned bar image to
                // 290 by 25; rows 10 to 24 are then painted over by the strip.
                Bitmap b = new Bitmap(GetInlineChartLegendBar(width, height), width, totalHeight);
                // Covers y from 10 to 24, the part below the bar.
                Rectangle r = new Rectangle(0, height, width, (totalHeight - height));
                Brush bg = new SolidBrush(ColorTranslator.FromHtml("#e4e9ff"));

                //Create graphics object.
                Graphics g = Graphics.FromImage(b);

                //Create inner background.
                g.FillRectangle(bg, r);

                bg.Dispose();
                //Create lines (for ticks and legends).
                Pen blackPen = new Pen(Color.Black);
                // Ticks at 0, the middle and the right edge are 3 pixels long; the rest are 1
                // pixel. With width 290 they fall at x = 29, 58, 87 and so on, with the middle at
                // 145.
                g.DrawLine(blackPen, 0, height, 0, height + 3);
                g.DrawLine(blackPen, width / 10, height, width / 10, height + 1);
                g.DrawLine(blackPen, 2 * width / 10, height, 2 * width / 10, height + 1);
                g.DrawLine(blackPen, 3 * width / 10, height, 3 * width / 10, height + 1);
                g.DrawLine(blackPen, 4 * width / 10, height, 4 * width / 10, height + 1);
                g.DrawLine(blackPen, width / 2, height, width / 2, height + 3);
                g.DrawLine(blackPen, 6 * width / 10, height, 6 * width / 10, height + 1);
                g.DrawLine(blackPen, 7 * width / 10, height, 7 * width / 10, height + 1);
                g.DrawLine(blackPen, 8 * width / 10, height, 8 * width / 10, height + 1);
                g.DrawLine(blackPen, 9 * width / 10, height, 9 * width / 10, height + 1);
                // Uses width - 1 = 289 because x = 290 lies just outside the bitmap.
                g.DrawLine(blackPen, width - 1, height, width - 1, height + 3);

                //Label the graphics.
                Font numMeter = new Font("Courier New", 8f);
                // Labels start at y = 13, under the ticks; "500 (Hits)" sits 12 pixels left of
                // centre (x = 133) and "1000" at x = 261 so it stays inside the right edge.
                g.DrawString("0", numMeter, Brushes.Black, 0, height + 3);
                g.DrawString("500 (Hits)", numMeter, Brushes.Black, width / 2 - 12, height + 3);
                g.DrawString("1000", numMeter, Brushes.Black, width - 29, height + 3);

                //set response for image (png)
                MemoryStream ms = new MemoryStream();
                context.Response.ContentType = "image/png";
                // Encodes into a MemoryStream first because the GDI+ PNG encoder needs a seekable
                // stream, which the response output stream is not.
                b.Save(ms, ImageFormat.Png);
                ms.WriteTo(context.Response.OutputStream);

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
