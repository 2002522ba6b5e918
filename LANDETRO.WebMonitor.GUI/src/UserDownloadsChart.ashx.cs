/*
 * Renders a PNG bar chart of one day of traffic for an ASP.NET request. DrawChart reads a
 * 576-entry uint array from session state and takes its largest value as the shared Y scale. It
 * then draws onto a 576 by 200 chart bitmap: BuildScaleBars and BuildBars paint gridlines and two
 * interleaved series top-down, and the bitmap is then flipped vertically so bars rise from the
 * bottom. The chart is placed on a larger canvas, where WriteScaleNumbers and DrawLegend add axis
 * labels and a colour key, and the canvas goes through the inherited GetResizedImage before being
 * written to the response. Every method catches and logs its own exceptions instead of passing
 * them on.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Drawing;
using System.Web.Services;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Serves requests directly as an IHttpHandler, and the IReadOnlySessionState marker gives it
    /// read access to context.Session without taking the session's write lock.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class UserDownloadsChart : GeneralChart, IHttpHandler, IReadOnlySessionState
    {
        /// <summary>
        /// This function draws the Downloaded data chart
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
        }

        /// <summary>
        /// This member overrides the default, so ASP.NET
        /// cannot cache the Generic Handler for sessions
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for every request
                // instead of reusing one.
                return false;
            }
        }

        /// <summary>
        /// This function draws the chart for Internet Downloaded data
        /// </summary>
        /// <param name="context">context</param>
        private void DrawChart(HttpContext context)
        {
            try
            {
                // Expected to hold 576 values, which BuildBars splits into two 288-entry series by
                // even and odd index; if the session entry is missing the cast yields null, the
                // first index below throws, and the catch at the end logs it.
                uint[] DataArray = (uint[])context.Session["UsersHistoryDailyDownloads"];

                uint iMaxYValue = 0;
                // The maximum is taken across both series together so the two kinds of bars share
                // one scale; e.g. values 0, 300, 1200, 50 give 1200, the value a full 190-pixel
                // bar stands for.
                for (int i = 0; i <= 576 - 1; i++)
                {
                    if (DataArray[i] > iMaxYValue)
                    {
                        iMaxYValue = DataArray[i];
                    }
                }

                #region Building Chart
                // Constants for Chart size definition
                int iChartWidth = Convert.ToInt32(576);
                int iChartHeight = 200;
                // Bars may use at most 190 of the 200 rows, leaving 10 pixels of headroom that
                // WriteScaleNumbers uses to place its top tick.
                int iChartMaxBarHeight = iChartHeight - 10;

                int iChartYAxisMax = (int)iMaxYValue;

                // Building empty Bitmap
                Bitmap bmOutput = new Bitmap(iChartWidth, iChartHeight);

                // Putting background
                Graphics gr = Graphics.FromImage(bmOutput);
                gr.Clear(Color.WhiteSmoke);

                Rectangle rect = new Rectangle(0, 0, iChartWidth, iChartHeight);
                LinearGradientBrush linearBrush = new LinearGradientBrush(rect, ColorTranslator.FromHtml("#eff4fd"), Color.WhiteSmoke, 90.0f);
                // The gradient and all bars are drawn from row 0 downward, and the Rotate180FlipX
                // applied after the bars is a vertical mirror, which moves bar bases to the bottom
                // edge and puts the #eff4fd end of this top-to-bottom gradient at the bottom.
                gr.FillRectangle(linearBrush, rect);

                // Building scale bars
                BuildScaleBars(iChartWidth, iChartHeight, gr);

                // Building bars
                BuildBars(iChartWidth, iChartMaxBarHeight, gr, DataArray, iChartYAxisMax);

                // Rotating the chart
                bmOutput.RotateFlip(RotateFlipType.Rotate180FlipX);

                // Building output canvas
                int iCanvasWidth = iChartWidth + 100;
                // The canvas adds 100 pixels each way, giving 676 by 300, to leave room for the
                // labels, titles and legend drawn around the chart.
                int iCanvasHeight = iChartHeight + 100;
                Bitmap bmCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);

                // Working on canvas

                Graphics grCanvas = Graphics.FromImage(bmCanvas);
                grCanvas.Clear(ColorTranslator.FromHtml("#f9f9f9"));

                // Putting chart in canvas
                int iChartOffsetX = 70;
                // The 70-pixel left margin holds the Y tick values drawn from offsetX - 40, and
                // the 50-pixel top margin holds the legend drawn at y = 17; the chart then ends at
                // y = 250, just above the X labels at 252.
                int iChartOffsetY = 50;
                grCanvas.DrawImage(bmOutput, iChartOffsetX, iChartOffsetY);

                // Drawing frames on Canvas
                Pen pen = new Pen(Color.Black);
                // Width is reduced by one so the right edge lands on the chart's last column (x =
                // 645), while the full height puts the bottom line at y = 250, one row below the
                // chart.
                grCanvas.DrawRectangle(pen, iChartOffsetX, iChartOffsetY, iChartWidth - 1, iChartHeight);

                pen = new Pen(ColorTranslator.FromHtml("#c0c0c0"));
                grCanvas.DrawRectangle(pen, 0, 0, iCanvasWidth - 1, iCanvasHeight - 1);

                // Drawing scales
                WriteScaleNumbers(iChartHeight,
                                        iChartMaxBarHeight,
                                        iCanvasWidth, iCanvasHeight,
                                        iChartYAxisMax,
                                        iChartOffsetX,
                                        iChartOffsetY,
                                        grCanvas);

                // Drawing Legend
                DrawLegend(grCanvas, iChartWidth, iChartOffsetX);

                // Chart and Canvas are ready. Getting image to memory steram...
                MemoryStream ms = new MemoryStream();
                // The content type is set before any bytes reach the output stream.
                context.Response.ContentType = "image/png";

                Bitmap bmTemp;
                // The whole 676 by 300 canvas is passed to the inherited GetResizedImage along
                // with 446 and 198, and only the bitmap it returns is encoded.
                bmTemp = GetResizedImage(bmCanvas, new Rectangle(0, 0, iCanvasWidth, iCanvasHeight), 446, 198);
                // Encoding goes to a MemoryStream first because the GDI+ PNG encoder needs a
                // seekable stream, which the response output stream is not; WriteTo then copies
                // the finished bytes.
                bmTemp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                ms.WriteTo(context.Response.OutputStream);

                bmTemp.Dispose();

                // Disposing chart and canvas
                bmOutput.Dispose();
                bmCanvas.Dispose();

                gr.Dispose();
                grCanvas.Dispose();

                // Disposing Memory stream
                ms.Close();
                ms.Dispose();
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure above, including a missing session entry, is logged here and not
                // rethrown, so the response carries no image data when it happens before WriteTo.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Drawing background scale lines to the Chart
        /// </summary>
        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {
            try
            {
                // Only i = 11, 23, 35 and so on qualify, giving lines at x = 2i + 1 = 23, 47, 71,
                // one every 24 pixels (12 two-pixel data columns); once i passes 287 the x
                // positions lie outside the 576-pixel bitmap and draw nothing visible.
                for (int i = 0; i <= p_iChartWidth - 1; i++)
                {
                    // Setting grid 4 hours
                    if ((i + 1) % 12 == 0)
                    {
                        // Each gridline is one pixel wide and spans the full chart height, and
                        // because it is drawn before BuildBars, bars paint over it.
                        p_Graphics.FillRectangle(Brushes.LightGray, i * 2 + 1, 0, 1, p_iChartHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Drawing bars to the Chart
        /// </summary>
        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, int p_iYAxisMax)
        {
            try
            {
                // Index into the two split series; it advances once per two-pixel column, so 288
                // columns consume all 288 pairs.
                int iCurentDataArrayItem = 0;

                // Even input indices fill DataArrayMB and odd ones fill DataArrayKB; a 576-entry
                // input fills each exactly, while a longer one runs past these 288-entry arrays
                // and ends in the outer catch with no bars drawn.
                uint[] DataArrayMB = new uint[288];
                uint[] DataArrayKB = new uint[288];

                // bLoadKB flips on every iteration to alternate the destination, and iKB and iMB
                // count the entries written to DataArrayMB and DataArrayKB respectively.
                bool bLoadKB = true;
                int iKB = 0;
                int iMB = 0;
                for (int i = 0; i <= p_DataArray.Length - 1; i++)
                {
                    // Load KB
                    if (bLoadKB)
                    {
                        DataArrayMB[iKB] = p_DataArray[i];
                        bLoadKB = false;
                        iKB++;
                    }
                    else // Load MB
                    {
                        DataArrayKB[iMB] = p_DataArray[i];
                        bLoadKB = true;
                        iMB++;
                    }
                }

                // Start loop for drawing chart bars
                for (int i = 0; i <= p_iChartWidth - 1; i += 2)
                {
                    // The loop over x = 0, 2, ..., 574 gives one two-pixel column per data pair.
                    try
                    {
                        // The larger of the two values is drawn first and the smaller over it, so
                        // both stay visible in one column; green (#00CC00) is the even-index
                        // series and blue (#0000FF) the odd one, matching the colours in
                        // DrawLegend, and a tie draws green first.
                        if (DataArrayMB[iCurentDataArrayItem] >= DataArrayKB[iCurentDataArrayItem])
                        {
                            // FOR MB
                            uint iCurrentYVal;
                            // draw bar for MB
                            iCurrentYVal = DataArrayMB[iCurentDataArrayItem];
                            // A zero value draws nothing, which also avoids dividing by a zero
                            // pixel weight when the whole day's maximum is 0.
                            if (iCurrentYVal != 0)
                            {
                                // Pixel weight is data units per row: with a maximum of 19000 over
                                // 190 rows, each row stands for 100.
                                decimal iPixelWeight = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;

                                decimal iPixelsToCalculate = iCurrentYVal / iPixelWeight;
                                // Math.Round on a decimal rounds halves to even by default: 9250 /
                                // 100 = 92.5 gives 92, while 9350 / 100 = 93.5 gives 94.
                                int iPixels = (int)Math.Round(iPixelsToCalculate, 0);
                                // Any nonzero value gets at least one pixel; e.g. 30 / 100 = 0.3
                                // rounds to 0 and is raised to 1 so small traffic stays visible.
                                if (iPixelsToCalculate > 0 && iPixels == 0)
                                {
                                    iPixels++;
                                }

                                // Drawing 2 pixel width vertical bar for 1 data
                                Bitmap bmBar = new Bitmap(2, p_iChartMaxBarHeight);
                                // Rows 0 to iPixels - 1 are coloured and the rest of the new
                                // 32-bit bitmap stays transparent, so a shorter bar drawn later
                                // leaves the taller one showing beyond it; since the maximum
                                // covers all 576 inputs, iPixels never exceeds the 190 rows.
                                for (int z = 0; z < iPixels; z++)
                                {
                                    bmBar.SetPixel(0, z, ColorTranslator.FromHtml("#00CC00"));
                                    bmBar.SetPixel(1, z, ColorTranslator.FromHtml("#00CC00"));
                                }

                                // Drawn at row 0 because DrawChart flips the chart vertically
                                // afterwards.
                                p_Graphics.DrawImage(bmBar, i, 0);
                                bmBar.Dispose();
                            }

                            // FOR KB
                            iCurrentYVal = DataArrayKB[iCurentDataArrayItem];
                            // Same scaling for the odd-index value, drawn second so it covers the
                            // lower part of the taller or equal green bar.
                            if (iCurrentYVal != 0)
                            {
                                decimal iPixelWeight = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;

                                decimal iPixelsToCalculate = iCurrentYVal / iPixelWeight;
                                int iPixels = (int)Math.Round(iPixelsToCalculate, 0);
                                if (iPixelsToCalculate > 0 && iPixels == 0)
                                {
                                    iPixels++;
                                }

                                // Drawing 2 pixel width vertical bar for 1 data
                                Bitmap bmBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int z = 0; z < iPixels; z++)
                                {
                                    bmBar.SetPixel(0, z, ColorTranslator.FromHtml("#0000FF"));
                                    bmBar.SetPixel(1, z, ColorTranslator.FromHtml("#0000FF"));
                                }

                                p_Graphics.DrawImage(bmBar, i, 0);
                                bmBar.Dispose();
                            }
                        }
                        // MB < KB
                        else
                        {
                            // FOR KB
                            uint iCurrentYVal;
                            // When the odd-index value is larger the order is swapped: blue first,
                            // then green over it.
                            iCurrentYVal = DataArrayKB[iCurentDataArrayItem];
                            if (iCurrentYVal != 0)
                            {
                                decimal iPixelWeight = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;

                                decimal iPixelsToCalculate = iCurrentYVal / iPixelWeight;
                                int iPixels = (int)Math.Round(iPixelsToCalculate, 0);
                                if (iPixelsToCalculate > 0 && iPixels == 0)
                                {
                                    iPixels++;
                                }

                                // Drawing 2 pixel width vertical bar for 1 data
                                Bitmap bmBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int z = 0; z < iPixels; z++)
                                {
                                    bmBar.SetPixel(0, z, ColorTranslator.FromHtml("#0000FF"));
                                    bmBar.SetPixel(1, z, ColorTranslator.FromHtml("#0000FF"));
                                }

                                p_Graphics.DrawImage(bmBar, i, 0);
                                bmBar.Dispose();
                            }

                            // FOR MB
                            iCurrentYVal = DataArrayMB[iCurentDataArrayItem];
                            if (iCurrentYVal != 0)
                            {
                                decimal iPixelWeight = (decimal)p_iYAxisMax / p_iChartMaxBarHeight;

                                decimal iPixelsToCalculate = iCurrentYVal / iPixelWeight;
                                int iPixels = (int)Math.Round(iPixelsToCalculate, 0);
                                if (iPixelsToCalculate > 0 && iPixels == 0)
                                {
                                    iPixels++;
                                }

                                // Drawing 2 pixel width vertical bar for 1 data
                                Bitmap bmBar = new Bitmap(2, p_iChartMaxBarHeight);
                                for (int z = 0; z < iPixels; z++)
                                {
                                    bmBar.SetPixel(0, z, ColorTranslator.FromHtml("#00CC00"));
                                    bmBar.SetPixel(1, z, ColorTranslator.FromHtml("#00CC00"));
                                }

                                p_Graphics.DrawImage(bmBar, i, 0);
                                bmBar.Dispose();
                            }
                        }

                        // Advanced only after both bars of the column have been handled.
                        iCurentDataArrayItem++;
                    }
                    catch (Exception ex)
                    {
                        // A failure while drawing one column is logged here and the loop goes on
                        // with the next x position.
                        DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Drawing scale numbers for Chart
        /// </summary>
        private void WriteScaleNumbers(int p_iChartHeight,
                                            int p_iChartMaxBarHeight,
                                            int p_iCanvasWidth, int p_iCanvasHeight,
                                            int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                Font font = new Font("Courier", 8);

                // X Axis

                // Value 0
                int iCoordinateY = p_iOffsetY + p_iChartHeight + 2;
                // X labels sit 2 pixels below the chart, 72 pixels apart, so 0 to 24 spans the
                // 576-pixel width at 24 pixels per unit, the gridline spacing; one-digit labels
                // shift left 7 pixels and two-digit ones 10 to sit roughly centred.
                p_Graphics.DrawString("0", font, Brushes.Black, p_iOffsetX - 7, iCoordinateY);

                // Value 3am
                p_Graphics.DrawString("3", font, Brushes.Black, p_iOffsetX + (72) - 7, iCoordinateY);

                // Value 6am
                p_Graphics.DrawString("6", font, Brushes.Black, p_iOffsetX + (72 * 2) - 7, iCoordinateY);

                // Value 9am
                p_Graphics.DrawString("9", font, Brushes.Black, p_iOffsetX + (72 * 3) - 7, iCoordinateY);

                // Value 12pm
                p_Graphics.DrawString("12", font, Brushes.Black, p_iOffsetX + (72 * 4) - 10, iCoordinateY);

                // Value 3pm
                p_Graphics.DrawString("15", font, Brushes.Black, p_iOffsetX + (72 * 5) - 10, iCoordinateY);

                // Value 6pm
                p_Graphics.DrawString("18", font, Brushes.Black, p_iOffsetX + (72 * 6) - 10, iCoordinateY);

                // Value 9pm
                p_Graphics.DrawString("21", font, Brushes.Black, p_iOffsetX + (72 * 7) - 10, iCoordinateY);

                // Value 12am
                p_Graphics.DrawString("24", font, Brushes.Black, p_iOffsetX + (72 * 8) - 10, iCoordinateY);

                // Title
                Rectangle rectXAxisNumber = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
                // Centring in a rectangle as wide as the canvas and 20 tall, starting 20 pixels
                // below the chart, places this title in the bottom margin.
                StringFormat xAxisStringFormat = new StringFormat();
                xAxisStringFormat.Alignment = StringAlignment.Center;
                xAxisStringFormat.LineAlignment = StringAlignment.Center;

                Font fontTitle = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", fontTitle, Brushes.Black, rectXAxisNumber, xAxisStringFormat);
                // End X axis

                // Y Axis
                Pen penScale = new Pen(Color.Black);

                // MAX
                int iCoordinateX = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
                // The top tick sits at offsetY + 10 (200 - 190), the row a full 190-pixel bar
                // reaches after the flip.
                p_Graphics.DrawLine(penScale, p_iOffsetX - 5, iCoordinateX, p_iOffsetX, iCoordinateX);
                // The maximum is divided by 1024 twice and shown with three decimals, so 1572864
                // prints as 1.500.
                decimal dValueMB = (decimal)p_iYAxisMax / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", dValueMB), font, Brushes.Black, p_iOffsetX - 40, iCoordinateX - 7);

                // MAX/2
                iCoordinateX = p_iOffsetY + p_iChartMaxBarHeight / 2 + (p_iChartHeight - p_iChartMaxBarHeight);
                // The half tick lies 95 pixels below the top one, at offsetY + 105, where a bar of
                // half the maximum ends.
                p_Graphics.DrawLine(penScale, p_iOffsetX - 5, iCoordinateX, p_iOffsetX, iCoordinateX);

                // Halving in decimal keeps the fraction of an odd maximum, so 3 gives 1.5 before
                // scaling.
                decimal iYValue = (decimal)p_iYAxisMax / 2;
                dValueMB = iYValue / 1024 / 1024;
                p_Graphics.DrawString(string.Format("{0:0.000}", dValueMB), font, Brushes.Black, p_iOffsetX - 40, iCoordinateX - 7);

                // Title
                rectXAxisNumber = new Rectangle(0, 0, p_iCanvasHeight, 20);
                xAxisStringFormat = new StringFormat();
                xAxisStringFormat.Alignment = StringAlignment.Center;
                xAxisStringFormat.LineAlignment = StringAlignment.Center;

                // Translating to the bottom-left corner and rotating by -90 degrees makes the
                // rectangle (0, 0, canvas height, 20) run up the left edge, so the title is
                // centred vertically and reads bottom to top.
                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);

                p_Graphics.DrawString("Traffic (MB / 5min)",
                                            fontTitle, Brushes.Black, rectXAxisNumber, xAxisStringFormat);

                // Resetting is needed because DrawChart passes this same Graphics to DrawLegend
                // next, which expects unrotated coordinates.
                p_Graphics.ResetTransform();
                // End Y Axis
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Splits the chart width into two halves above the plot at y = 17, centring the download
        /// label in the green of the even-index bars on the left and the upload label in the blue
        /// of the odd-index bars on the right.
        /// </summary>
        private void DrawLegend(Graphics p_Graphics, int p_iChartWidth, int p_iOffsetX)
        {
            try
            {
                // Drawing download legend
                Font font = new Font("Verdana", 10, FontStyle.Bold);
                Rectangle rectangle = new Rectangle(p_iOffsetX, 17, p_iChartWidth / 2, 20);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                SolidBrush brush = new SolidBrush(ColorTranslator.FromHtml("#00CC00"));
                p_Graphics.DrawString("Download Traffic", font, brush, rectangle, format);

                // Drawing upload legend
                rectangle = new Rectangle((p_iChartWidth / 2) + p_iOffsetX, 17, p_iChartWidth / 2, 20);

                brush = new SolidBrush(ColorTranslator.FromHtml("#0000FF"));
                p_Graphics.DrawString("Upload Traffic", font, brush, rectangle, format);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
