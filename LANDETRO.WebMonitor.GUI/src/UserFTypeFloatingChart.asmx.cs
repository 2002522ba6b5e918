/*
 * Serves a PNG chart of one user's traffic at one site over one day, drawn as 288 five-minute
 * columns with download and upload overlaid. DrawChart reads the request parameters and picks the
 * day's SQLite database. It sums byte counts from the access table into per-slot arrays,
 * interleaves them into one 576-entry array, and takes the largest value as the shared vertical
 * scale. BuildScaleBars and BuildBars paint a 576×200 plot, which is flipped vertically so bars
 * rise from the bottom. The plot is then copied onto a larger canvas where WriteScaleNumbers and
 * DrawLegend add axis labels and the legend. Each method catches and logs its own exceptions: a
 * failure in DrawChart before the PNG is written leaves the response without an image, while one
 * inside a drawing helper only leaves that part of the picture missing.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using LANDETRO.WebMonitor.Common;
using System.Web.Services;
using System.IO;
using System.Drawing.Drawing2D;


namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// The handler is reached through IHttpHandler. The session marker interfaces give each request
    /// read-only access to session state.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
   
    public class UserFTypeFloatingChart : GeneralChart, IHttpHandler, System.Web.SessionState.IRequiresSessionState, System.Web.SessionState.IReadOnlySessionState
    {
        /// <summary>
        /// ASP.NET calls this once per request, and all the work happens in DrawChart.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler for each request instead of reusing
        /// this instance.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// The steps run in a fixed order: query and aggregate, close the database, scale, draw the
        /// plot, flip it, compose the canvas, then encode. On the success path everything is closed
        /// in line. The finally block disposes the database objects when an exception skips those
        /// closes.
        /// </summary>
        private void DrawChart(HttpContext context)
        {
            SQLiteConnection myConnection = null;
            SQLiteCommand myCommand = null;
            SQLiteDataReader myReader = null;
            try
            {
                string sDBPath;
                string sQuery;
                string userID = Convert.ToString(context.Request.Params["id"]);
                // Convert.ToDateTime throws on an unparsable "dt", and Convert.ToInt32 throws on a
                // non-numeric "type". Either exception goes to the catch below, so no image is
                // written.
                DateTime theDate = Convert.ToDateTime(context.Request.Params["dt"]);
                string siteName = Convert.ToString(context.Request.Params["site"]);
                int payloadTypeIn = Convert.ToInt32(context.Request.Params["type"]);

                SQLiteParameter myParam;

                // The requested date decides which database file is opened, through
                // DBHelper.GetDBPath.
                sDBPath = DBHelper.GetDBPath(context.Request, theDate);

                // There is one entry per five-minute slot: 24 hours × 12 = 288. statsDataArray
                // holds both series interleaved, so it is twice as long.
                uint[] bytesinArray = new uint[288];
                uint[] bytesoutArray = new uint[288];
                uint[] statsDataArray = new uint[576];

                for (uint i = 0; i < statsDataArray.Length; i++)
                {
                    statsDataArray[i] = 0;
                }

                // payloadTypeIn is already an int, so only its digits enter the query text. The
                // user and site values go in as parameters. Rows are joined to sites by row id and
                // filtered by the site's name.
                sQuery = "select a.bytesin as accessbytesin, a.bytesout as accessbytesout, a.timeslot as accesstimeslot, a.lifetime as accesslifetime from access a, sites s where a.userrowid = @UserID and s.rowid = a.siterowid and s.name = @Site and a.payloadtypein = " + payloadTypeIn + " order by a.timeslot";
                myConnection = new SQLiteConnection("Data Source=" + sDBPath + ";Version=3");
                myConnection.Open();
                myCommand = new SQLiteCommand(sQuery, myConnection);
                myParam = new SQLiteParameter("UserID");
                myParam.Value = userID;
                myCommand.Parameters.Add(myParam);
                myParam = new SQLiteParameter("Site");
                myParam.Value = siteName;
                myCommand.Parameters.Add(myParam);
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // Convert.ToUInt32 throws OverflowException for a negative value or one above
                    // uint.MaxValue, which ends the whole request in the catch.
                    uint bytesin = Convert.ToUInt32(myReader["accessbytesin"]);
                    uint bytesout = Convert.ToUInt32(myReader["accessbytesout"]);
                    int timeslot = Convert.ToInt32(myReader["accesstimeslot"]);
                    int lifetime = Convert.ToInt32(myReader["accesslifetime"]);

                    // A lifetime of 1 puts the whole row into its start slot, and a timeslot
                    // outside 0..287 throws IndexOutOfRangeException here. A lifetime of 0 or less
                    // makes the loop below run zero times, so such a row adds nothing.
                    if (lifetime == 1)
                    {
                        bytesoutArray[timeslot] += bytesout;
                        bytesinArray[timeslot] += bytesin;
                    }
                    else
                    {
                        // A longer-lived row is spread evenly over the slots from its start
                        // onward, and each share is rounded. For example, 1000 bytes over 3 slots
                        // adds 333 to each slot, 999 in total. Shares that would fall past the
                        // last slot of the day are left out.
                        for (int i = 0; i < lifetime && timeslot + i < 288; i++)
                        {
                            // Math.Round on a double rounds halves to even, so 5 bytes over 2
                            // slots is 2.5 per slot and adds 2 to each.
                            bytesoutArray[timeslot + i] += (uint)Math.Round((double)bytesout / lifetime, 0);
                            bytesinArray[timeslot + i] += (uint)Math.Round((double)bytesin / lifetime, 0);
                        }   
                    }
                }
                // The database is released before drawing starts. These objects are disposed again
                // in the finally block, which only matters when an exception skipped these lines.
                myReader.Close();
                myCommand.Dispose();
                myConnection.Close();

                int j = 0;
                // Even indexes take download (bytes in) and odd indexes take upload, so slot n
                // sits at 2n and 2n+1. BuildBars splits the array back the same way.
                for (int i = 0; i < 576; i = i + 2)
                {
                    statsDataArray[i] = bytesinArray[j];
                    j++;
                }

                j = 0;
                for (int i = 1; i < 576; i = i + 2)
                {
                    statsDataArray[i] = bytesoutArray[j];
                    j++;
                }
                
                //get max value from stats array
                uint maxValue = 0;
                // The maximum covers both series, so download and upload share one vertical scale.
                // If there are no rows, or all rows are zero, it stays 0.
                for (int k = 0; k <= 575; k++)
                {
                    if (statsDataArray[k] > maxValue)
                    {
                        maxValue = statsDataArray[k];
                    }
                }

                //ok, now create the image
                int iCanvasWidth = 576;
                int iCanvasHeight = 200;
                // Bars may use 190 of the 200 rows. After the flip this leaves a 10-pixel gap at
                // the top, which WriteScaleNumbers relies on when placing the maximum tick.
                int iChartMaxBarHeight = 190;
                int iYAxisMax = (int)maxValue;
                Bitmap bmp_chart = new Bitmap(iCanvasWidth, iCanvasHeight);
                Graphics myGraphics = Graphics.FromImage(bmp_chart);
                myGraphics.Clear(Color.WhiteSmoke);

                Rectangle gmRect = new Rectangle(0, 0, iCanvasWidth, iCanvasHeight);
                // At 90 degrees the gradient runs from the light blue at the top to WhiteSmoke at
                // the bottom. The flip below reverses it, so the light blue ends at the bottom.
                LinearGradientBrush gmBrush = new LinearGradientBrush(gmRect, ColorTranslator.FromHtml("#eff4fd"),
                  Color.WhiteSmoke, 90f);
                myGraphics.FillRectangle(gmBrush, gmRect);

                // Grid lines are drawn before the bars so that bars cover them.
                BuildScaleBars(iCanvasWidth, iCanvasHeight, myGraphics);

                // BuildBars fills each bar from row 0 downward. The Rotate180FlipX that follows
                // equals a vertical flip, so bars end up rising from the bottom while slot order
                // stays left to right.
                BuildBars(iCanvasWidth, iChartMaxBarHeight, myGraphics, statsDataArray, iYAxisMax);

                //inverto asse X per fare in modo che il grafico sia ruotato di 180 gradi.
                bmp_chart.RotateFlip(RotateFlipType.Rotate180FlipX);

                // The canvas adds 100 pixels each way. With the plot at (70,50), this leaves 70 on
                // the left for the Y labels, 50 above for the legend, 30 on the right and 50 below
                // for the hour labels.
                int iCanvasWidth2 = iCanvasWidth + 100;
                int iCanvasHeight2 = iCanvasHeight + 100;

                Bitmap bmp_chart2 = new Bitmap(iCanvasWidth2, iCanvasHeight2);

                Graphics Canvas = Graphics.FromImage(bmp_chart2);
                Canvas.Clear(ColorTranslator.FromHtml("#f9f9f9"));
                int iOffsetX = 70;
                int iOffsetY = 50;
                Canvas.DrawImage(bmp_chart, iOffsetX, iOffsetY);
                
                Pen myBlackPen = new Pen(Color.Black);
                // DrawRectangle covers width+1 by height+1 pixels. A width of 575 gives a
                // 576-pixel frame, and a height of 200 puts the bottom edge one row below the
                // plot's last row.
                Canvas.DrawRectangle(myBlackPen, iOffsetX, iOffsetY, iCanvasWidth - 1, iCanvasHeight); // for chart border

                Pen myLightGrayPen = new Pen(ColorTranslator.FromHtml("#c0c0c0"));
                Canvas.DrawRectangle(myLightGrayPen, 0, 0, iCanvasWidth2 - 1, iCanvasHeight2 - 1);  // canvas border

                // WriteScaleNumbers resets its rotation before returning, and DrawLegend, called
                // next, depends on the untransformed Graphics.
                WriteScaleNumbers(iCanvasHeight, iChartMaxBarHeight, iCanvasWidth2, iCanvasHeight2, iYAxisMax, iOffsetX, iOffsetY, Canvas);

                DrawLegend(Canvas, iCanvasWidth, iOffsetX);

                MemoryStream ms = new MemoryStream();
                // The content type is set before any byte of the body is written.
                context.Response.ContentType = "image/png";

                // The 676×300 canvas is passed with a 446×198 target, and the bitmap returned is
                // what gets encoded and sent.
                Bitmap bmp_chart_resized = GetResizedImage(bmp_chart2, new Rectangle(0, 0, iCanvasWidth2, iCanvasHeight2), 446, 198);

                bmp_chart_resized.Save(ms, ImageFormat.Png);
                ms.WriteTo(context.Response.OutputStream);

                bmp_chart_resized.Dispose();

                bmp_chart.Dispose();
                bmp_chart2.Dispose();

                myGraphics.Dispose();
                Canvas.Dispose();
                ms.Close();
                ms.Dispose();

            }
            catch (Exception err)
            {
                // The exception is logged and not rethrown, so the client receives a response with
                // no image body.
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                // Each object is disposed only if it was created; null means the exception came
                // before its creation.
                if (myReader != null) myReader.Dispose();
                if (myCommand != null) myCommand.Dispose();
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// Draws one 1-pixel light gray vertical line per hour. i runs over 0..575 and fires when
        /// i+1 is a multiple of 12, at x = 2i+1. For example, i=11 gives x=23 and i=23 gives x=47,
        /// so lines are 24 pixels (12 slots) apart. The last visible line is i=287 at x=575, and
        /// later hits land past the right edge.
        /// </summary>
        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {
            try
            {
                for (int i = 0; i <= p_iChartWidth - 1; i++)
                {
                    if (((i + 1) % 12) == 0)
                    {
                        p_Graphics.FillRectangle(Brushes.LightGray, (i * 2) + 1, 0, 1, p_iChartHeight);
                    }
                }
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Expects the 576-entry interleaved array from DrawChart. It splits the array back into
        /// download and upload and draws one 2-pixel column per slot. The heights are scaled
        /// against p_iYAxisMax so that the maximum reaches p_iChartMaxBarHeight.
        /// </summary>
        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, int p_iYAxisMax)
        {
            try
            {
                int i = 0;
                
                uint[] dataIn = new uint[288];
                uint[] dataOut = new uint[288];

                bool even = true;

                int j = 0;
                int k = 0;

                for (int l = 0; l <= p_DataArray.Length - 1; l++)
                {
                    if (even)
                    {
                        dataIn[j] = p_DataArray[l];
                        even = false;
                        j++;
                    }
                    else
                    {
                        dataOut[k] = p_DataArray[l];
                        even = true;
                        k++;
                    }
                }

                // Each column is 2 pixels wide, so k1 steps by 2 while i counts slots: k1=0 is
                // slot 0 and k1=574 is slot 287.
                for (int k1 = 0; k1 <= p_iChartWidth - 1; k1 = k1 + 2)
                {
                    try
                    {
                        //traffic is over 24h, so we superimpose 
                        //upload and download in order to have a 
                        //better representation of traffic itself
                        if (dataIn[i] >= dataOut[i])
                        {
                            uint data = dataIn[i];
                            // Skipping zeros also keeps the division away from zero, since
                            // non-zero data means p_iYAxisMax is at least data and so above 0.
                            if (data != 0)
                            {
                                // Example: with a maximum of 3800 bytes, oneBarValue is 20 bytes
                                // per pixel. So 1000 bytes gives 50 pixels, and the maximum itself
                                // fills all 190.
                                decimal oneBarValue = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal bars = data / oneBarValue;
                                int barsInt = Convert.ToInt32(Math.Round(bars, 0));
                                // A non-zero value that rounds to 0 pixels is raised to 1 so small
                                // traffic stays visible. For example, 5 bytes against a 3800
                                // maximum gives 0.25 and is drawn as 1 pixel.
                                if ((bars > 0) && (barsInt == 0))
                                {
                                    barsInt++;
                                }

                                Bitmap chartBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int j1 = 0; j1 < barsInt; j1++)
                                {
                                    //download
                                    chartBar.SetPixel(0, j1, ColorTranslator.FromHtml("#00CC00"));
                                    chartBar.SetPixel(1, j1, ColorTranslator.FromHtml("#00CC00"));
                                }
                                p_Graphics.DrawImage(chartBar, k1, 0);
                                chartBar.Dispose();
                            }
                            
                            data = dataOut[i];
                            if (data != 0)
                            {
                                decimal oneBarValue = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal bars = data / oneBarValue;
                                int barsInt = Convert.ToInt32(Math.Round(bars, 0));
                                if ((bars > 0) && (barsInt == 0))
                                {
                                    barsInt++;
                                }

                                Bitmap chartBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int j1 = 0; j1 < barsInt; j1++)
                                {
                                    //upload
                                    chartBar.SetPixel(0, j1, ColorTranslator.FromHtml("#0000FF"));
                                    chartBar.SetPixel(1, j1, ColorTranslator.FromHtml("#0000FF"));
                                }
                                p_Graphics.DrawImage(chartBar, k1, 0);
                                chartBar.Dispose();
                            }
                        }
                        else
                        {
                            // This mirrors the branch above, with upload as the taller bar drawn
                            // first.
                            uint data = dataOut[i];
                            if (data != 0)
                            {
                                decimal oneBarValue = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal bars = data / oneBarValue;
                                int barsInt = Convert.ToInt32(Math.Round(bars, 0));
                                if ((bars > 0) && (barsInt == 0))
                                {
                                    barsInt++;
                                }

                                Bitmap chartBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int j1 = 0; j1 < barsInt; j1++)
                                {
                                    //upload
                                    chartBar.SetPixel(0, j1, ColorTranslator.FromHtml("#0000FF"));
                                    chartBar.SetPixel(1, j1, ColorTranslator.FromHtml("#0000FF"));
                                }
                                p_Graphics.DrawImage(chartBar, k1, 0);
                                chartBar.Dispose();
                            }

                            data = dataIn[i];
                            if (data != 0)
                            {
                                decimal oneBarValue = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal bars = data / oneBarValue;
                                int barsInt = Convert.ToInt32(Math.Round(bars, 0));
                                if ((bars > 0) && (barsInt == 0))
                                {
                                    barsInt++;
                                }

                                Bitmap chartBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int j1 = 0; j1 < barsInt; j1++)
                                {
                                    //download
                                    chartBar.SetPixel(0, j1, ColorTranslator.FromHtml("#00CC00"));
                                    chartBar.SetPixel(1, j1, ColorTranslator.FromHtml("#00CC00"));
                                }
                                p_Graphics.DrawImage(chartBar, k1, 0);
                                chartBar.Dispose();
                            }
                        }
                        i++;
                    }
                    catch (Exception err)
                    {
                        // An exception in one column is logged and the loop moves on to the next
                        // k1.
                        DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Coordinates are canvas pixels, shifted by the offsets where the plot was drawn.
        /// </summary>
        private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                Font fnt = new Font("Courier", 8);

                // Hour labels sit 2 pixels below the plot's bottom edge.
                int iHoursY = (p_iOffsetY) + p_iChartHeight + 2;

                p_Graphics.DrawString("0", fnt, Brushes.Black, p_iOffsetX - 7, iHoursY);
                // Three hours is 36 slots, or 72 pixels. Labels are shifted left 7 pixels for one
                // digit and 10 for two, so they sit roughly centered on their hour.
                p_Graphics.DrawString("3", fnt, Brushes.Black, (p_iOffsetX) + 72 - 7, iHoursY);
                p_Graphics.DrawString("6", fnt, Brushes.Black, (p_iOffsetX) + 144 - 7, iHoursY);
                p_Graphics.DrawString("9", fnt, Brushes.Black, (p_iOffsetX) + 216 - 7, iHoursY);
                p_Graphics.DrawString("12", fnt, Brushes.Black, (p_iOffsetX) + 288 - 10, iHoursY);
                p_Graphics.DrawString("15", fnt, Brushes.Black, (p_iOffsetX) + 360 - 10, iHoursY);
                p_Graphics.DrawString("18", fnt, Brushes.Black, (p_iOffsetX) + 432 - 10, iHoursY);
                p_Graphics.DrawString("21", fnt, Brushes.Black, (p_iOffsetX) + 504 - 10, iHoursY);
                p_Graphics.DrawString("24", fnt, Brushes.Black, (p_iOffsetX) + 576 - 10, iHoursY);

                Rectangle drawHoursRect = new Rectangle(0, (p_iOffsetY) + p_iChartHeight + 20, p_iCanvasWidth, 20);
                StringFormat drawHoursFormat = new StringFormat();
                drawHoursFormat.Alignment = StringAlignment.Center;
                drawHoursFormat.LineAlignment = StringAlignment.Center;

                Font labelFont = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", labelFont, Brushes.Black, drawHoursRect, drawHoursFormat);

                Pen blackPen = new Pen(Color.Black);
                // With the defaults, the top tick sits at 50 + (200 − 190) = 60, the row that a
                // full-height bar reaches after the flip.
                int iBarY = (p_iOffsetY) + (p_iChartHeight - p_iChartMaxBarHeight);
                
                p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, iBarY, p_iOffsetX, iBarY);
                // Bytes are converted to MB by dividing by 1024 twice. For example, a maximum of
                // 5,242,880 shows as "5.000" and the midpoint tick as "2.500".
                decimal seriesMax = Convert.ToDecimal(p_iYAxisMax) / 1024 / 1024;
                p_Graphics.DrawString(p_iYAxisMax == 0 ? "0.000" : string.Format("{0:0.000}", seriesMax), fnt, Brushes.Black, p_iOffsetX - 40, iBarY - 7);

                // The midpoint tick is 95 pixels lower, at 155 with the defaults, and is labelled
                // with half the maximum.
                iBarY = (p_iOffsetY) + (p_iChartMaxBarHeight / 2) + (p_iChartHeight - p_iChartMaxBarHeight);

                p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, iBarY, p_iOffsetX, iBarY);
                decimal seriesMid = Convert.ToDecimal(p_iYAxisMax) / new decimal(2);
                seriesMax = seriesMid / 1024 / 1024;
                p_Graphics.DrawString(p_iYAxisMax == 0 ? "0.000" : string.Format("{0:0.000}", seriesMax), fnt, Brushes.Black, p_iOffsetX - 40, iBarY - 7);

                drawHoursRect = new Rectangle(0, 0, p_iCanvasHeight, 20);
                drawHoursFormat = new StringFormat();
                drawHoursFormat.Alignment = StringAlignment.Center;
                drawHoursFormat.LineAlignment = StringAlignment.Center;
                // Moving the origin to the bottom-left edge and rotating by −90 degrees makes x
                // run upward. The rectangle, as wide as the canvas is tall, then centers the text
                // along the left side, reading bottom to top.
                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);
                p_Graphics.DrawString("Traffic (MB / 5min)", labelFont, Brushes.Black, drawHoursRect, drawHoursFormat);
                p_Graphics.ResetTransform();
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the legend in the band above the plot. Each of the two labels is centered in half
        /// of the plot width, starting at the plot's left offset, and is colored like its bars.
        /// </summary>
        private void DrawLegend(Graphics p_Graphics, int p_iChartWidth, int p_iOffsetX)
        {
            try
            {
                Font labelFont = new Font("Verdana", 10, FontStyle.Bold);

                Rectangle drawHoursRect = new Rectangle(p_iOffsetX, 17, (p_iChartWidth / 2), 20);
                StringFormat drawHoursFormat = new StringFormat();
                drawHoursFormat.Alignment = StringAlignment.Center;
                drawHoursFormat.LineAlignment = StringAlignment.Center;
                SolidBrush drawBrush = new SolidBrush(ColorTranslator.FromHtml("#00CC00"));
                p_Graphics.DrawString("Download Traffic", labelFont, drawBrush, drawHoursRect, drawHoursFormat);

                drawHoursRect = new Rectangle((p_iChartWidth / 2) + p_iOffsetX, 17, (p_iChartWidth / 2), 20);
                drawHoursFormat = new StringFormat();
                drawHoursFormat.Alignment = StringAlignment.Center;
                drawHoursFormat.LineAlignment = StringAlignment.Center;
                drawBrush = new SolidBrush(ColorTranslator.FromHtml("#0000FF"));
                p_Graphics.DrawString("Upload Traffic", labelFont, drawBrush, drawHoursRect, drawHoursFormat);
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }


    }
}
