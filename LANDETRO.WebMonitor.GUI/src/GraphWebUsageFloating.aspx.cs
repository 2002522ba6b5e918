using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SQLite;
using System.Xml.Serialization;

using System.Drawing;
using System.Drawing.Drawing2D;
using LANDETRO.WebMonitor.Common;
using System.IO;

namespace LANDETRO.WebMonitor.GUI
{
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[WebService(Namespace = "http://tempuri.org/")]
	public class SiteHitsFloatingChart : GeneralChart, IHttpHandler, System.Web.SessionState.IReadOnlySessionState
	{
		#region IHttpHandler Members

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

		/// <summary>
		/// Given the specified data values in the table:access, produce the chart image and 
		/// return it as an OutputStream to the browser for display
		/// </summary>
		/// <param name="context">Entire HTTPContext information for the current request/response</param>
		private void DrawChart(HttpContext context)
		{
			try
			{
				// fetch the ID for this site:
				string sSelectedSiteRowId = Convert.ToString(context.Request.Params["id"]);

				// fetch the date value, used for the daily usage stats:
				DateTime dtCurDailyPeriod = Convert.ToDateTime(context.Request.Params["dt"]);

				// the operating username for the current web screen:
				string sUserName = Convert.ToString(context.Request.Params["user"]);

				// if this is the current period, we want usage from midnight so use the in-memory DB
				string DBSource = DBHelper.GetDBPath(context.Request, dtCurDailyPeriod);

				// The chart will show 288 time slots, where each slot represents 5mins:
				uint[] uiPerTimeSlot = new UInt32[288];
				foreach (uint i in uiPerTimeSlot) uiPerTimeSlot[(int)i] = 0;

				// The retrieval SQL statement:				
				// Note! the "order by" is an absolute necessity, the time slot data read here must be in ascending order!:
				// This time query also fetches the lifetime data
				string strTimeQuery = "select a.count as accesscount, a.timeslot as accesstimeslot, a.lifetime as accesslifetime from access a, users u where a.siterowid = @SiteRowId and u.rowid = a.userrowid and u.name = @User order by a.timeslot";
				SQLiteConnection connection = new SQLiteConnection("Data Source=" + DBSource + ";Version=3");
				connection.Open();
				SQLiteCommand command = new SQLiteCommand(strTimeQuery, connection);
				SQLiteParameter SiteRowIdParam = new SQLiteParameter("SiteRowId");
				SiteRowIdParam.Value = sSelectedSiteRowId;
				command.Parameters.Add(SiteRowIdParam);
				SQLiteParameter UserParam = new SQLiteParameter("User");
				UserParam.Value = sUserName;
				command.Parameters.Add(UserParam);
				SQLiteDataReader reader = command.ExecuteReader();

				// Loop thorugh the daily data, for each row add it to the correct timeslot number in the uiPerTimeSlot array:
				uint uiAccessCount;
				int timeslot, lifetime;
				while (reader.Read())
				{
					uiAccessCount = Convert.ToUInt32(reader["accesscount"]);
					timeslot = Convert.ToInt32(reader["accesstimeslot"]);
					lifetime = Convert.ToInt32(reader["accesslifetime"]);
					if (lifetime == 1)
						uiPerTimeSlot[timeslot] = uiPerTimeSlot[timeslot] + uiAccessCount;
					else
						for (int i = 0; i < lifetime && timeslot + i < 288; ++i)
							uiPerTimeSlot[timeslot + i] = uiPerTimeSlot[timeslot + i] + uiAccessCount;
				}
				
				// Have completed the query, clean up:
				reader.Close();
				command.Dispose();
				connection.Close();

				// Find the highest value in the timeslots, as this will be the y-axis maximum value:
				uint uiMaxValue = 0;
				for (int i = 0; i <= 287; i++)
				{
					if (uiPerTimeSlot[i] > uiMaxValue)
						uiMaxValue = uiPerTimeSlot[i];
				}

				// Prepare the whole canvas to be drawn, with the x and y axis's with appropriate numbering.
				// The chart is expected to draw hits over 288 5min ranges - so the x-axis is huge.
				int iChartWidth = 2 * 288;
				int iChartHeight = 200;
				int iChartMaxBarHeight = 190;
				int iYAxisMax = Convert.ToInt32(uiMaxValue);

				Bitmap oChartBitmap = new Bitmap(iChartWidth, iChartHeight);

				// the rendered graph to be drawn:
				Graphics oGraphics = Graphics.FromImage(oChartBitmap);
				oGraphics.Clear(Color.WhiteSmoke);
				Rectangle MyRectangle = new Rectangle(0, 0, iChartWidth, iChartHeight);
				LinearGradientBrush oGradientBrush = new LinearGradientBrush(MyRectangle, System.Drawing.ColorTranslator.FromHtml("#eff4fd"), Color.WhiteSmoke, 90);
				oGraphics.FillRectangle(oGradientBrush, MyRectangle);

				// build the vertical scalebars:
				BuildScaleBars(iChartWidth, iChartHeight, oGraphics);

				// Build the bars to be plotted on the chart:
				Color[] oColourArray = GetColourArray();
				BuildBars(iChartWidth, iChartMaxBarHeight, 
					oGraphics, uiPerTimeSlot, oColourArray, iYAxisMax);

				// Now mirror the image top to bottom so that the peak hits is at the bottom
				oChartBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

				// Prepare the size of the main canvas, main canvas can be larger than the top/bottom and left/right scales:
				int iCanvasWidth = iChartWidth + 100;
				int iCanvasHeight = iChartHeight + 110;
				Bitmap oCanvasBitmap = new Bitmap(iCanvasWidth, iCanvasHeight);
				Graphics oCanvasGraphics = Graphics.FromImage(oCanvasBitmap);
				oCanvasGraphics.Clear(System.Drawing.ColorTranslator.FromHtml("#f9f9f9"));

				// determine the x,y placement/offset of the chart on the main canvas, to allow for the scale numbers/etc:				
				int iOffsetX = 70;
				int iOffsetY = 60;

				// with the background prepared, draw the barchart and scales onto the main canvas:
				oCanvasGraphics.DrawImage(oChartBitmap, iOffsetX, iOffsetY);
				// Draw a black border about the chart on the main canvas:
				Pen p = new Pen(Color.Black);
				oCanvasGraphics.DrawRectangle(p, iOffsetX, iOffsetY, iChartWidth - 1, iChartHeight);
				// Draw a light grey border about the entire canvas
				p = new Pen(System.Drawing.ColorTranslator.FromHtml("#c0c0c0"));
				oCanvasGraphics.DrawRectangle(p, 0, 0, iCanvasWidth - 1, iCanvasHeight - 1);

				// Write the numbers on thex and y axis-scales:
				WriteScaleNumbers(iChartHeight, iChartMaxBarHeight, iCanvasWidth, iCanvasHeight, iYAxisMax, iOffsetX, iOffsetY, oCanvasGraphics);

				// Draw a legend for the chart: Low/Med/High usage:
				int iLegendWidth = 290;
				Bitmap oLegendBitmap = GetWebUsageChartLegend(iLegendWidth, 25, Color.WhiteSmoke);
				oCanvasGraphics.DrawImageUnscaled(oLegendBitmap, (iChartWidth / 2) - (iLegendWidth / 2) + iOffsetX, 20);

				// Write the whole image as a .PNG output stream to the ASP.NET page output:
				MemoryStream oMemStream = new MemoryStream();
				context.Response.ContentType = "image/png";

				// Resize the whole output image to fit a 446px x 198px space:
				Bitmap resizedImage = GetResizedImage(oCanvasBitmap, new Rectangle(0, 0, iCanvasWidth, iCanvasHeight), 446, 198);

				// Write the image to the output stream of the asp.net http page:
				resizedImage.Save(oMemStream, System.Drawing.Imaging.ImageFormat.Png);
				oMemStream.WriteTo(context.Response.OutputStream);
				
				// Clean up:
				resizedImage.Dispose();
				oChartBitmap.Dispose();
				oCanvasBitmap.Dispose();
				oGraphics.Dispose();
				oCanvasGraphics.Dispose();
				oMemStream.Close();
				oMemStream.Dispose();
			}
			catch (Exception exc)
			{
				DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
			}
		}

		private void BuildScaleBars(int p_iChartWidth, int p_iChartHeight,
						Graphics p_Graphics)
		{
			try
			{
				for (int i = 0; i <= p_iChartWidth - 1; i++)
				{
					if ((i + 1) % 12 == 0)
					{
						p_Graphics.FillRectangle(Brushes.LightGray, i * 2 + 1, 0,
													1, p_iChartHeight);
					}
				}
			}
			catch (Exception exc)
			{
				DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
			}
		}

		private void BuildBars(int p_iChartWidth, int p_iChartMaxBarHeight,
					Graphics p_Graphics, uint[] p_DataArray,
					Color[] p_ColourArray, int p_iYAxisMax)
		{
			try
			{
				int count = 0;
				for (int i = 0; i <= p_iChartWidth - 1; i = i + 2)
				{
					try
					{
						uint uiNumHits = p_DataArray[count];
						if (uiNumHits != 0)
						{
							decimal barsPerUnitHit = (decimal)p_iYAxisMax / (decimal)p_iChartMaxBarHeight;
							decimal UnscaledBars = ((decimal)uiNumHits / barsPerUnitHit);
							int intDisplayBars = (int)Math.Round(UnscaledBars, 0);
							if (UnscaledBars > 0 && intDisplayBars == 0)
								intDisplayBars++;

							Bitmap oBar = new Bitmap(2, p_iChartMaxBarHeight);
							int igroupHits;
							for (int x = 0; x < intDisplayBars; x++)
							{
								igroupHits = (int)Math.Round(x * barsPerUnitHit, 0);
								if (igroupHits > 999)
								{
									oBar.SetPixel(0, x, p_ColourArray[999]);
									oBar.SetPixel(1, x, p_ColourArray[999]);
								}
								else
								{
									oBar.SetPixel(0, x, p_ColourArray[igroupHits]);
									oBar.SetPixel(1, x, p_ColourArray[igroupHits]);
								}
							}
							p_Graphics.DrawImage(oBar, i, 0);
							oBar.Dispose();
						}
						count = count + 1;
					}
					catch (Exception exc)
					{
						DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
					}
				}
			}
			catch (Exception exc)
			{
				DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
			}
		}

		private void WriteScaleNumbers(int p_iChartHeight, int p_iChartMaxBarHeight, int p_iCanvasWidth, int p_iCanvasHeight, int p_iYAxisMax, int p_iOffsetX, int p_iOffsetY,
			Graphics p_Graphics)
		{
			try
			{
				// Draw the text (fixed numbers) for the x-axis scale, and its header:
				Font oFont = new Font("Courier", 8);
				
				int origin = p_iOffsetY + p_iChartHeight + 2;

				p_Graphics.DrawString("0", oFont, Brushes.Black, p_iOffsetX - 7, origin);
				p_Graphics.DrawString("3", oFont, Brushes.Black, p_iOffsetX + 72 - 7, origin);
				p_Graphics.DrawString("6", oFont, Brushes.Black, p_iOffsetX + 144 - 7, origin);
				p_Graphics.DrawString("9", oFont, Brushes.Black, p_iOffsetX + 216 - 7, origin);
				p_Graphics.DrawString("12", oFont, Brushes.Black, p_iOffsetX + 288 - 10, origin);
				p_Graphics.DrawString("15", oFont, Brushes.Black, p_iOffsetX + 360 - 10, origin);
				p_Graphics.DrawString("18", oFont, Brushes.Black, p_iOffsetX + 432 - 10, origin);
				p_Graphics.DrawString("21", oFont, Brushes.Black, p_iOffsetX + 504 - 10, origin);
				p_Graphics.DrawString("24", oFont, Brushes.Black, p_iOffsetX + 576 - 10, origin);

				// draw the header underneath the row of times:				
				Rectangle headerRect = new Rectangle(0, p_iOffsetY + p_iChartHeight + 20, p_iCanvasWidth, 20);
				// Center the text in it's rectangle:
				StringFormat oHeaderStringFormat = new StringFormat();
				oHeaderStringFormat.Alignment = StringAlignment.Center;
				oHeaderStringFormat.LineAlignment = StringAlignment.Center;
				// Define a large font:
				Font largeFont = new Font("Verdana", 10, FontStyle.Bold);
				// Write it to the canvas as a string:
				p_Graphics.DrawString("Time of Day", largeFont, Brushes.Black, headerRect, oHeaderStringFormat);

				// Draw the top y-scale
				Pen blackPen = new Pen(Color.Black);
				int y = p_iOffsetY + (p_iChartHeight - p_iChartMaxBarHeight);
				p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, y, p_iOffsetX, y);
				p_Graphics.DrawString(p_iYAxisMax.ToString(),
									oFont, Brushes.Black,
									(float)p_iOffsetX - 40, (float)y - 7);
				// draw the middle y-scale
				y = p_iOffsetY + (p_iChartMaxBarHeight / 2) + (p_iChartHeight - p_iChartMaxBarHeight);
				p_Graphics.DrawLine(blackPen, p_iOffsetX - 5, y, p_iOffsetX, y);
				decimal middleNumber = Convert.ToDecimal(p_iYAxisMax / 2);
				p_Graphics.DrawString(middleNumber.ToString(),
									oFont, Brushes.Black,
									(float)p_iOffsetX - 40, (float)y - 7);

				// Draw the y-scale header:
				headerRect = new Rectangle(0, 0, p_iCanvasHeight, 20);
				// Center the text in it's rectangle:
				oHeaderStringFormat = new StringFormat();
				oHeaderStringFormat.Alignment = StringAlignment.Center;
				oHeaderStringFormat.LineAlignment = StringAlignment.Center;
				// Rotate the text:
				p_Graphics.TranslateTransform(5F, p_iCanvasHeight);
				p_Graphics.RotateTransform(-90F);
				p_Graphics.DrawString("Hits", largeFont, Brushes.Black, headerRect, oHeaderStringFormat);
				p_Graphics.ResetTransform();
			}
			catch (Exception exc)
			{
				DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
			}
		}

		private Color[] GetColourArray()
		{
			Color[] oColourArray = new Color[1000];
			Bitmap legendBar;
			try
			{
				legendBar = GetWebUsageChartLegendBar(1000, 1);
				for (int x = 0; x < 1000; x++)
				{
					oColourArray[x] = legendBar.GetPixel(x, 0);
				}
			}
			catch (Exception exc)
			{
				DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
			}
			return oColourArray;
		}
		#endregion
	}
}
