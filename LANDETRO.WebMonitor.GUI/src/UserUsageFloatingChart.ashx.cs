/*
 * Serves a PNG chart of one user's download and upload traffic to one site over one day, in 288
 * five-minute slots. DrawChart reads access rows from the SQLite database for the requested date
 * and sums bytes into per-slot download and upload arrays. It interleaves those arrays and passes
 * them, with their maximum, to BuildBars, which splits them back. Grid lines and bars are drawn
 * top-down on a 576x200 bitmap that is then flipped vertically. The bitmap is placed on a larger
 * canvas with axis labels and a legend, resized and written to the response.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Web.Services;
using System.Drawing.Imaging;
using LANDETRO.WebMonitor.Common;
using System.Drawing.Drawing2D;

namespace LANDETRO.WebMonitor.GUI
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

    public class UserUsageFloatingChart : GeneralChart, IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        #region IHttpHandler Members
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
        }

        /// <summary>
        /// Returns false, so ASP.NET creates a new handler instance for each request instead of
        /// reusing this one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds the whole image in one pass and writes it to the response; any exception is
        /// logged and the response then carries no image body.
        /// </summary>
        private void DrawChart(HttpContext context)
        {
            try
            {
                // Each slot is a 2-pixel column, so 288 slots fill the 576-pixel width exactly.
                // Bars may use 190 of the 200 rows, leaving 10 rows of headroom above the tallest
                // bar.
                const int iChartWidth = 576;
                const int iChartHeight = 200;
                const int iChartMaxBarHeight = 190;
                const int iSpotsInDay = 288; //60min * 24hours / 5min slots

                string sDBPath;
                // Query string or form values: "id" is the user row, "dt" picks the day and "site"
                // is matched against sites.name.
                string sUserRowID = Convert.ToString(context.Request.Params["id"]);
                DateTime dDate = Convert.ToDateTime(context.Request.Params["dt"]);
                string sSite = Convert.ToString(context.Request.Params["site"]);

                // The database file depends on the requested date, so each day's traffic is read
                // from its own file.
                sDBPath = DBHelper.GetDBPath(context.Request, dDate);

                uint[] uiDlArray = new uint[iSpotsInDay];
                uint[] uiUlArray = new uint[iSpotsInDay];

                // Joins each access row to its site so the filter can use the site name; rows come
                // back in slot order.
                string sSql = "select a.bytesin as accessbytesin, a.bytesout as accessbytesout, a.timeslot as accesstimeslot, a.lifetime as accesslifetime from " +
                    "access a, sites s where a.userrowid = @UserRowID and s.rowid = a.siterowid and s.name = @Site order by a.timeslot";

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sDBPath + ";Version=3"))
                {
                    conn.Open();

                    using (SQLiteCommand comm = new SQLiteCommand(sSql, conn))
                    {
                        // Values are bound as parameters by name, so the user and site text never
                        // become part of the SQL itself.
                        SQLiteParameter param = new SQLiteParameter("Site");
                        param.Value = sSite;
                        comm.Parameters.Add(param);
                        SQLiteParameter paramUser = new SQLiteParameter("UserRowID");
                        paramUser.Value = sUserRowID;
                        comm.Parameters.Add(paramUser);

                        using (SQLiteDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                uint uiBytesIn = Convert.ToUInt32(dr["accessbytesin"]);
                                uint uiBytesOut = Convert.ToUInt32(dr["accessbytesout"]);
                                int iTimeSlot = Convert.ToInt32(dr["accesstimeslot"]);
                                int iLifetime = Convert.ToInt32(dr["accesslifetime"]);

                                // A row whose lifetime is one slot adds its whole byte counts to
                                // that slot; the slot index must lie in 0..287 for the arrays.
                                if (iLifetime == 1)
                                {
                                    uiUlArray[iTimeSlot] += uiBytesOut;
                                    uiDlArray[iTimeSlot] += uiBytesIn;
                                }
                                else
                                {
                                    // Longer rows are spread evenly over their slots and cut off
                                    // at the end of the day. Example: lifetime 3 with 1000 bytes
                                    // out adds round(333.33) = 333 to each of three slots, 999 in
                                    // total. A lifetime of 0 or less adds nothing.
                                    for (int i = 0; i < iLifetime && iTimeSlot + i < iSpotsInDay; i++)
                                    {
                                        uiUlArray[iTimeSlot + i] += (uint)Math.Round((double)uiBytesOut / iLifetime, 0);
                                        uiDlArray[iTimeSlot + i] += (uint)Math.Round((double)uiBytesIn / iLifetime, 0);
                                    }
                                }
                            }
                        }
                    }
                }

                // Interleaves the two series as download, upload, download, ... so that index 2k
                // is slot k's download and 2k+1 its upload; BuildBars relies on this order.
                uint[] uiCombinedArray = new uint[(iSpotsInDay * 2)];
                int iIndex = 0;

                for (int i = 0; i < uiCombinedArray.Length; i += 2)
                {
                    uiCombinedArray[i] = uiDlArray[iIndex];
                    iIndex++;
                }

                iIndex = 0;

                for (int i = 1; i < uiCombinedArray.Length; i += 2)
                {
                    uiCombinedArray[i] = uiUlArray[iIndex];
                    iIndex++;
                }

                // The largest value across both series becomes the top of the Y axis, so the
                // busiest slot reaches the full 190-row bar height.
                uint uiMax = 0;

                for (int i = 0; i <= uiCombinedArray.Length - 1; i++)
                {
                    if (uiCombinedArray[i] > uiMax)
                    {
                        uiMax = uiCombinedArray[i];
                    }
                }

                int iYAxisMax = (int)uiMax;

                Bitmap objCanvasMap = new Bitmap(iChartWidth, iChartHeight);
                Graphics chartGraphics = Graphics.FromImage(objCanvasMap);
                chartGraphics.Clear(Color.WhiteSmoke);

                Rectangle rectangle = new Rectangle(0, 0, iChartWidth, iChartHeight);

                // The gradient runs vertically; it is flipped upside down together with the bars
                // below.
                LinearGradientBrush _LinearGradientBrush = new LinearGradientBrush(rectangle, ColorTranslator.FromHtml("#eff4fd"),
                    Color.WhiteSmoke, 90);
                chartGraphics.FillRectangle(_LinearGradientBrush, rectangle);

                // Grid lines are drawn before the bars so bars paint over them.
                BuildScaleBars(iChartWidth, iChartHeight, chartGraphics);
                BuildBars(iChartWidth, iChartMaxBarHeight, chartGraphics, uiCombinedArray, iYAxisMax);

                // Rotating 180 degrees and then flipping X amounts to a vertical flip. Bars drawn
                // downward from row 0 therefore end up standing on the bottom edge.
                objCanvasMap.RotateFlip(RotateFlipType.Rotate180FlipX);

                // The 70/50 offsets leave room on the left for the Y scale and axis title and on
                // top for the legend; the canvas is 100 pixels larger each way.
                const int iOffsetX = 70;
                const int iOffsetY = 50;

                int iChartCanvasWidth = iChartWidth + 100;
                int iChartCanvasHeight = iChartHeight + 100;

                Bitmap objChartMap = new Bitmap(iChartCanvasWidth, iChartCanvasHeight);
                Graphics objChartGraphics = Graphics.FromImage(objChartMap);
                objChartGraphics.Clear(ColorTranslator.FromHtml("#f9f9f9"));

                objChartGraphics.DrawImage(objCanvasMap, iOffsetX, iOffsetY);

                Pen objPen = new Pen(Color.Black);

                // Black frame around the plotted area, then a light grey frame around the whole
                // canvas.
                objChartGraphics.DrawRectangle(objPen, iOffsetX, iOffsetY, iChartWidth - 1, iChartHeight);

                objPen = new Pen(ColorTranslator.FromHtml("#c0c0c0"));

                objChartGraphics.DrawRectangle(objPen, 0, 0, iChartCanvasWidth - 1, iChartCanvasHeight - 1);

                // Scale numbers and the legend go on the unflipped canvas, so their text reads the
                // right way up.
                WriteScaleNumbers(iChartHeight, iChartMaxBarHeight, iChartCanvasWidth, iChartCanvasHeight, iYAxisMax,
                    iOffsetX, iOffsetY, objChartGraphics);

                DrawLegend(objChartGraphics, iChartWidth, iOffsetX);

                MemoryStream objOutput = new MemoryStream();
                context.Response.ContentType = "image/png";

                // The 676x300 canvas is scaled through GetResizedImage to 446x198 before encoding.
                Bitmap objResized=GetResizedImage(objChartMap, new Rectangle(0, 0, iChartCanvasWidth, iChartCanvasHeight), 446, 198);
                // Encoding goes into a MemoryStream first because the GDI+ PNG encoder needs a
                // seekable stream; the bytes are then copied to the response.
                objResized.Save(objOutput, ImageFormat.Png);
                objOutput.WriteTo(context.Response.OutputStream);

                objResized.Dispose();
                objCanvasMap.Dispose();
                objChartMap.Dispose();
                chartGraphics.Dispose();
                objChartGraphics.Dispose();
                objOutput.Close();
                objOutput.Dispose();
            }
            catch (Exception objEx)
            {
                // Errors are only logged; the caller sees a response with the PNG content type but
                // possibly no image data.
                DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the gray scale bars behind the main chart lines/rectangles
        /// </summary>
        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {
            // Loop index i runs over 0..575; a line is drawn when i+1 is a multiple of 12, at x =
            // 2i+1.
            try
            {
                for (int i = 0; i <= p_iChartWidth - 1; i++)
                {
                    if ((i + 1) % 12 == 0)
                    {
                        // For i = 11, 23, 35 ... x is 23, 47, 71 ..., one line every 24 pixels,
                        // i.e. every 12 slots or one hour. Values of i above 287 give x beyond the
                        // 576-pixel bitmap, so nothing shows there.
                        p_Graphics.FillRectangle(Brushes.LightGray, i * 2 + 1, 0, 1, p_iChartHeight);
                    }
                }
            }
            catch (Exception objEx)
            {
                DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the main chart lines/rectangles
        /// </summary>
        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, int p_iYAxisMax)
        {
            try
            {
                int iCounter = 0;

                // Splits the interleaved array back into per-slot download and upload values; even
                // indexes are download and odd ones upload.
                uint[] arrDl = new uint[288];
                uint[] arrUl = new uint[288];

                bool bToggle = true;
                int iDl = 0, iUl = 0;

                for (int i = 0; i <= p_DataArray.Length - 1; i++)
                {
                    if (bToggle)
                    {
                        arrDl[iDl] = p_DataArray[i];
                        bToggle = false;
                        iDl++;
                    }
                    else
                    {
                        arrUl[iUl] = p_DataArray[i];
                        bToggle = true;
                        iUl++;
                    }
                }

                // Steps 2 pixels at a time, giving 288 columns, one per slot, with iCounter as the
                // slot index.
                for (int i = 0; i <= p_iChartWidth - 1; i += 2)
                {
                    try
                    {
                        // The taller series is drawn first and the shorter one over it, so both
                        // colours stay visible in the same column.
                        if (arrDl[iCounter] >= arrUl[iCounter])
                        {

                            uint uiColorRectHeight = arrDl[iCounter];
                            if (uiColorRectHeight != 0)
                            {
                                // Height = value / (yMax / 190). Example: yMax 380000 and value
                                // 100000 give a divisor of 2000 and a height of 50 rows. Zero
                                // values are skipped before this point, so a zero yMax never
                                // reaches the division.
                                decimal decDecrement = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal decRectHeight = uiColorRectHeight / decDecrement;
                                int iRectHeight = (int)Math.Round(decRectHeight, 0);

                                // Non-zero traffic that rounds to 0 rows is raised to 1 row so it
                                // stays visible. Example: 500 / 2000 = 0.25 gives 1 row.
                                if ((decRectHeight > 0) && (iRectHeight == 0))
                                {
                                    iRectHeight += 1;
                                }

                                // The 2-pixel-wide strip is coloured from row 0 down to the bar
                                // height, and the rest stays transparent so earlier drawing shows
                                // through.
                                Bitmap canvasMap = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iRectHeight; j++)
                                {
                                    canvasMap.SetPixel(0, j, ColorTranslator.FromHtml("#00CC00"));
                                    canvasMap.SetPixel(1, j, ColorTranslator.FromHtml("#00CC00"));
                                }

                                p_Graphics.DrawImage(canvasMap, i, 0);
                                canvasMap.Dispose();
                            }

                            // Upload (blue) is painted over the taller download (green) bar in the
                            // same column.
                            uiColorRectHeight = arrUl[iCounter];
                            if (uiColorRectHeight != 0)
                            {
                                decimal decDecrement = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal decRectHeight = uiColorRectHeight / decDecrement;
                                int iRectHeight = (int)Math.Round(decRectHeight, 0);

                                if ((decRectHeight > 0) && (iRectHeight == 0))
                                {
                                    iRectHeight += 1;
                                }

                                Bitmap canvasMap = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iRectHeight; j++)
                                {
                                    canvasMap.SetPixel(0, j, ColorTranslator.FromHtml("#0000FF"));
                                    canvasMap.SetPixel(1, j, ColorTranslator.FromHtml("#0000FF"));
                                }

                                p_Graphics.DrawImage(canvasMap, i, 0);
                                canvasMap.Dispose();
                            }
                        }
                        else
                        {
                            // Upload is taller here, so blue is drawn first and green download
                            // over it.
                            uint uiColorRectHeight = arrUl[iCounter];
                            if (uiColorRectHeight != 0)
                            {
                                decimal decDecrement = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal decRectHeight = uiColorRectHeight / decDecrement;
                                int iRectHeight = (int)Math.Round(decRectHeight, 0);

                                if ((decRectHeight > 0) && (iRectHeight == 0))
                                {
                                    iRectHeight += 1;
                                }

                                Bitmap canvasMap = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iRectHeight; j++)
                                {
                                    canvasMap.SetPixel(0, j, ColorTranslator.FromHtml("#0000FF"));
                                    canvasMap.SetPixel(1, j, ColorTranslator.FromHtml("#0000FF"));
                                }

                                p_Graphics.DrawImage(canvasMap, i, 0);
                                canvasMap.Dispose();
                            }

                            uiColorRectHeight = arrDl[iCounter];
                            if (uiColorRectHeight != 0)
                            {
                                decimal decDecrement = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;
                                decimal decRectHeight = uiColorRectHeight / decDecrement;
                                int iRectHeight = (int)Math.Round(decRectHeight, 0);

                                if ((decRectHeight > 0) && (iRectHeight == 0))
                                {
                                    iRectHeight += 1;
                                }

                                Bitmap canvasMap = new Bitmap(2, p_iChartMaxBarHeight);

                                for (int j = 0; j < iRectHeight; j++)
                                {
                                    canvasMap.SetPixel(0, j, ColorTranslator.FromHtml("#00CC00"));
                                    canvasMap.SetPixel(1, j, ColorTranslator.FromHtml("#00CC00"));
                                }

                                p_Graphics.DrawImage(canvasMap, i, 0);
                                canvasMap.Dispose();
                            }
                        }

                        iCounter++;
                    }
                    catch (Exception objEx)
                    {
                        // An error in one column is logged and the loop goes on to the next
                        // column.
                        DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception objEx)
            {
                DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the gray scale numbers
        /// </summary>
        private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax,
             int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                // Hour labels every 72 pixels (36 slots, 3 hours), shifted left by 7 pixels for
                // one digit and 10 for two so they sit near their tick.
                Font font = new Font("Courier", 8);
                int iOffsetY = p_iOffsetY + p_iChartHeight + 2;
                p_Graphics.DrawString("0", font, Brushes.Black, p_iOffsetX - 7, iOffsetY);
                p_Graphics.DrawString("3", font, Brushes.Black, p_iOffsetX + 72 - 7, iOffsetY);
                p_Graphics.DrawString("6", font, Brushes.Black, p_iOffsetX + 144 - 7, iOffsetY);
                p_Graphics.DrawString("9", font, Brushes.Black, p_iOffsetX + 216 - 7, iOffsetY);
                p_Graphics.DrawString("12", font, Brushes.Black, p_iOffsetX + 288 - 10, iOffsetY);
                p_Graphics.DrawString("15", font, Brushes.Black, p_iOffsetX + 360 - 10, iOffsetY);
                p_Graphics.DrawString("18", font, Brushes.Black, p_iOffsetX + 432 - 10, iOffsetY);
                p_Graphics.DrawString("21", font, Brushes.Black, p_iOffsetX + 504 - 10, iOffsetY);
                p_Graphics.DrawString("24", font, Brushes.Black, p_iOffsetX + 576 - 10, iOffsetY);

                // The "Time of Day" title is centred across the full canvas width in a band 20
                // pixels below the chart.
                Rectangle rectangle = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                Font fontFont = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", fontFont, Brushes.Black, rectangle, stringFormat);

                Pen pen1 = new Pen(Color.Black);

                // The top tick sits 10 rows below the chart's top edge, where a full-height bar
                // ends after the flip.
                int iLineY = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(pen1, p_iOffsetX - 5, iLineY, p_iOffsetX, iLineY);
                // Shows yMax in megabytes with three decimals. Example: 3145728 bytes shows as
                // 3.000.
                decimal decMBPerUnitTime = (decimal)p_iYAxisMax / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", decMBPerUnitTime), font, Brushes.Black, p_iOffsetX - 40, iLineY - 7);

                // The middle tick is 95 rows above the bottom and is labelled with half of yMax.
                iLineY = p_iOffsetY + p_iChartMaxBarHeight / 2 + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(pen1, p_iOffsetX - 5, iLineY, p_iOffsetX, iLineY);
                decimal decValue = (decimal)p_iYAxisMax / 2;
                decMBPerUnitTime = decValue / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", decMBPerUnitTime), font, Brushes.Black, p_iOffsetX - 40, iLineY - 7);

                // After translating to the bottom-left and rotating -90 degrees, the 300-wide
                // rectangle runs up the left edge, so the title is centred vertically and reads
                // bottom to top.
                rectangle = new Rectangle(0, 0, p_iCanvasHeight, 20);
                stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);
                p_Graphics.DrawString("Traffic (MB / 5min)", fontFont, Brushes.Black, rectangle, stringFormat);
                // The transform is reset so DrawLegend, called afterwards, draws unrotated.
                p_Graphics.ResetTransform();
            }
            catch (Exception objEx)
            {
                DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Draws the legend
        /// </summary>
        private void DrawLegend(Graphics p_Graphics, int p_iChartWidth, int p_iOffsetX)
        {
            try
            {
                Font fontLabel = new Font("Verdana", 10, FontStyle.Bold);
                // The legend splits the space above the chart into two halves, labelled in the
                // same green and blue as the bars.
                Rectangle rectangle = new Rectangle(p_iOffsetX, 17, p_iChartWidth / 2, 20);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                SolidBrush brush = new SolidBrush(ColorTranslator.FromHtml("#00CC00"));
                p_Graphics.DrawString("Download Traffic", fontLabel, brush, rectangle, stringFormat);

                rectangle = new Rectangle(p_iChartWidth / 2 + p_iOffsetX, 17, p_iChartWidth / 2, 20);
                brush = new SolidBrush(ColorTranslator.FromHtml("#0000FF"));
                p_Graphics.DrawString("Upload Traffic", fontLabel, brush, rectangle, stringFormat);
            }
            catch (Exception objEx)
            {
                DebugHelper.LogError(objEx, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion
    }
}
