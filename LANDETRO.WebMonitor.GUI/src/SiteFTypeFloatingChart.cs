using System;
using System.Web;
using System.Web.SessionState;
using System.Data.SQLite;
using System.Web.Services;
using System.Drawing;
using System.IO;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
   /// <summary>
   /// Draws the upload and download traffic of a site for one user and file type over a day
   /// </summary>
   [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
   [WebService(Namespace = "http://tempuri.org/")]
   public class SiteFTypeFloatingChart : GeneralChart, IHttpHandler, IReadOnlySessionState, IRequiresSessionState
   {
      #region IHttpHandler Members

      /// <summary>
      /// IsReusable is false, so each request gets a fresh handler instance and no state is shared
      /// between requests.
      /// </summary>
      public void ProcessRequest(HttpContext context)
      {
         DrawChart(context);
      }

      public bool IsReusable
      {
         get { return false; }
      }//IsReusable

      #endregion
      #region Drawing Methods
      /// <summary>
      /// Draws the chart and prepares it for download to client
      /// </summary>
      /// <param name="context">Current context</param>
      private void DrawChart(HttpContext context)
      {
         try
         {
            // "id" is matched against access.siterowid, "type" against payloadtypein, and "user"
            // against users.name. The "dt" value also picks which database file is opened. A
            // missing or unparsable "dt" throws, is logged, and no image is written.
            string strMacAddr = Convert.ToString(context.Request.Params["id"]);
            DateTime dt = Convert.ToDateTime(context.Request.Params["dt"]);
            string User =  Convert.ToString(context.Request.Params["user"]);
            string filetypeID = Convert.ToString(context.Request.Params["type"]);
            string DBPath = DBHelper.GetDBPath(context.Request, dt);

            // A day holds 288 five-minute slots (24 × 12). The timeslot column is used directly as
            // the index, so it must run from 0 to 287.
            uint[] arrIncomingByteCount = new uint[288];
            uint[] arrOutgoingByteCount = new uint[288];
            // Incoming and outgoing values are interleaved here: 288 × 2 = 576 entries, one 2 px
            // column per entry across the 576 px chart.
            uint[] arrDataset = new uint[576];

            //Zero out the array
            for (uint i = 0; i < arrDataset.Length; i++)
            {
               arrDataset[i] = 0;
            }
            //String to set up for the query.
            string strQuery = @"select a.bytesin as accessbytesin, a.bytesout as accessbytesout, " +
                                "a.timeslot as accesstimeslot, a.lifetime as accesslifetime " +
                                "from access a, users u " +
                                "where a.siterowid = @SiteId" +
                                " and u.rowid = a.userrowid " +
                                " and u.name = @User and a.payloadtypein = @TypeId" +
                                   " order by a.timeslot";

            SQLiteConnection sqlcnDB = new SQLiteConnection("Data Source=" + DBPath + ";Version=3");
            sqlcnDB.Open(); //Open the Sqlite.

            SQLiteCommand sqlcReportAccess = new SQLiteCommand(strQuery, sqlcnDB);
            SQLiteParameter paramUser = new SQLiteParameter("User");
            paramUser.Value = User;
            sqlcReportAccess.Parameters.Add(paramUser);
            SQLiteParameter paramSiteId = new SQLiteParameter("SiteId");
            paramSiteId.Value = strMacAddr;
            sqlcReportAccess.Parameters.Add(paramSiteId);
            SQLiteParameter paramTypeId = new SQLiteParameter("TypeId");
            paramTypeId.Value = filetypeID;
            sqlcReportAccess.Parameters.Add(paramTypeId);

            SQLiteDataReader sqldrReportAccess = sqlcReportAccess.ExecuteReader();

            #region Iterate over hits
            // Rows are summed per slot. A sum above uint.MaxValue wraps silently, because C#
            // arithmetic is unchecked by default.
            while (sqldrReportAccess.Read())
            {
               //Capture the necessary Access table data so we can get the size.
               uint accesssBytesIn = Convert.ToUInt32(sqldrReportAccess["accessbytesin"]);
               uint accessBytesOut = Convert.ToUInt32(sqldrReportAccess["accessbytesout"]);
               int accessTimeSlot = Convert.ToInt32(sqldrReportAccess["accesstimeslot"]);
               int accessLifeTime = Convert.ToInt32(sqldrReportAccess["accesslifetime"]);

               //Now mark the timeslots/lifetime on the 24 hour chart so we can graph it
               if (accessLifeTime == 1)
               {
                  arrOutgoingByteCount[accessTimeSlot] = arrOutgoingByteCount[accessTimeSlot] + accessBytesOut;
                  arrIncomingByteCount[accessTimeSlot] = arrIncomingByteCount[accessTimeSlot] + accesssBytesIn;
               }
               else
               {
                  // A hit lasting several slots has its bytes spread evenly over consecutive
                  // slots, each share rounded. For example, 1000 bytes over 3 slots adds 333 to
                  // each, 999 in total. A lifetime of 0 or less adds nothing. Shares that would
                  // fall past the last slot of the day are left out.
                  for (int j = 0; j < accessLifeTime && accessTimeSlot + j < 288; j++)
                  {
                     arrOutgoingByteCount[accessTimeSlot + j] = arrOutgoingByteCount[accessTimeSlot + j] + (uint)Math.Round((double)accessBytesOut / (double)accessLifeTime, 0);
                     arrIncomingByteCount[accessTimeSlot + j] = arrIncomingByteCount[accessTimeSlot + j] + (uint)Math.Round((double)accesssBytesIn / (double)accessLifeTime, 0);
                  }
               }
            }
            sqldrReportAccess.Close();
            sqlcReportAccess.Dispose();
            sqlcnDB.Dispose();
            #endregion
            //Load up the dataset with incoming data on the even slots and outgoing data on the odd slots
            int j1 = 0;
            // Even indices take download (incoming) counts and odd indices take upload counts.
            // BuildBars relies on this order to split them back.
            for (int i1 = 0; i1 < 576; i1 += 2)
            {
               arrDataset[i1] = arrIncomingByteCount[j1]; j1++;
            }
            j1 = 0;
            for (int i1 = 1; i1 < 576; i1 += 2)
            {
               arrDataset[i1] = arrOutgoingByteCount[j1]; j1++;
            }


            //Find the highes datapoint
            uint highestDataPoint = 0;
            // The largest value sets the vertical scale. When every slot is 0 the maximum stays 0,
            // but no bar is then drawn, so the scale division never runs.
            for (int i = 0; i <= 576 - 1; i++)
            {
               if (arrDataset[i] > highestDataPoint)
               {
                  highestDataPoint = arrDataset[i];
               }
            }


            //Set up the variables to use in the sub functions.
            int iChartWidth = 576;
            int iChartHeight = 200;
            // This leaves 10 px of headroom above the tallest bar inside the 200 px chart.
            // WriteScaleNumbers places its top tick at that 190 px line.
            int iChartMaxBarHeight = 190;
            int iYAxisMax = (int)highestDataPoint;


            //Set up the chart data.
            Bitmap bmpChart = new Bitmap(iChartWidth, iChartHeight);
            Graphics gChart = Graphics.FromImage(bmpChart);
            gChart.Clear(Color.WhiteSmoke);
            Rectangle rBackground = new Rectangle(0, 0, iChartWidth, iChartHeight);
            System.Drawing.Drawing2D.LinearGradientBrush brBackground = new System.Drawing.Drawing2D.LinearGradientBrush(rBackground,
                                                                                          ColorTranslator.FromHtml("#eff4fd"),
                                                                                          Color.WhiteSmoke,
                                                                                          90f);
            gChart.FillRectangle(brBackground, rBackground);


            //Build the chart
            BuildScaleBars(iChartWidth, iChartHeight, gChart);
            BuildBars(iChartWidth, iChartMaxBarHeight, gChart, arrDataset, iYAxisMax);
            // Bars are painted from row 0 downward. Rotating 180° and then flipping on X amounts
            // to a vertical flip, so the bars end up rising from the bottom. This must happen
            // after all bar drawing and before the chart is copied to the canvas.
            bmpChart.RotateFlip(RotateFlipType.Rotate180FlipX);


            //Calcuate dimensions of entire canvas
            int iCanvasWidth = iChartWidth + 100;
            int iCanvasHeight = iChartHeight + 100;
            Bitmap bmpCanvas = new Bitmap(iCanvasWidth, iCanvasHeight);
            Graphics gCanvas = Graphics.FromImage(bmpCanvas);
            gCanvas.Clear(ColorTranslator.FromHtml("#f9f9f9"));


            //Calculate the offset for the positioning of the chart on the canvas
            int iOffsetX = 70;
            // These offsets leave room on the left for the Y labels and the rotated axis title,
            // and on top for the legend. WriteScaleNumbers and DrawLegend position their text from
            // the same values.
            int iOffsetY = 50;
            //Paint the chart on the master canvas.
            gCanvas.DrawImage(bmpChart, iOffsetX, iOffsetY);


            //Draw a rectangle around the chart for presentation.
            Pen graphBorder = new Pen(Color.Black);
            gCanvas.DrawRectangle(graphBorder, iOffsetX, iOffsetY, (iChartWidth - 1), iChartHeight);

            //Draw a border around the canvas.
            Pen canvasBorder = new Pen(ColorTranslator.FromHtml("#c0c0c0"));
            gCanvas.DrawRectangle(canvasBorder, 0, 0, iCanvasWidth - 1, iCanvasHeight - 1);

            //Draw the numbers on the scale axis               
            WriteScaleNumbers(iChartHeight, iChartMaxBarHeight, iCanvasWidth, iCanvasHeight, iYAxisMax, iOffsetX, iOffsetY, gCanvas);

            //Write the legend            
            DrawLegend(gCanvas, iChartWidth, iOffsetX);

            //Prep the chart to send to the client.
            MemoryStream ms = new MemoryStream();

            //Resize bitmap to required size
            context.Response.ContentType = "image/png";
            // The 676 × 300 canvas is scaled down to 446 × 198 before encoding. Only the resized
            // copy is sent.
            Bitmap bmpFinal = GetResizedImage(bmpCanvas, new Rectangle(0, 0, iCanvasWidth, iCanvasHeight), 446, 198);

            bmpFinal.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.WriteTo(context.Response.OutputStream);

            //Make sure everything is released.
            bmpFinal.Dispose();
            bmpChart.Dispose();
            bmpCanvas.Dispose();
            gChart.Dispose();
            gCanvas.Dispose();
            ms.Close();
            ms.Dispose();
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
      }//DrawChart
      /// <summary>
      /// Build scaling lines on the charts - every 24 px
      /// </summary>
      /// <param name="p_iChartWidth">Width of chart</param>
      /// <param name="p_iChartHeight">Height of chart</param>
      /// <param name="p_Graphics">Any graphics object to draw on</param>
      private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight, Graphics p_Graphics)
      {
         try
         {
            
            // Slots i = 11, 23, 35 ... give x = 2i + 1 = 23, 47, 71 ..., one line every 24 px.
            // That is 12 five-minute slots of 2 px each, or one hour. Values of i past half the
            // width land off the bitmap and are clipped.
            for (int i = 0; i <= p_iChartWidth - 1; i++)
            {
               if ((i + 1) % 12 == 0)
               {
                  p_Graphics.FillRectangle(Brushes.LightGray, i*2 + 1, 0, 1, p_iChartHeight);
               }
            }
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
      }//BuildScaleBars
      /// <summary>
      /// Builds alternating colour bars on chart with two points - 0-576.
      /// Each bar is two pixels, on a horizontal scale.
      /// </summary>
      /// <param name="p_iChartWidth">Width of chart</param>
      /// <param name="p_iChartMaxBarHeight">Maximum height of a bar</param>
      /// <param name="p_Graphics">Any graphics object to draw on</param>
      /// <param name="p_DataArray">Data array</param>
      /// <param name="p_iYAxisMax">Maximum value for a data point</param>
      private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight, Graphics p_Graphics, uint[] p_DataArray, int p_iYAxisMax)
      {
         try
         {
            //Little counter that will be used to access the array.
            int j = 0;
            //Two arrays to hold incoming and outgoing data.
            uint[] arrIncoming = new uint[288];
            uint[] arrOutgoing = new uint[288];
            //Step through the array to build the two data arrays.
            bool blnSwitch = true;
            int iOutgoing = 0;
            int iIncoming = 0;
            // The array is split back into its two series by position: even indices are incoming
            // and odd ones are outgoing.
            for (int i = 0; i <= p_DataArray.Length - 1; i++)
            {
               if (blnSwitch)
               {
                  arrIncoming[iOutgoing] = p_DataArray[i];
                  blnSwitch = false;
                  iOutgoing++;
               }
               else
               {
                  arrOutgoing[iIncoming] = p_DataArray[i];
                  blnSwitch = true;
                  iIncoming++;
               }
            }
            for (int i = 0; i <= p_iChartWidth - 1; i = i + 2)
            {
               try
               {
                  // The taller of the two series is drawn first so the shorter bar, painted over
                  // it, stays visible. The colour order swaps in the else branch to keep this.
                  if (arrIncoming[j] >= arrOutgoing[j])
                  {
                     uint iBarvalue = arrIncoming[j];
                     if (iBarvalue != 0)
                     {
                        //Calculate how much a value is worth in pixels.
                        decimal pixelValue = ((decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight);
                        //Find out how much height that value has(if any).
                        decimal heightRatio = ((decimal)iBarvalue / pixelValue);
                        int height = (int)Math.Round(heightRatio, 0);
                        //We need to range check this with a value greater the zero, but a calcualted zero.
                        if (heightRatio > 0 && height <= 0)
                        {
                           //If its greater then zero, but less the 1 pixel...then it needs to be rounded.
                           height = height + 1;
                        }
                        // The bar fills the top rows of a 2 px column. It only ends up
                        // bottom-anchored because of the flip applied later in DrawChart.
                        Bitmap myColumn2 = new Bitmap(2, p_iChartMaxBarHeight);
                        for (int k = 0; k < height; k++)
                        {
                           myColumn2.SetPixel(0, k, ColorTranslator.FromHtml("#00CC00"));
                           myColumn2.SetPixel(1, k, ColorTranslator.FromHtml("#00CC00"));
                        }
                        p_Graphics.DrawImage(myColumn2, i, 0);
                        myColumn2.Dispose();
                     }
                     iBarvalue = arrOutgoing[j];
                     if (iBarvalue != 0)
                     {
                        //Calculate how much a value is worth in pixels.
                        decimal pixelValue = ((decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight);
                        //Find out how much height that value has(if any).
                        decimal heightRatio = ((decimal)iBarvalue / pixelValue);
                        int height = (int)Math.Round(heightRatio, 0);
                        //We need to range check this with a value greater the zero, but a calcualted zero.
                        if (heightRatio > 0 && height <= 0)
                        {
                           //If its greater then zero, but less the 1 pixel...then it needs to be rounded.
                           height = height + 1;
                        }
                        Bitmap myColumn2 = new Bitmap(2, p_iChartMaxBarHeight);
                        for (int k = 0; k < height; k++)
                        {
                           myColumn2.SetPixel(0, k, ColorTranslator.FromHtml("#0000FF"));
                           myColumn2.SetPixel(1, k, ColorTranslator.FromHtml("#0000FF"));
                        }
                        p_Graphics.DrawImage(myColumn2, i, 0);
                        myColumn2.Dispose();
                     }
                  }
                  else //Same routine as above- however, we are just reversing the color scheme.
                  {
                     uint iBarvalue = arrOutgoing[j];
                     if (iBarvalue != 0)
                     {
                        //Calculate how much a value is worth in pixels.
                        decimal pixelValue = ((decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight);
                        //Find out how much height that value has(if any).
                        decimal heightRatio = ((decimal)iBarvalue / pixelValue);
                        int height = (int)Math.Round(heightRatio, 0);
                        //We need to range check this with a value greater the zero, but a calcualted zero.
                        if (heightRatio > 0 && height <= 0)
                        {
                           //If its greater then zero, but less the 1 pixel...then it needs to be rounded.
                           height = height + 1;
                        }
                        Bitmap myColumn2 = new Bitmap(2, p_iChartMaxBarHeight);
                        for (int k = 0; k < height; k++)
                        {
                           myColumn2.SetPixel(0, k, ColorTranslator.FromHtml("#0000FF"));
                           myColumn2.SetPixel(1, k, ColorTranslator.FromHtml("#0000FF"));
                        }
                        p_Graphics.DrawImage(myColumn2, i, 0);
                        myColumn2.Dispose();
                     }
                     iBarvalue = arrIncoming[j];
                     if (iBarvalue != 0)
                     {
                        //Calculate how much a value is worth in pixels.
                        decimal pixelValue = ((decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight);
                        //Find out how much height that value has(if any).
                        decimal heightRatio = ((decimal)iBarvalue / pixelValue);
                        int height = (int)Math.Round(heightRatio, 0);
                        //We need to range check this with a value greater the zero, but a calcualted zero.
                        if (heightRatio > 0 && height <= 0)
                        {
                           //If its greater then zero, but less the 1 pixel...then it needs to be rounded.
                           height = height + 1;
                        }
                        Bitmap myColumn2 = new Bitmap(2, p_iChartMaxBarHeight);
                        for (int k = 0; k < height; k++)
                        {
                           myColumn2.SetPixel(0, k, ColorTranslator.FromHtml("#00CC00"));
                           myColumn2.SetPixel(1, k, ColorTranslator.FromHtml("#00CC00"));
                        }
                        p_Graphics.DrawImage(myColumn2, i, 0);
                        myColumn2.Dispose();
                     }
                  }
                  // The inner catch is per column. A failure on one slot is logged and the rest
                  // are still drawn, but j is not advanced for that column, so later columns read
                  // the next data slot.
                  j++;
               }
               catch (Exception err)
               {
                  DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
               }
            }
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
      }//BuildBars
      /// <summary>
      /// Builds the numbers for the Y axis scale
      /// </summary>
      /// <param name="p_iChartHeight">Height of chart</param>
      /// <param name="p_iChartMaxBarHeight">Maximum height of a bar</param>
      /// <param name="p_iCanvasWidth">Width of entire canvas</param>
      /// <param name="p_iCanvasHeight">Height of entire canvas</param>
      /// <param name="p_iYAxisMax">Maximum value of any point on the chart</param>
      /// <param name="p_iOffsetX">The horizontal component of the offset</param>
      /// <param name="p_iOffsetY">The vertical component of the offset</param>
      /// <param name="p_Graphics">Any Graphics</param>
      private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY, Graphics p_Graphics)
      {
         try
         {
            //Set up the initial font for the scale axis.
            Font writingFont = new Font("Courier", 8);
            //First write the numbers on the horizontal scale axis               
            int scaleY = p_iOffsetY + (p_iChartHeight) + 2;
            p_Graphics.DrawString("0", writingFont, Brushes.Black, (float)p_iOffsetX - 7, scaleY);
            // Each 3-hour label is 72 px apart: 36 slots × 2 px. The −7 or −10 shifts roughly
            // centre one- or two-digit numbers on the mark.
            p_Graphics.DrawString("3", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72) - 7, scaleY);
            p_Graphics.DrawString("6", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 2) - 7, scaleY);
            p_Graphics.DrawString("9", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 3) - 7, scaleY);
            p_Graphics.DrawString("12", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 4) - 10, scaleY);
            p_Graphics.DrawString("15", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 5) - 10, scaleY);
            p_Graphics.DrawString("18", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 6) - 10, scaleY);
            p_Graphics.DrawString("21", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 7) - 10, scaleY);
            p_Graphics.DrawString("24", writingFont, Brushes.Black, (float)p_iOffsetX + (float)(72 * 8) - 10, scaleY);
            //Need to draw a axis label as well.
            //Create a new area directly below the chart to place the label
            Rectangle myLabelArea = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
            //Place a string centered in this area
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            Font ff = new Font("Verdana", 10, FontStyle.Bold);
            p_Graphics.DrawString("Time of Day", ff, Brushes.Black, myLabelArea, format);


            //Next, write the numbers on the vertical scale axis, in MB.
            Pen blackPen = new Pen(Color.Black);
            //First - top value.
            int iYval = p_iOffsetY + ((p_iChartHeight) - p_iChartMaxBarHeight);
            p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, iYval, p_iOffsetX, iYval);
            // Bytes are shown in MB (÷ 1024 ÷ 1024). For example, a maximum of 5,242,880 is
            // labelled 5.000, and the middle tick reads half of that.
            decimal iTopValue = ((decimal)p_iYAxisMax / new decimal(1024)) / new decimal(1024);
            p_Graphics.DrawString(iTopValue.ToString("0.000"), writingFont,
               Brushes.Black, (float)p_iOffsetX - 40, (float)iYval - 7);
            //Second - middle value.
            iYval = p_iOffsetY + (p_iChartMaxBarHeight / 2) + ((p_iChartHeight) - p_iChartMaxBarHeight);
            p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, iYval, p_iOffsetX, iYval);
            decimal iMidValue = new decimal(p_iYAxisMax) / 2;

            iMidValue = iMidValue / new decimal(1024) / new decimal(1024);
            p_Graphics.DrawString(iMidValue.ToString("0.000"), writingFont,
               Brushes.Black, (float)p_iOffsetX - 40, (float)iYval - 7);

            //Now that we have written the scale axis - we need to
            //write the vertical legend for the chart
            //First rotate the drawing surface so we write vertically.
            myLabelArea = new Rectangle(0, 0, p_iCanvasHeight, 20);
            //Place a string centered in this area
            format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // The origin moves to the bottom-left and the surface turns −90°, so the title runs
            // bottom to top along the left edge. ResetTransform must follow, or DrawLegend would
            // draw rotated too.
            p_Graphics.TranslateTransform(5, p_iCanvasHeight);
            p_Graphics.RotateTransform(-90f);
            p_Graphics.DrawString("Traffic (MB / 5min)", ff, Brushes.Black, myLabelArea, format);
            p_Graphics.ResetTransform();
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
      }//WriteScaleNumbers
      /// <summary>
      /// Draws the legend in the upper right of the chart
      /// </summary>
      /// <param name="p_Graphics">Any graphics object</param>
      /// <param name="p_iChartWidth">Width of chart</param>
      /// <param name="p_iOffsetX">Offset of horizontal component</param>
      private void DrawLegend(Graphics p_Graphics, int p_iChartWidth, int p_iOffsetX)
      {
         try
         {
            Font ff = new Font("Verdana", 10, FontStyle.Bold);
            // Each label is centred over one half of the chart width, 17 px from the canvas top,
            // inside the 50 px margin above the chart.
            Rectangle myLabelAreaIncoming = new Rectangle(p_iOffsetX, 17, p_iChartWidth / 2, 20);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // The label colours must match the bar colours in BuildBars: green for incoming and
            // blue for outgoing.
            SolidBrush green = new SolidBrush(ColorTranslator.FromHtml("#00CC00"));
            p_Graphics.DrawString("Download Traffic", ff, green, myLabelAreaIncoming, format);
            myLabelAreaIncoming = new Rectangle((p_iChartWidth / 2) + p_iOffsetX, 17,
                                                (p_iChartWidth / 2), 20);
            SolidBrush blue = new SolidBrush(ColorTranslator.FromHtml("#0000FF"));
            p_Graphics.DrawString("Upload Traffic", ff, blue, myLabelAreaIncoming, format);
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
      }//DrawLegend
      #endregion
   }//class
}//namespace
