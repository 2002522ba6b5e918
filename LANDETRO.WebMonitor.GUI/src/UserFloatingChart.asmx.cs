/*
 * Serves a PNG bar chart of one user's hits on one site across a day split into 288 five-minute
 * slots. DrawChart reads the id, dt and site request values and sums the matching access rows from
 * the SQLite database for that date into a slot array. It then draws the chart onto a 576 by 200
 * bitmap: a gradient background, hourly grid lines from BuildScaleBars, and one 2-pixel column per
 * slot from BuildBars, coloured through the 1000-entry palette built by GetColourArray. That
 * bitmap is flipped vertically, placed on a larger canvas with axis labels from WriteScaleNumbers
 * and the shared legend, passed through GetResizedImage and written to the response. Exceptions
 * inside DrawChart are caught and logged rather than rethrown.
 */
using System;
using System.Data.SQLite;
using System.Drawing.Drawing2D;
using System.IO;

using System.Web;
using System.Web.SessionState;
using System.Web.Services;


using System.Drawing;
using System.Drawing.Imaging;

using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Runs as an HTTP handler, and each request draws a fresh chart; IReadOnlySessionState is
    /// implemented, though the chart data here comes from request parameters and the database.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class UserHitsFloatingChart : LANDETRO.WebMonitor.GUI.GeneralChart, IHttpHandler, IReadOnlySessionState
    {
        #region IHttpHandler Members
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
        }

        /// <summary>
        /// Returning false means ASP.NET does not reuse this instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
        #endregion

        private void DrawChart(HttpContext context)
        {
            try
            {
                // A missing id or site reaches the query as null; a dt that cannot be parsed makes
                // Convert.ToDateTime throw, and the outer catch logs it, so no image is sent.
                string strUserId = Convert.ToString(context.Request.Params["id"]);

                DateTime dtDate = Convert.ToDateTime(context.Request.Params["dt"]);

                string strSite = Convert.ToString(context.Request.Params["site"]);

                // The database file is picked using the request and the date, so dt decides which
                // day's data is read.
                string strMonitorDBPath = DBHelper.GetDBPath(context.Request, dtDate);

                // One counter per five-minute slot; 288 slots at 2 pixels each give the 576-pixel
                // chart width used below.
                uint[] aulTotalHits = new uint[288];

                foreach (uint u in aulTotalHits)
                    aulTotalHits[u] = 0;

                // Joins access rows to sites by rowid so only this user's rows for the named site
                // are returned; both values are bound as parameters rather than spliced into the
                // SQL text.
                string strSql = "select a.count as accesscount, a.timeslot as accesstimeslot, a.lifetime as accesslifetime from access a, sites s where a.userrowid = @UserId and s.rowid = a.siterowid and s.name = @Site order by a.timeslot";

                using (SQLiteConnection sconn = new SQLiteConnection("Data Source=" + strMonitorDBPath + ";Version=3"))
                {
                    sconn.Open();

                    using (SQLiteCommand scom = new SQLiteCommand(strSql, sconn))
                    {
                        SQLiteParameter param = new SQLiteParameter("Site");
                        {
                            param.Value = strSite;
                            scom.Parameters.Add(param);
                            scom.Parameters.AddWithValue("UserId", strUserId);
                            using (SQLiteDataReader srdr = scom.ExecuteReader())
                            {
                                uint ulHits;
                                int iTimeslot, iLifetime;

                                while (srdr.Read())
                                {
                                    ulHits = Convert.ToUInt32(srdr["accesscount"]);
                                    iTimeslot = Convert.ToInt32(srdr["accesstimeslot"]);
                                    iLifetime = Convert.ToInt32(srdr["accesslifetime"]);

                                    // A row's count is added to every slot it spans: timeslot 286,
                                    // lifetime 4 and count 3 adds 3 to slots 286 and 287, and the
                                    // two slots past the end are dropped by the loop bound. A
                                    // lifetime of 0 or less adds nothing. The lifetime-1 branch
                                    // indexes timeslot directly, so the value must lie between 0
                                    // and 287.
                                    if (iLifetime == 1)
                                        aulTotalHits[iTimeslot] += ulHits;
                                    else if (iLifetime > 1)
                                        for (int iRunner = 0; iRunner < iLifetime && iTimeslot + iRunner < aulTotalHits.Length; iRunner++)
                                            aulTotalHits[iTimeslot + iRunner] += ulHits;
                                }
                                srdr.Close();
                            }
                        }
                    }
                }
                // ulMax becomes the top of the Y scale. It is 0 only when every slot is 0, and
                // BuildBars then never divides by it because it skips zero values.
                uint ulMax = 0;

                for (int iRunner = 0; iRunner <= 287; iRunner++)
                {
                    if (aulTotalHits[iRunner] > ulMax)
                        ulMax = aulTotalHits[iRunner];
                }

                // dimensions for 24hr chart;
                int iChartWidth = 288 * 2;
                // The tallest bar is 190 pixels, which leaves the top 10 rows of the chart as
                // headroom above it.
                int iChartHeight = 200;

                // the maximum height of a bar representing a value in the chart;
                int iChartMaxBarHeight = iChartHeight - 10;

                // the maxium number on the Y-axis (Hits Scale);
                int iYAxixMax = (int)ulMax;

                // create a bitmap with dimensions for just the 24hr chart;
                Bitmap bmpChart = new Bitmap(iChartWidth, iChartHeight);
                Graphics grfxChart = Graphics.FromImage(bmpChart);

                // clear the canvas with the background colour;
                grfxChart.Clear(Color.WhiteSmoke);

                //build and draw the bar 24-hr chart background;
                Rectangle rectBackground = new Rectangle(0, 0, iChartWidth, iChartHeight);
                LinearGradientBrush gbrsBackground = new LinearGradientBrush(rectBackground, ColorTranslator.FromHtml("#eff4fd"), Color.WhiteSmoke, 90);
                grfxChart.FillRectangle(gbrsBackground, rectBackground);

                // build and draw the scale bars in the background;
                BuildScaleBars(iChartWidth, iChartHeight, grfxChart);

                // colour coding will be proportional (i.e 2pixel per value) to a max of 1000 different values;
                Color[] c_arrColourArray = GetColourArray();

                // build and draw the 24hr bar chart                
                BuildBars(iChartWidth, iChartMaxBarHeight, grfxChart, aulTotalHits, c_arrColourArray, iYAxixMax);

                // the chart must be rotated to make it correct way round
                bmpChart.RotateFlip(RotateFlipType.Rotate180FlipX);

                // the final image of the chart containing all the components (legend, bars, axis, etc.)
                int iCanvasWidth = iChartWidth + 100;
                // The canvas is 676 by 310. It leaves a 70-pixel left margin for the Y labels, 60
                // pixels at the top for the legend, and room below the chart for the hour numbers
                // and the "Time of Day" caption.
                int iCanvasHeight = iChartHeight + 110;
                Bitmap bmpCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);
                Graphics grfxCanvas = Graphics.FromImage(bmpCanvas);

                // clear the final chart canvas with a light background colour;
                grfxCanvas.Clear(ColorTranslator.FromHtml("#f9f9f9"));

                // the chart creation is now in the final canvas;            
                int iOffsetX = 70;
                int iOffsetY = 60;

                // draw the created 24hr chart into the canvas;
                grfxCanvas.DrawImage(bmpChart, iOffsetX, iOffsetY);

                // draw a square at the end of the 24hr chart;
                Pen pen = new Pen(Color.Black);
                // The frame is drawn after the chart image so it lies on top of it. The width
                // minus 1 keeps the right edge on the last of the 576 columns, while a height of
                // 200 puts the bottom edge on the row just below the chart.
                grfxCanvas.DrawRectangle(pen, iOffsetX, iOffsetY, iChartWidth - 1, iChartHeight);

                // draw a square border of the canvas;
                pen = new Pen(ColorTranslator.FromHtml("#c0c0c0"));
                grfxCanvas.DrawRectangle(pen, 0, 0, iCanvasWidth - 1, iCanvasHeight - 1);

                // write the numbers againt the graph ...;
                WriteScaleNumbers(iChartHeight, iChartMaxBarHeight, iCanvasWidth, iCanvasHeight, iYAxixMax, iOffsetX, iOffsetY, grfxCanvas);

                // The 290-wide legend is centred over the chart, at 576/2 − 145 + 70 = 213 pixels
                // from the left and 20 from the top. It comes after WriteScaleNumbers, which
                // resets its rotation before returning, so the legend is drawn unrotated.
                int iLegendWidth = 290;
                Bitmap bmpLegend = GeneralChart.GetWebUsageChartLegend(iLegendWidth, 25, Color.WhiteSmoke);
                grfxCanvas.DrawImageUnscaled(bmpLegend, iChartWidth / 2 - iLegendWidth / 2 + iOffsetX, 20);

                MemoryStream oMem = new MemoryStream();

                context.Response.ContentType = "image/png";
                
                // The 676 by 310 canvas is handed to GetResizedImage with 446 and 198. Only the
                // returned bitmap is encoded as PNG into the memory stream and copied to the
                // response body, after the content type has been set.
                Bitmap resizedImg = GetResizedImage(bmpCanvas, new Rectangle(0, 0, iCanvasWidth, iCanvasHeight), 446, 198);
                resizedImg.Save(oMem, ImageFormat.Png);
                oMem.WriteTo(context.Response.OutputStream);
                
                // Clean up the resources we used
                resizedImg.Dispose();
                bmpChart.Dispose();
                bmpCanvas.Dispose();
                grfxChart.Dispose();
                grfxCanvas.Dispose();
                oMem.Close();
                oMem.Dispose();                
            }
            catch (Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills 1-pixel light grey vertical lines at x = i*2 + 1 for i = 11, 23, 35 and so on,
        /// giving x = 23, 47, 71 and so on. That is one line every 24 pixels, or every 12 two-pixel
        /// slots, which is one per hour.
        /// </summary>
        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {
            try
            {
                for (int i = 0; i <= p_iChartWidth - 1; i++)
                {
                    if ((i + 1) % 12 == 0)
                    {
                        p_Graphics.FillRectangle(Brushes.LightGray, (i * 2) + 1, 0, 1, p_iChartHeight);
                    }
                }
            }
            catch (Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }        

        /// <summary>
        /// Walks the chart 2 pixels at a time with k as the slot index, so slot k fills x = 2k and
        /// 2k+1. Each non-zero slot gets a 2-pixel-wide column bitmap whose rows are coloured from
        /// row 0 (the top) downward. DrawChart's later Rotate180FlipX, a vertical flip, then makes
        /// the bars stand on the bottom edge. A failure in one column is logged by the inner catch
        /// and the loop moves on to the next x position.
        /// </summary>
        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, Color[] p_ColourArray, int p_iYAxisMax)
        {
            try
            {
                int k = 0;
                for (int i = 0; i <= p_iChartWidth - 1; i += 2)
                {
                    try
                    {
                        uint iValue = p_DataArray[k]; //data to print

                        if (iValue != 0)
                        {
                            // Hits per pixel row: with a max of 380 and 190 usable rows this is 2,
                            // so a slot of 100 hits gets a bar 50 rows high.
                            decimal trueBarHeight = p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
                            decimal barHeight = iValue / trueBarHeight;
                            int roundedBarHeight = (int)Math.Round(barHeight, 0);

                            // Keeps small non-zero values visible. With a max of 1000 there are
                            // about 5.263 hits per row, so a value of 2 gives about 0.38 rows,
                            // which rounds to 0 and is raised to 1.
                            if (barHeight > 0 && roundedBarHeight == 0)
                                roundedBarHeight = roundedBarHeight + 1;


                            // Rows past the bar's height are never set, and a new 32-bit bitmap
                            // starts transparent, so the background and grid show through above
                            // each bar.
                            Bitmap column = new Bitmap(2, p_iChartMaxBarHeight);

                            for (int j = 0; j < roundedBarHeight; j++)
                            {
                                // Each row takes the palette entry for the hit value at that
                                // height, so colour follows absolute hits rather than the fraction
                                // of the bar. With 2 hits per row, row 10 uses entry 20. Heights
                                // worth more than 999 hits all use the last entry.
                                int iColourHeight = (int)Math.Round(j * trueBarHeight, 0);
                                if (iColourHeight > 999)
                                {
                                    column.SetPixel(0, j, p_ColourArray[999]);
                                    column.SetPixel(1, j, p_ColourArray[999]);
                                }
                                else
                                {
                                    column.SetPixel(0, j, p_ColourArray[iColourHeight]);
                                    column.SetPixel(1, j, p_ColourArray[iColourHeight]);
                                }
                            }
                            p_Graphics.DrawImage(column, i, 0);
                            column.Dispose();
                        }
                        k++;
                    }
                    catch (Exception exp)
                    {
                        DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes hour numbers every 3 hours below the chart, 72 pixels apart (36 slots × 2
        /// pixels). One-digit labels are shifted 7 pixels left and two-digit labels 10, so each
        /// sits roughly centred on its position. It then draws the "Time of Day" caption, two Y
        /// ticks with their values, and a rotated "Hits" caption.
        /// </summary>
        private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                Font font = new Font("Courier", 8);
                int iStartY = p_iOffsetY + p_iChartHeight + 2;

                p_Graphics.DrawString("0", font, Brushes.Black, (float)(p_iOffsetX) - 7, (float)iStartY);
                p_Graphics.DrawString("3", font, Brushes.Black, (float)(p_iOffsetX + 72) - 7, (float)iStartY);
                p_Graphics.DrawString("6", font, Brushes.Black, (float)(p_iOffsetX + 144) - 7, (float)iStartY);
                p_Graphics.DrawString("9", font, Brushes.Black, (float)(p_iOffsetX + 216) - 7, (float)iStartY);
                p_Graphics.DrawString("12", font, Brushes.Black, (float)(p_iOffsetX + 288) - 10, (float)iStartY);
                p_Graphics.DrawString("15", font, Brushes.Black, (float)(p_iOffsetX + 360) - 10, (float)iStartY);
                p_Graphics.DrawString("18", font, Brushes.Black, (float)(p_iOffsetX + 432) - 10, (float)iStartY);
                p_Graphics.DrawString("21", font, Brushes.Black, (float)(p_iOffsetX + 504) - 10, (float)iStartY);
                p_Graphics.DrawString("24", font, Brushes.Black, (float)(p_iOffsetX + 576) - 10, (float)iStartY);

                Rectangle rect = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                Font font2 = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", font2, Brushes.Black, rect, sf);

                //draw lines on y
                Pen pen = new Pen(Color.Black);

                // The top tick sits where the tallest possible bar ends, at 60 + (200 − 190) =
                // canvas y 70, and is labelled with the max.
                int iLineYLocation = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(pen, p_iOffsetX - 5, iLineYLocation, p_iOffsetX, iLineYLocation);
                p_Graphics.DrawString(string.Format("{0}", p_iYAxisMax), font, Brushes.Black, (float)(p_iOffsetX - 40), (float)(iLineYLocation - 7));

                // The middle tick sits at half the bar range, y = 60 + 95 + 10 = 165. Its label
                // uses integer division, so an odd max of 7 is labelled 3.
                iLineYLocation = p_iOffsetY + (p_iChartMaxBarHeight / 2) + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(pen, p_iOffsetX - 5, iLineYLocation, p_iOffsetX, iLineYLocation);
                p_Graphics.DrawString(string.Format("{0}", p_iYAxisMax / 2), font, Brushes.Black, (float)(p_iOffsetX - 40), (float)(iLineYLocation - 7));

                rect = new Rectangle(0, 0, p_iCanvasHeight, 20);
                sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // Moves the origin to the bottom of the left edge and turns the drawing −90°. The
                // rectangle, as long as the canvas height, then runs upward along the left margin,
                // and "Hits" is centred on it, reading bottom to top.
                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);
                p_Graphics.DrawString("Hits", font2, Brushes.Black, rect, sf);

                // The reset is needed because DrawChart goes on to draw the legend with this same
                // Graphics object.
                p_Graphics.ResetTransform();
            }
            catch (Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }        

        /// <summary>
        /// Samples the 1000 pixels of a 1000 by 1 legend bar from GeneralChart into a lookup table
        /// that BuildBars indexes by hit value. If building or reading the bar fails, the error is
        /// logged and the array is returned still holding default Color values.
        /// </summary>
        private Color[] GetColourArray()
        {
            Color[] output = new Color[1000];

            try
            {
                Bitmap legend = GeneralChart.GetWebUsageChartLegendBar(1000, 1);

                for (int i = 0; i < 1000; i++)
                {
                    output[i] = legend.GetPixel(i, 0);
                }
            }
            catch (Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
            return output;
        }
    }
}
