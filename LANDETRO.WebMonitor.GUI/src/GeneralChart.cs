using System;
using System.Drawing;
using LANDETRO.WebMonitor.Common;


namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// A class that provides the basic componenets for any graphic
    /// used within the WebMonitor.Web project.  All these are implemented
    /// in the subclasses instead of in the WebMonitor.Web project because a 
    /// bitmap created in an .aspx file only shows up as a red
    /// X in the browser.
    /// </summary>
    public abstract class GeneralChart : GeneralImage
    {
      /// <summary>
      /// Creates an image for use as an inline chart's legend bar.
      /// </summary>
      public static Bitmap GetInlineChartLegendBar(int p_iWidth,
         int p_iHeight)
      {
         // Stays null if any drawing step throws, so callers must handle a null bitmap.
         Bitmap bmpLegendBar = null;
         try
         {
            //Build bitmap and goodies
            bmpLegendBar = new Bitmap(p_iWidth, p_iHeight);
            Graphics gLegendBar = Graphics.FromImage(bmpLegendBar);

            //Base rectangle of the red to orange bar.
            Rectangle baseRectangle1 = new Rectangle(0,
               0,
               p_iWidth / 2,
               p_iHeight);
            //Base rectangle of the orange to green bar.
            Rectangle baseRectangle2 = new Rectangle(0,
               0,
               (p_iWidth / 2) + 1,
               p_iHeight);

            Brush colourBrush = null;
            //Draw the red to orange bar
            colourBrush = new System.Drawing.Drawing2D.LinearGradientBrush(baseRectangle1,
               Color.Orange,
               Color.Red,
               System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            // The brush gradient spans x 0 to width/2 and the brush's default wrap mode tiles it.
            // Shifting the rectangle by exactly one gradient width lands on a full repeat, so the
            // right half still runs orange to red.
            baseRectangle1.Offset(p_iWidth / 2, 0);
            gLegendBar.FillRectangle(colourBrush, baseRectangle1);
            colourBrush.Dispose();

            //Draw the orange to green bar
            colourBrush = new System.Drawing.Drawing2D.LinearGradientBrush(baseRectangle2,
               Color.Green,
               Color.Orange,
               System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            // This rectangle is one pixel wider than the half and is painted after the right half.
            // Its last column overlaps the right half's first column, so no unpainted seam shows
            // between the two gradients.
            gLegendBar.FillRectangle(colourBrush, baseRectangle2);
            colourBrush.Dispose();

            gLegendBar.Dispose();
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }

         return bmpLegendBar;
      }//GetInlineChartLegendBar

      /// <summary>
      /// Draws the same two-part gradient as GetInlineChartLegendBar. The web usage legend builds
      /// on this one, so a change here alters that legend.
      /// </summary>
      public static Bitmap GetWebUsageChartLegendBar(int p_iWidth,
         int p_iHeight)
      {
         Bitmap bmpLegendBar = null;
         try
         {
            //Build bitmap and goodies
            bmpLegendBar = new Bitmap(p_iWidth, p_iHeight);
            Graphics gLegendBar = Graphics.FromImage(bmpLegendBar);

            //Base rectangle of the red to orange bar.
            Rectangle baseRectangle1 = new Rectangle(0,
               0,
               p_iWidth / 2,
               p_iHeight);
            //Base rectangle of the orange to green bar.
            Rectangle baseRectangle2 = new Rectangle(0,
               0,
               (p_iWidth / 2) + 1,
               p_iHeight);

            Brush colourBrush = null;
            //Draw the red to orange bar
            colourBrush = new System.Drawing.Drawing2D.LinearGradientBrush(baseRectangle1,
               Color.Orange,
               Color.Red,
               System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            baseRectangle1.Offset(p_iWidth / 2, 0);
            gLegendBar.FillRectangle(colourBrush, baseRectangle1);
            colourBrush.Dispose();

            //Draw the orange to green bar
            colourBrush = new System.Drawing.Drawing2D.LinearGradientBrush(baseRectangle2,
               Color.Green,
               Color.Orange,
               System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            gLegendBar.FillRectangle(colourBrush, baseRectangle2);
            colourBrush.Dispose();

            gLegendBar.Dispose();
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }

         return bmpLegendBar;
      }//GetWebUsageChartLegendBar

      /// <summary>
      /// Determines the bitmap for use for a web usage inline chart's keyfligure
      /// </summary>
      public static Bitmap GetWebUsageChartLegend(int p_iWidth,
         int p_iHeight,
         Color p_BackgroundColour)
      {
         Bitmap bmpChartKey = null;
         try
         {
            // The bottom 15 rows are reserved for ticks and labels. At a height of 15 or less the
            // bar height becomes 0, Bitmap rejects it, and the caught exception leaves null as the
            // result.
            if(p_iHeight <= 15)
            {
               p_iHeight = 15;
            }
            int iWidth = p_iWidth;
            int iBarHeight = p_iHeight - 15;
            int iImageHeight = p_iHeight;

            //Create the picture for the legend and the masking next
            //Need to cut off part of the legend bar on the horizontal
            bmpChartKey = new Bitmap(GetWebUsageChartLegendBar(iWidth,
               iBarHeight),
               iWidth,
               iImageHeight);
            Rectangle r = new Rectangle(0, iBarHeight,
               iWidth, iImageHeight - iBarHeight);
            Brush brMask = new SolidBrush(p_BackgroundColour);
            Graphics grKey = Graphics.FromImage(bmpChartKey);


            grKey.FillRectangle(brMask, r);
            brMask.Dispose();

            //Mark out the ticks below the bar.
            //The first, middle and last ticks are drawn longer
            //to mark 0, 500 and 1000.
            Pen pn = new Pen(Color.Black);
            // Ticks sit at tenths of the width using integer division. For width 200 they fall at
            // 0, 20, 40 ... 180, plus 199. A width that is not a multiple of 10 makes the tenths
            // drift left of the true position.
            grKey.DrawLine(pn, 0, iBarHeight, 0, iBarHeight + 3);
            grKey.DrawLine(pn, iWidth / 10,                     iBarHeight, iWidth / 10,                     iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 2,               iBarHeight, (iWidth / 10) * 2,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 3,               iBarHeight, (iWidth / 10) * 3,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 4,               iBarHeight, (iWidth / 10) * 4,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 2),                    iBarHeight, (iWidth / 2),                    iBarHeight + 3);
            grKey.DrawLine(pn, (iWidth / 10) * 6,               iBarHeight, (iWidth / 10) * 6,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 7,               iBarHeight, (iWidth / 10) * 7,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 8,               iBarHeight, (iWidth / 10) * 8,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth / 10) * 9,               iBarHeight, (iWidth / 10) * 9,               iBarHeight + 1);
            grKey.DrawLine(pn, (iWidth - 1),                   iBarHeight,  (iWidth - 1),                    iBarHeight + 3);
            
            //On to the legend text next
            Font ftLegend = new Font("Courier New", 8);
            // The text offsets of 12 and 29 px roughly centre "500" and right-align "1000" for 8
            // pt Courier New. Changing the font means retuning them.
            grKey.DrawString("0",          ftLegend, Brushes.Black, 0,                      iBarHeight + 3);
            grKey.DrawString("500 (Hits)", ftLegend, Brushes.Black, (iWidth / 2) - (12),    iBarHeight + 3);
            grKey.DrawString("1000",       ftLegend, Brushes.Black, (iWidth - 29),         iBarHeight + 3);
            grKey.Dispose();
         }
         catch (Exception err)
         {
            DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
         }
         return bmpChartKey;
      }
   }//class GeneralChart
}
