/*
 * Renders a 288 by 15 pixel PNG strip of one entry's day of usage, read from a SortedList of uint
 * arrays kept in session under "InlineChart" and picked by the request's ID parameter.
 * ProcessRequest hands each request to DrawChart. DrawChart clears the canvas, draws a light gray
 * line every 12 columns, paints one column per array element coloured from the 1000-entry palette
 * built by GetColourArray, flips the bitmap vertically so bars grow from the bottom, writes hour
 * labels and streams the PNG to the response. Every exception is caught and logged through
 * DebugHelper rather than rethrown, so a failed request can end with no image written.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.IO;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Implementing IReadOnlySessionState gives the handler read access to the session, where the
    /// chart data lives.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class SmallChart : GeneralChart, IHttpHandler, System.Web.SessionState.IReadOnlySessionState
    {
        public void ProcessRequest(System.Web.HttpContext context)
        {
            DrawChart(context);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request instead of
        /// reusing one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private void DrawChart(System.Web.HttpContext context)
        {
            try
            {
                //get consumption array (IP address)
                string strID = context.Request.Params["ID"].ToString();
                // If the ID is not a key, IndexOfKey returns -1 and GetByIndex throws, so the
                // outer catch logs it and no image is sent; a missing ID parameter fails the same
                // way through ToString on null.
                SortedList oInlineChart = (SortedList)context.Session["InlineChart"];
                uint[] uInlineChart = (uint[])oInlineChart.GetByIndex(oInlineChart.IndexOfKey(strID));

                //create canvas
                int iCanvasWidth = 288;
                int iCanvasHeight = 15;
                // Values up to 250 get a proportional bar and anything higher is drawn full
                // height, so 250 is the value that fills all 15 rows.
                int iHighest = 250;
                Bitmap oChartCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);
                Graphics oChartGraphics = Graphics.FromImage(oChartCanvas);
                oChartGraphics.Clear(Color.WhiteSmoke);

                try
                {
                    // Lines fall at x = 11, 23, ..., 287, after each group of 12 columns, giving
                    // 24 divisions across the 288 columns, one column per array element.
                    for (int i = 0; i <= iCanvasWidth - 1; i++)
                    {
                        if ((i + 1) % 12 == 0)//gray in the noon specifying the 1 hour chunks
                        {
                            oChartGraphics.FillRectangle(Brushes.LightGray, i, 0, 1, iCanvasHeight);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }

                // The colour index is the data value itself, so the shade reflects the raw value
                // on a 0 to 999 scale rather than the bar height.
                Color[] oColours = GetColourArray();

                try
                {
                    for (int i = 0; i <= iCanvasWidth - 1; i++)
                    {
                        // Per-column try: if the array has fewer than 288 elements, each missing
                        // index throws and is logged on its own, leaving those columns blank while
                        // the rest still draw.
                        try
                        {
                            uint p_uDataPoint = uInlineChart[i];
                            if (p_uDataPoint <= iHighest)
                            {
                                // A zero value draws nothing, leaving the background and grid line
                                // showing in that column.
                                if (p_uDataPoint != 0)
                                {
                                    //scale the chart, round up so value shows at least 1 pixel
                                    decimal dHeightPixels = (decimal)p_uDataPoint / iHighest * iCanvasHeight;
                                    // Math.Round on a decimal rounds halves to even: value 100
                                    // gives 100/250*15 = 6 rows, 25 gives 1.5 and rounds to 2, and
                                    // 5 gives 0.3, rounds to 0 and is lifted to 1 below.
                                    uint height = (uint)Math.Round(dHeightPixels, 0);

                                    if (dHeightPixels > 0 && height == 0)
                                    {
                                        height = height + 1;
                                    }

                                    if (p_uDataPoint > 1000)
                                    {
                                        oChartGraphics.FillRectangle(new SolidBrush(oColours[999]), i, 0, 1, height);
                                    }
                                    else
                                    {
                                        oChartGraphics.FillRectangle(new SolidBrush(oColours[p_uDataPoint]), i, 0, 1, height);
                                    }
                                }
                            }
                            else
                            {
                                // Above 250 the column is filled to all 15 rows; values past 999
                                // use the last palette entry so the index stays inside the
                                // 1000-element array.
                                if (p_uDataPoint > 999)
                                {
                                    oChartGraphics.FillRectangle(new SolidBrush(oColours[999]), i, 0, 1, iCanvasHeight);
                                }
                                else
                                {
                                    oChartGraphics.FillRectangle(new SolidBrush(oColours[p_uDataPoint]), i, 0, 1, iCanvasHeight);
                                }
                            }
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

                // Rotate180FlipX is a vertical mirror, so columns drawn from y = 0 downward end up
                // rising from the bottom edge.
                oChartCanvas.RotateFlip(RotateFlipType.Rotate180FlipX);

                Font oNumbersFont = new Font("Courier", 6);

                try
                {
                    // Labels go at every 36 columns (three groups of 12), shifted left 4 pixels
                    // for one digit and 6 for two so the text sits roughly centred on that column.
                    for (int i = 0; i <= iCanvasWidth - 1; i++)
                    {
                        switch (i)
                        {
                            case 36:
                                oChartGraphics.DrawString("3", oNumbersFont, Brushes.Black, i - 4, 0);
                                break;

                            case 72:
                                oChartGraphics.DrawString("6", oNumbersFont, Brushes.Black, i - 4, 0);
                                break;

                            case 108:
                                oChartGraphics.DrawString("9", oNumbersFont, Brushes.Black, i - 4, 0);
                                break;

                            case 144:
                                oChartGraphics.DrawString("12", oNumbersFont, Brushes.Black, i - 6, 0);
                                break;

                            case 180:
                                oChartGraphics.DrawString("15", oNumbersFont, Brushes.Black, i - 6, 0);
                                break;

                            case 216:
                                oChartGraphics.DrawString("18", oNumbersFont, Brushes.Black, i - 6, 0);
                                break;

                            case 252:
                                oChartGraphics.DrawString("21", oNumbersFont, Brushes.Black, i - 6, 0);
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }

                //draw the chart to the response stream and turn it into a .PNG

                System.IO.MemoryStream oStream = new System.IO.MemoryStream();
                context.Response.ContentType = "image/png";
                // GDI+ PNG encoding needs a seekable stream, which the response output stream is
                // not, so the image is encoded into the MemoryStream and then copied across in one
                // write.
                oChartCanvas.Save(oStream, System.Drawing.Imaging.ImageFormat.Png);
                oStream.WriteTo(context.Response.OutputStream);

                //cleanup
                oChartCanvas.Dispose();
                oChartGraphics.Dispose();
                oStream.Close();
                oStream.Dispose();
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private Color[] GetColourArray()
        {
            // Samples a 1000 by 1 legend bar one pixel per value, so entry n is the colour for
            // value n; if building the bar fails, unfilled entries stay default(Color) and bars
            // draw in that.
            Color[] tempArray = new Color[1000];
            try
            {
                Bitmap oLegend = WebUsageChart.GetInlineChartLegendBar(1000, 1);
                for (int i = 0; i < 1000; i++)
                {
                    tempArray[i] = oLegend.GetPixel(i, 0);
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return tempArray;
        }
    }
}
