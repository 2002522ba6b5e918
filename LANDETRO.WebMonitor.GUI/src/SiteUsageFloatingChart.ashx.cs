/*
 * Serves one user's traffic on one site for one day as a PNG bar chart. DrawChart reads the site
 * row id, date and user from the request and sums bytes in and out from the access table into 288
 * five-minute slots. It then interleaves the two sums into one array, whose largest value scales
 * every bar. BuildScaleBars and BuildBars paint a 576×200 chart top-down, which is flipped so the
 * bars rise from the bottom. The chart is then placed on a larger canvas, where WriteScaleNumbers
 * and DrawLegend add axis text and the legend. The canvas is resized to 446×198 by the inherited
 * GetResizedImage and written to the response, and any exception is logged rather than returned to
 * the client.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Drawing;
using System.IO;
using System.Data.SQLite;
using System.Web.Services;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.GUI
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class SiteUsageFloatingChart : GeneralChart, IHttpHandler, IReadOnlySessionState
    {

        #region IHttpHandler Members

        /// <summary>
        /// All work, including error handling, happens in DrawChart, so errors are logged there
        /// rather than reaching ASP.NET.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
          
        }

        /// <summary>
        /// False makes ASP.NET create a fresh handler instance for each request instead of reusing
        /// one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion


        /// <summary>
        /// Builds and writes the whole image for one request. A malformed id or dt value throws
        /// during conversion and is caught by the catch at the end of the method, so the response
        /// gets no image. The response content type is set only after all drawing has succeeded.
        /// </summary>
        private void DrawChart(HttpContext context)
        {
            try
            {   
                String sRowId = Convert.ToString(context.Request.Params["id"]);
                DateTime dtDate = Convert.ToDateTime(context.Request.Params["dt"]);
                String sUser = Convert.ToString(context.Request.Params["user"]);
                // dt matters only here: it selects the database file, and the query below has no
                // date filter.
                String sDBPath = DBHelper.GetDBPath(context.Request, dtDate);

                // One entry per five-minute slot of the day (288 × 5 min = 24 h). The timeslot
                // column is used directly as the index, so it must lie in 0..287.
                uint[] tempBytesInArray = new uint[288];
                uint[] tempBytesOutArray = new uint[288];

                // Interleaved pairs: index 2t holds bytes in for slot t and index 2t + 1 holds
                // bytes out, which is the layout BuildBars splits apart again.
                uint[] resultArray = new uint[288 * 2];

                for (int i = 0; i < resultArray.Length; i++)
                {
                    resultArray[i] = 0;
                }

                // Joins each access row to its user so rows can be filtered by user name as well
                // as by site row id.
                String sSqlQuery = "select a.bytesin as accessbytesin, a.bytesout as accessbytesout, a.timeslot as accesstimeslot, a.lifetime as accesslifetime from access a, users u "
                                 + "where a.siterowid = @RowId and u.rowid = a.userrowid and u.name = @User "
                                 + "order by a.timeslot";

                // Each request opens its own connection to the chosen file, and the using blocks
                // close the reader, command and connection even when reading throws.
                using (SQLiteConnection sqlConnection = new SQLiteConnection("Data Source=" + sDBPath + ";Version=3"))
                {
                sqlConnection.Open();

                using (SQLiteCommand sqlCommand = new SQLiteCommand(sSqlQuery, sqlConnection))
                {

                // These parameters fill @RowId and @User in the query. The row id is converted to
                // a 64-bit integer here, so a non-numeric id throws before the query runs.
                SQLiteParameter rowIdParameter = new SQLiteParameter("RowId");
                rowIdParameter.Value = Convert.ToInt64(sRowId);
                sqlCommand.Parameters.Add(rowIdParameter);

                SQLiteParameter userParameter = new SQLiteParameter("User");
                userParameter.Value = sUser;
                sqlCommand.Parameters.Add(userParameter);

                using (SQLiteDataReader sqlReader = sqlCommand.ExecuteReader())
                {

                #region ProcessResults

                while (sqlReader.Read())
                {
                    // Convert.ToUInt32 throws on negative values or values above uint.MaxValue,
                    // which abandons the chart through the outer catch.
                    uint iBytesIn = Convert.ToUInt32(sqlReader["accessbytesin"]);
                    uint iBytesOut = Convert.ToUInt32(sqlReader["accessbytesout"]);
                    int iTimeslot = Convert.ToInt32(sqlReader["accesstimeslot"]);
                    int iLifetime = Convert.ToInt32(sqlReader["accesslifetime"]);

                    // A lifetime of 1 puts the whole record into its start slot. A lifetime of 0
                    // or below goes to the else branch, whose loop then runs zero times, so such
                    // rows add nothing.
                    if (iLifetime == 1)
                    {
                        tempBytesOutArray[iTimeslot] = tempBytesOutArray[iTimeslot] + iBytesOut;
                        tempBytesInArray[iTimeslot] = tempBytesInArray[iTimeslot] + iBytesIn;
                    }
                    else
                    {
                        // A record spanning several slots is spread evenly over them, each share
                        // rounded, e.g. 1000 bytes over 3 slots adds 333 to each. Shares that would
                        // fall past the last slot of the day are left out.
                        for (int i = 0; i < iLifetime && iTimeslot + i < 288; i++)
                        {

                            tempBytesOutArray[iTimeslot + i] = tempBytesOutArray[iTimeslot + i] + (uint)Math.Round((double)iBytesOut / (double)iLifetime, 0);
                            tempBytesInArray[iTimeslot + i] = tempBytesInArray[iTimeslot + i] + (uint)Math.Round((double)iBytesIn / (double)iLifetime, 0);

                        }
                    }
                }
                sqlReader.Close();
                sqlCommand.Dispose();
                sqlConnection.Close();
                }
                }
                }
                #endregion

                #region PrepareDataArray
                

                // Interleaves the two per-slot arrays, e.g. slot 5's bytes in go to index 10 and
                // its bytes out go to index 11.
                int t = 0;

                for (int i = 0; i < 288 * 2; i += 2)
                {
                    resultArray[i] = tempBytesInArray[t];
                    t++;
                }
                t = 0;
                for (int i = 1; i < 288 * 2; i += 2)
                {
                    resultArray[i] = tempBytesOutArray[t];
                    t++;
                }
                #endregion

                #region DefineYAxisMaximumValue

                // The largest single value, in or out, over all 576 entries sets the top of the
                // scale, so the tallest bar is exactly full height. With no rows it stays 0, and
                // BuildBars then draws nothing because every value is 0 as well.
                uint YAxisMax = 0;

                for (int i = 0; i <= 575; i++)
                {
                    if (resultArray[i] > YAxisMax)
                        YAxisMax = resultArray[i];
                }

                #endregion

                // Two pixels per slot give 576 px for the day. Bars may use 190 of the 200 px,
                // leaving a 10 px gap at the top of the finished chart.
                int iChartWidth = 288 * 2;
                int iChartHeight = 200;

                int iChartMaxBarHeight = 190;
                // Convert.ToInt32 throws if the maximum exceeds int.MaxValue, which ends the
                // request through the catch.
                int YAMAx = Convert.ToInt32(YAxisMax);

                Bitmap objChart = new Bitmap(iChartWidth, iChartHeight);
                Graphics objGraphics = Graphics.FromImage(objChart);

                // set chart graphics to have a white background
                objGraphics.Clear(Color.WhiteSmoke);

                // Create a linear gradient brush starting from the upper left corner of the chart
                // with the colors light green and white
                Rectangle gradientRectangle = new Rectangle(0, 0, iChartWidth, iChartHeight);
                // With angle 90 the gradient runs from top to bottom on this bitmap; the flip
                // below reverses it, so the bluish tint ends up at the bottom of the finished
                // chart.
                System.Drawing.Drawing2D.LinearGradientBrush gradientStyle = new System.Drawing.Drawing2D.LinearGradientBrush(gradientRectangle, System.Drawing.ColorTranslator.FromHtml("#eff4fd"), Color.WhiteSmoke, 90);
                objGraphics.FillRectangle(gradientStyle, gradientRectangle);


                //Render background
                BuildScaleBars(iChartWidth, iChartHeight, objGraphics);

                //Draw main chart
                BuildBars(iChartWidth, iChartMaxBarHeight, objGraphics, resultArray, YAMAx);

                // Rotating 180° and then mirroring horizontally equals a vertical flip.
                // Left-to-right slot order is kept, while the bars painted downward from row 0 now
                // rise from the bottom edge. This must happen before the chart is copied onto the
                // canvas.
                objChart.RotateFlip(RotateFlipType.Rotate180FlipX);
                // The canvas adds 100 px in each direction for labels, title and legend (576 + 100
                // = 676 by 200 + 100 = 300). The chart is placed 70 px from the left and 50 px
                // from the top.
                int iCanvasWidth = iChartWidth + 100;
                int iCanvasHeight = iChartHeight + 100;

                Bitmap objCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);
                Graphics objCanvasGraphics = Graphics.FromImage(objCanvas);

                objCanvasGraphics.Clear(System.Drawing.ColorTranslator.FromHtml("#f9f9f9"));
                int iOffsetX = 70;
                int iOffsetY = 50;

                objCanvasGraphics.DrawImage(objChart, iOffsetX, iOffsetY);
                Pen PenBlack = new Pen(System.Drawing.ColorTranslator.FromHtml("#000000"));
                // Draws a black frame around the chart area, then a light grey border around the
                // whole canvas.
                objCanvasGraphics.DrawRectangle(PenBlack, iOffsetX, iOffsetY, iChartWidth - 1, iChartHeight);
                PenBlack = new Pen(System.Drawing.ColorTranslator.FromHtml("#c0c0c0"));
                objCanvasGraphics.DrawRectangle(PenBlack, 0, 0, (iCanvasWidth - 1), (iCanvasHeight - 1));

                // Axis text and the legend are drawn on the canvas, not on the chart, so the
                // earlier flip cannot mirror them.
                WriteScaleNumbers(iChartHeight, iChartMaxBarHeight, iCanvasWidth, iCanvasHeight, YAMAx, iOffsetX, iOffsetY, objCanvasGraphics);
                DrawLegend(objCanvasGraphics, iChartWidth, iOffsetX);

                // The PNG is encoded into a MemoryStream first because GDI+ needs a seekable
                // stream to write PNG, which the response output stream is not.
                MemoryStream ms = new MemoryStream();
                context.Response.ContentType = "image/png";
                Bitmap objResized = GetResizedImage(objCanvas, new Rectangle(0, 0, iCanvasWidth, iCanvasHeight), 446, 198);
                objResized.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.WriteTo(context.Response.OutputStream);

                objResized.Dispose();
                objChart.Dispose();
                objCanvas.Dispose();
                objGraphics.Dispose();
                objCanvasGraphics.Dispose();
                ms.Close();
                ms.Dispose();

            }
            catch (Exception ex)
            {
                // Every failure in this method, including bad request values and database errors,
                // is only logged, and the handler still returns normally.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Draws a 1 px light grey vertical line at each hour boundary. The index counts slots:
        /// when slot i closes an hour ((i + 1) % 12 == 0), the line goes at x = 2i + 1, the right
        /// pixel of that slot's column. For example, i = 11 gives x = 23. Within the 576 px width
        /// this yields 24 lines, the last at x = 575.
        /// </summary>
        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {

            try
            {
                //timeslot-based layering
                for (int i = 0; i <= (p_iChartWidth - 1); i++)
                {
                    //new hour
                    if ((i + 1) % 12 == 0)
                    {
                        p_Graphics.FillRectangle(Brushes.LightGray, (i * 2) + 1, 0, 1, p_iChartHeight);
                    }
                }
                
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }


        }

        /// <summary>
        /// Paints one 2 px column per slot, with bars hanging from row 0 downward; the caller flips
        /// the bitmap afterwards. Positions 0, 2, 4… of the interleaved array go to arrOutBytes, so
        /// arrOutBytes receives the values DrawChart stored as bytes in. These are painted green
        /// (#00CC00), matching the legend's "Download Traffic". Heights are scaled so that
        /// p_iYAxisMax maps to p_iChartMaxBarHeight.
        /// </summary>
        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, int p_iYAxisMax)
        {

            try
            {
                //timeslot
                int t = 0;

                uint[] arrOutBytes = new uint[288];
                uint[] arrInBytes = new uint[288];

                bool outSet = true;
                int outIndex = 0;
                int inIndex = 0;
                // outSet toggles after every element, sending each even position to arrOutBytes
                // and each odd one to arrInBytes. A 576-entry array fills both 288-entry arrays
                // exactly.
                for (int x = 0; x <= p_DataArray.Length - 1; x++)
                {
                    if (outSet == true)
                    {
                        arrOutBytes[outIndex] = p_DataArray[x];
                        outSet = false;
                        outIndex = outIndex + 1;
                    }
                    else
                    {
                        arrInBytes[inIndex] = p_DataArray[x];
                        outSet = true;
                        inIndex = inIndex + 1;
                    }

                }


                // i is the x position, stepping by 2, and t is the slot, so slot t occupies
                // columns 2t and 2t + 1.
                for (int i = 0; i <= (p_iChartWidth - 1); i += 2)
                {
                    // An exception in one slot is logged by the inner catch, and the loop
                    // continues with the next column.
                    try
                    {
                        // The taller value is drawn first and the shorter one over it, so both
                        // colours stay visible. When both are equal, the blue bar drawn second
                        // covers the green one completely.
                        if (arrOutBytes[t] >= arrInBytes[t])
                        {
                            //If arrInBytes is getting continue plotting Outbytes diff color(Greenish )
                            uint iBytes = arrOutBytes[t];

                            if (iBytes != 0)
                            {
                                // Gives bytes per pixel. For example, a maximum of 1,900,000 over
                                // 190 px gives 10,000, so 123,456 bytes becomes 12.3456 and then
                                // 12 px. p_iYAxisMax is at least iBytes here, so the divisor is
                                // never zero.
                                decimal dReminder = (decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
                                decimal dBarHeight = (decimal)iBytes / dReminder;
                                // Math.Round on a decimal rounds halves to even, so 12.5 gives 12
                                // and 13.5 gives 14.
                                int iBarHeight = (int)Math.Round(dBarHeight, 0);

                                // Any non-zero value gets at least one pixel. For example, 4,000
                                // bytes at 10,000 bytes/px rounds to 0 and is raised to 1.
                                if (dBarHeight > 0 && iBarHeight == 0)
                                    iBarHeight++;

                                // A new Bitmap starts fully transparent, so only the rows set
                                // below are painted. A bar drawn earlier in the same column stays
                                // visible below this one's painted part.
                                Bitmap objChartBarBytes = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iBarHeight; j++)
                                {
                                    objChartBarBytes.SetPixel(0, j, ColorTranslator.FromHtml("#00CC00"));
                                    objChartBarBytes.SetPixel(1, j, ColorTranslator.FromHtml("#00CC00"));
                                }

                                //Need to start from beginning of chart in a loop according to resolution of chart
                                p_Graphics.DrawImage(objChartBarBytes, i, 0);
                                objChartBarBytes.Dispose();
                            }

                            //Plotting inbyte imageon top of outbyte image always(bluish)
                            iBytes = arrInBytes[t];

                            if (iBytes != 0)
                            {
                                decimal dReminder = (decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
                                decimal dBarHeight = (decimal)iBytes / dReminder;
                                int iBarHeight = (int)Math.Round(dBarHeight, 0);

                                if (dBarHeight > 0 && iBarHeight == 0)
                                    iBarHeight++;

                                Bitmap objChartBarBytes = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iBarHeight; j++)
                                {
                                    objChartBarBytes.SetPixel(0, j, ColorTranslator.FromHtml("#0000FF"));
                                    objChartBarBytes.SetPixel(1, j, ColorTranslator.FromHtml("#0000FF"));
                                }

                                //Need to start from beginning of chart in a loop according to resolution of chart
                                p_Graphics.DrawImage(objChartBarBytes, i, 0);
                                objChartBarBytes.Dispose();
                            }
                        }
                        else
                        {
                            //Plotting inbyte image if arroutbytes is low (blue color)
                            uint iBytes = 0;

                            // In this branch bytes in (blue) are taller, so they are drawn first
                            // and the green bar goes on top.
                            iBytes = arrInBytes[t];

                            if (iBytes != 0)
                            {
                                decimal dReminder = (decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
                                decimal dBarHeight = (decimal)iBytes / dReminder;
                                int iBarHeight = (int)Math.Round(dBarHeight, 0);

                                if (dBarHeight > 0 && iBarHeight == 0)
                                    iBarHeight++;

                                Bitmap objChartBarBytes = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iBarHeight; j++)
                                {
                                    objChartBarBytes.SetPixel(0, j, ColorTranslator.FromHtml("#0000FF"));
                                    objChartBarBytes.SetPixel(1, j, ColorTranslator.FromHtml("#0000FF"));
                                }

                                //Need to start from beginning of chart in a loop according to resolution of chart
                                p_Graphics.DrawImage(objChartBarBytes, i, 0);
                                objChartBarBytes.Dispose();
                            }

                            iBytes = arrOutBytes[t];

                            if (iBytes != 0)
                            {
                                decimal dReminder = (decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
                                decimal dBarHeight = (decimal)iBytes / dReminder;
                                int iBarHeight = (int)Math.Round(dBarHeight, 0);

                                if (dBarHeight > 0 && iBarHeight == 0)
                                    iBarHeight++;

                                Bitmap objChartBarBytes = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iBarHeight; j++)
                                {
                                    objChartBarBytes.SetPixel(0, j, ColorTranslator.FromHtml("#00CC00"));
                                    objChartBarBytes.SetPixel(1, j, ColorTranslator.FromHtml("#00CC00"));
                                }

                                //Need to start from beginning of chart in a loop according to resolution of chart
                                p_Graphics.DrawImage(objChartBarBytes, i, 0);
                                objChartBarBytes.Dispose();
                            }
                        }
                        t++;
                    }
                    catch (Exception ex)
                    {
                        LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    }

                }
                
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }


        /// <summary>
        /// Writes axis text on the canvas around the chart at (p_iOffsetX, p_iOffsetY). Hour labels
        /// every 3 hours sit 12 × 6 = 72 px apart (36 slots × 2 px). They are shifted left 7 px for
        /// one digit and 10 px for two so they roughly centre on their position. The label 24 lands
        /// at 576 px, the right edge.
        /// </summary>
        private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                //time
                Font fSmallFont = new Font("Courier", 8);

                int iTextY = p_iOffsetY + p_iChartHeight + 2;

                p_Graphics.DrawString("0", fSmallFont, Brushes.Black, (float)(p_iOffsetX - 7), (float)iTextY);
                p_Graphics.DrawString("3", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 6) - 7)), (float)iTextY);
                p_Graphics.DrawString("6", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 12) - 7)), (float)iTextY);
                p_Graphics.DrawString("9", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 18) - 7)), (float)iTextY);
                p_Graphics.DrawString("12", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 24) - 10)), (float)iTextY);
                p_Graphics.DrawString("15", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 30) - 10)), (float)iTextY);
                p_Graphics.DrawString("18", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 36) - 10)), (float)iTextY);
                p_Graphics.DrawString("21", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 42) - 10)), (float)iTextY);
                p_Graphics.DrawString("24", fSmallFont, Brushes.Black, (float)(p_iOffsetX + ((12 * 48) - 10)), (float)iTextY);

                Rectangle textRectangle;
                // "Time of Day" is centred across the full canvas width, 20 px below the chart.
                textRectangle = new Rectangle(0, (p_iOffsetY + p_iChartHeight + 20), p_iCanvasWidth, 20);
                StringFormat stringFmt = new StringFormat();
                stringFmt.Alignment = StringAlignment.Center;
                stringFmt.LineAlignment = StringAlignment.Center;
                Font fMediumFont = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", fMediumFont, Brushes.Black, textRectangle, stringFmt);

                //mb
                Pen PenBlack = new Pen(System.Drawing.ColorTranslator.FromHtml("#000000"));

                // This mark is at the height a full bar reaches: 200 − 190 = 10 px below the chart
                // top, i.e. y = 60 with the offset of 50. Its label is the maximum in MB (divided
                // by 1024 twice) with three decimals, e.g. 1,900,000 bytes shows as 1.812.
                int iMarkY = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(PenBlack, p_iOffsetX - 5, iMarkY, p_iOffsetX, iMarkY);
                decimal kbMax = (decimal)p_iYAxisMax / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", kbMax), fSmallFont, Brushes.Black, (float)(p_iOffsetX - 40), (float)(iMarkY - 7));

                //50%
                iMarkY = p_iOffsetY + ((p_iChartMaxBarHeight / 2) + (p_iChartHeight - p_iChartMaxBarHeight));
                // The half-height mark lies 95 + 10 = 105 px below the chart top (y = 155 here)
                // and is labelled with half the maximum, e.g. 0.906 for 1,900,000 bytes.
                p_Graphics.DrawLine(PenBlack, p_iOffsetX - 5, iMarkY, p_iOffsetX, iMarkY);
                decimal max = (decimal)p_iYAxisMax / 2;
                kbMax = (decimal)max / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", kbMax), fSmallFont, Brushes.Black, (float)(p_iOffsetX - 40), (float)(iMarkY - 7));




                // The title box is as wide as the canvas is tall. Translating to (5, canvas
                // height) and rotating −90° makes its text run bottom to top along the left edge,
                // centred vertically. ResetTransform must follow, because DrawLegend later draws
                // on the same Graphics and would otherwise be rotated too.
                textRectangle = new Rectangle(0, 0, p_iCanvasHeight, 20);
                stringFmt = new StringFormat();
                stringFmt.Alignment = StringAlignment.Center;
                stringFmt.LineAlignment = StringAlignment.Center;

                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);
                p_Graphics.DrawString("Traffic (MB / 5min)", fMediumFont, Brushes.Black, textRectangle, stringFmt);
                p_Graphics.ResetTransform();
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes two legend captions in the 20 px band at y = 17 above the chart, each centred
        /// over one half of the chart width. Green (#00CC00) goes over the left half and blue
        /// (#0000FF) over the right, the same colours BuildBars uses for its two series.
        /// </summary>
        private void DrawLegend(Graphics p_Graphics, int p_iChartWidth, int p_iOffsetX)
        {
            try
            {
                Font fMediumFont = new Font("Verdana", 10, FontStyle.Bold);
                Rectangle textRectangle = new Rectangle(p_iOffsetX, 17, p_iChartWidth / 2, 20);
                StringFormat stringFmt = new StringFormat();
                stringFmt.Alignment = StringAlignment.Center;
                stringFmt.LineAlignment = StringAlignment.Center;
                SolidBrush OutBytes = new SolidBrush(ColorTranslator.FromHtml("#00CC00"));
                p_Graphics.DrawString("Download Traffic", fMediumFont, OutBytes, textRectangle, stringFmt);

                textRectangle = new Rectangle((p_iChartWidth / 2) + p_iOffsetX, 17, p_iChartWidth / 2, 20);
                SolidBrush InBytes = new SolidBrush(ColorTranslator.FromHtml("#0000FF"));
                p_Graphics.DrawString("Upload Traffic", fMediumFont, InBytes, textRectangle, stringFmt);
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }




    }
}
