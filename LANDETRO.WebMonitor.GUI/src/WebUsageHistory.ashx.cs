/*
 * Draws the day's hits chart as a PNG from a 288-element uint array held in session under
 * "UsersHistoryDailyHits". DrawChart takes the largest value as the top of the vertical scale,
 * fills a 576 by 200 canvas with a gradient and hourly gray lines, draws one 2-pixel bar per
 * element shaded from the palette, then flips it so bars rise from the bottom. That canvas is
 * pasted onto a larger backing image with borders, axis numbers, titles and a legend, and the
 * result of GetResizedImage is what gets encoded and sent. Helpers log their own exceptions and
 * drawing carries on, while an exception in DrawChart itself ends the request without an image.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Drawing;
using System.Timers;
using System.Drawing.Drawing2D;

using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class WebUsageChart : GeneralChart, IHttpHandler, System.Web.SessionState.IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            DrawChart(context);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private void DrawChart(HttpContext context)
        {
            try
            {
                uint[] uDailyHits = (uint[])context.Session["UsersHistoryDailyHits"];

                //calculate highest data point(regardless of indec of 0-1000) this is used to calculate the scale of the chart!
                //this will ensure that the high value is always at the top if the chart and the chart does not go off the page
                uint iTempHigh = 0;
                // Reads exactly indices 0 to 287, so a shorter array throws here and the outer
                // catch ends the request; the maximum becomes the Y-axis top, so the tallest bar
                // always reaches 190 pixels.
                for (int i = 0; i <= 287; i++)
                {
                    if (uDailyHits[i] > iTempHigh)
                        iTempHigh = uDailyHits[i];
                }

                //CHART DIMENSIONS
                int iCanvasWidth = 576;//12 buckets per hour * 24 = 288 buckets(bars in chart)
                int iCanvasHeight = 200;
                // Bars use 190 of the 200 rows, leaving 10 pixels of headroom at the top after the
                // flip, and WriteScaleNumbers puts its top tick on that same line.
                int iChartMaxBarHeight = 190;
                int iYAxisMax = (int)iTempHigh;

                //create bitmap for chart itself 
                Bitmap oChartCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);
                Graphics oChartGraphics = Graphics.FromImage(oChartCanvas);
                oChartGraphics.Clear(Color.WhiteSmoke);
                Rectangle oRectangleFront = new Rectangle(0, 0, iCanvasWidth, iCanvasHeight);
                // At 90 degrees the brush runs from #eff4fd at the top to WhiteSmoke at the
                // bottom; the later flip reverses this, so #eff4fd ends up along the bottom.
                LinearGradientBrush oGradient = new LinearGradientBrush(oRectangleFront, System.Drawing.ColorTranslator.FromHtml("#eff4fd"), Color.WhiteSmoke, 90);
                oChartGraphics.FillRectangle(oGradient, oRectangleFront);
                // Grid lines go down before the bars so the bars cover them, and both must precede
                // RotateFlip so they are mirrored together.
                BuildScaleBars(iCanvasWidth, iCanvasHeight, oChartGraphics);
                Color[] oColours = GetColourArray();
                BuildBars(iCanvasWidth, iChartMaxBarHeight, oChartGraphics, uDailyHits, oColours, iYAxisMax);
                oChartCanvas.RotateFlip(RotateFlipType.Rotate180FlipX);

                //create second bitmap to be used as the backing for the chart
                int iOffsetCanvasX = iCanvasWidth + 100;
                int iOffsetCanvasY = iCanvasHeight + 110;
                Bitmap oChartOffsetCanvas = new Bitmap(iOffsetCanvasX, iOffsetCanvasY);
                Graphics oOffsetChartGraphics = Graphics.FromImage(oChartOffsetCanvas);
                oOffsetChartGraphics.Clear(ColorTranslator.FromHtml("#f9f9f9"));
                int iOffsetX = 70;
                int iOffsetY = 60;
                oOffsetChartGraphics.DrawImage(oChartCanvas, iOffsetX, iOffsetY);//paste chart canvas onto offset image
                Pen oPenBlack = new Pen(Color.Black);
                //draw rectangle around chart
                oOffsetChartGraphics.DrawRectangle(oPenBlack, iOffsetX, iOffsetY, iCanvasWidth - 1, iCanvasHeight);
                oPenBlack = new Pen(ColorTranslator.FromHtml("#c0c0c0"));
                //draw outside border for chart
                oOffsetChartGraphics.DrawRectangle(oPenBlack, 0, 0, iOffsetCanvasX - 1, iOffsetCanvasY - 1);

                WriteScaleNumbers(iCanvasHeight, iChartMaxBarHeight, iOffsetCanvasX, iOffsetCanvasY, iYAxisMax, iOffsetX, iOffsetY, oOffsetChartGraphics);

                //get legend
                int iLegendWidth = 290;
                Bitmap oLegend = WebUsageChart.GetWebUsageChartLegend(iLegendWidth, 25, Color.WhiteSmoke);
                // Centred over the chart: 576/2 - 290/2 + 70 = 213, placed 20 pixels from the top
                // in the margin above the chart.
                oOffsetChartGraphics.DrawImageUnscaled(oLegend, (iCanvasWidth / 2) - (iLegendWidth / 2) + iOffsetX, 20);//add 70 as it orientates from top left x=seventy

                //draw the chart to the response stream and turn it into a .PNG
                System.IO.MemoryStream oStream = new System.IO.MemoryStream();
                context.Response.ContentType = "image/png";
                //To resize image in order to export it
                Bitmap oChartOffsetResized = GetResizedImage(oChartOffsetCanvas, new Rectangle(0, 0, iOffsetCanvasX, iOffsetCanvasY), 446, 198);
                oChartOffsetResized.Save(oStream, System.Drawing.Imaging.ImageFormat.Png);
                oStream.WriteTo(context.Response.OutputStream);

                //cleanup
                oChartOffsetResized.Dispose();
                oChartCanvas.Dispose();
                oChartOffsetCanvas.Dispose();
                oChartGraphics.Dispose();
                oOffsetChartGraphics.Dispose();
                oStream.Close();
                oStream.Dispose();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
        {
            try
            {
                // i runs from 0 to 575, but lines go at x = 2i + 1 for i = 11, 23, ..., giving x =
                // 23, 47, ..., 575, one every 24 pixels (12 two-pixel bars); for i above 287, x is
                // past the canvas and nothing shows.
                for (int i = 0; i <= p_iChartWidth - 1; i++)
                {
                    if ((i + 1) % 12 == 0)
                    {
                        p_Graphics.FillRectangle(Brushes.LightGray, (i * 2) + 1, 0, 1, p_iChartHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, Color[] p_ColourArray, int p_iYAxisMax)
        {
            try
            {
                int iDataArrayIndexPos = 0;
                // i steps by 2 across the 576 columns, so there are 288 passes, with
                // iDataArrayIndexPos advancing one element per bar.
                for (int i = 0; i <= p_iChartWidth - 1; i += 2)
                {
                    try
                    {
                        uint p_uDataPoint = p_DataArray[iDataArrayIndexPos];
                        if (p_uDataPoint != 0)
                        {
                            // Scale is data units per pixel: with a maximum of 380 the scale is 2,
                            // a value of 100 becomes 50 pixels and the maximum itself becomes
                            // exactly 190; the division only runs for nonzero points, which cannot
                            // occur when the maximum is 0.
                            decimal p_dScale = p_iYAxisMax / (decimal)p_iChartMaxBarHeight;

                            //scale the chart, round up so value shows at least 1 pixel
                            decimal dHeightPixels = p_uDataPoint / p_dScale;
                            // Decimal Math.Round rounds halves to even, so 0.5 becomes 0, and the
                            // check below lifts any nonzero value to at least 1 pixel.
                            int height = (int)Math.Round(dHeightPixels, 0);

                            if (dHeightPixels > 0 && height == 0)
                            {
                                height = height + 1;
                            }

                            // Each bar is its own 2-pixel-wide bitmap, coloured row by row and
                            // then drawn at x = i, y = 0.
                            Bitmap oRectangle = new Bitmap(2, p_iChartMaxBarHeight);
                            for (int j = 0; j < height; j++)
                            {
                                // Row j takes the colour for the value it stands for, j times the
                                // scale: with scale 2, row 50 uses palette entry 100, so every bar
                                // shades upward through the same palette; indices past 999 use the
                                // last colour.
                                int iTryGetColour = (int)Math.Round((decimal)j * p_dScale, 0);
                                if (iTryGetColour > 999)
                                {
                                    oRectangle.SetPixel(0, j, p_ColourArray[999]);
                                    oRectangle.SetPixel(1, j, p_ColourArray[999]);
                                }
                                else
                                {
                                    oRectangle.SetPixel(0, j, p_ColourArray[iTryGetColour]);
                                    oRectangle.SetPixel(1, j, p_ColourArray[iTryGetColour]);
                                }
                            }
                            p_Graphics.DrawImage(oRectangle, i, 0);
                            oRectangle.Dispose();
                        }
                        iDataArrayIndexPos++;
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
        {
            try
            {
                //styling
                Font oNumbersFont = new Font("Courier", 8);
                // X labels sit 2 pixels below the chart, one every 72 pixels (36 bars, three hours
                // at 12 bars per hour); single digits shift 7 pixels left and two digits 10 so
                // they sit centred.
                int iXAxisNumberY = p_iOffsetY + p_iChartHeight + 2;
                p_Graphics.DrawString("0", oNumbersFont, Brushes.Black, p_iOffsetX - 7, iXAxisNumberY);
                p_Graphics.DrawString("3", oNumbersFont, Brushes.Black, p_iOffsetX + 72 - 7, iXAxisNumberY);
                p_Graphics.DrawString("6", oNumbersFont, Brushes.Black, p_iOffsetX + 144 - 7, iXAxisNumberY);
                p_Graphics.DrawString("9", oNumbersFont, Brushes.Black, p_iOffsetX + 216 - 7, iXAxisNumberY);
                p_Graphics.DrawString("12", oNumbersFont, Brushes.Black, p_iOffsetX + 288 - 10, iXAxisNumberY);
                p_Graphics.DrawString("15", oNumbersFont, Brushes.Black, p_iOffsetX + 360 - 10, iXAxisNumberY);
                p_Graphics.DrawString("18", oNumbersFont, Brushes.Black, p_iOffsetX + 432 - 10, iXAxisNumberY);
                p_Graphics.DrawString("21", oNumbersFont, Brushes.Black, p_iOffsetX + 504 - 10, iXAxisNumberY);
                p_Graphics.DrawString("24", oNumbersFont, Brushes.Black, p_iOffsetX + 576 - 10, iXAxisNumberY);

                //write "time of day"
                Rectangle oTimeOfDayRect = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
                StringFormat oTimeOfDayFormat = new StringFormat();
                oTimeOfDayFormat.Alignment = StringAlignment.Center;
                oTimeOfDayFormat.LineAlignment = StringAlignment.Center;
                Font oFontLargeBold = new Font("Verdana", 10, FontStyle.Bold);
                p_Graphics.DrawString("Time of Day", oFontLargeBold, Brushes.Black, oTimeOfDayRect, oTimeOfDayFormat);

                //write Y-Axis
                Pen oPenRed = new Pen(System.Drawing.Color.Black);

                // The top tick is at offsetY + 10, the row a full-height bar reaches after the
                // flip; the middle tick is 95 rows lower and is labelled with half the maximum.
                int iYAxisLine = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(oPenRed, p_iOffsetX - 5, iYAxisLine, p_iOffsetX, iYAxisLine);
                p_Graphics.DrawString(p_iYAxisMax.ToString(), oNumbersFont, Brushes.Black, p_iOffsetX - 40, iYAxisLine - 7);

                iYAxisLine = p_iOffsetY + (p_iChartMaxBarHeight / 2) + (p_iChartHeight - p_iChartMaxBarHeight);
                p_Graphics.DrawLine(oPenRed, p_iOffsetX - 5, iYAxisLine, p_iOffsetX, iYAxisLine);
                // p_iYAxisMax / 2 is integer division done before the decimal conversion, so a
                // maximum of 7 is labelled 3.
                decimal dTemp = p_iYAxisMax / 2;
                p_Graphics.DrawString(dTemp.ToString(), oNumbersFont, Brushes.Black, p_iOffsetX - 40, iYAxisLine - 7);

                //write Y-Axis title
                oTimeOfDayRect = new Rectangle(0, 0, p_iCanvasHeight, 20);
                oTimeOfDayFormat = new StringFormat();
                oTimeOfDayFormat.Alignment = StringAlignment.Center;
                oTimeOfDayFormat.LineAlignment = StringAlignment.Center;
                p_Graphics.TranslateTransform(5, p_iCanvasHeight);
                p_Graphics.RotateTransform(-90);
                p_Graphics.DrawString("Hits/5min", oFontLargeBold, Brushes.Black, oTimeOfDayRect, oTimeOfDayFormat);
                // The reset is needed because DrawChart draws the legend on this same Graphics
                // afterwards, and it must not be rotated.
                p_Graphics.ResetTransform();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private Color[] GetColourArray()
        {
            // Holds one colour per value from 0 to 999, sampled from a 1000 by 1 legend bar; if
            // that fails, the entries stay default(Color).
            Color[] tempArray = new Color[1000];
            try
            {
                Bitmap oLegend = WebUsageChart.GetWebUsageChartLegendBar(1000, 1);
                for (int i = 0; i < 1000; i++)
                {
                    tempArray[i] = oLegend.GetPixel(i, 0);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return tempArray;
        }
    }
}
