// Stand-in for the Telerik control library (Telerik.Web.UI / Telerik.Charting): RadChart with its series, items,
// axes and the appearance members the web console sets. Written from the console's callers. The chart is drawn
// as inline SVG: bars, a line or a pie of the series items, the x labels and the y axis title; with no items the
// plot area's empty-series message is shown. Appearance members that only tune Telerik's own drawing are kept
// and, where a plain SVG has a use for them (colours, label visibility and rotation, axis mode), applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using Telerik.Charting;
using Telerik.Charting.Styles;

namespace Telerik.Charting.Styles
{
	/// <summary>A length in pixels.</summary>
	public struct Unit
	{
		private readonly double _value;

		public Unit(double value)
		{
			_value = value;
		}

		public double Value
		{
			get { return _value; }
		}

		public static implicit operator Unit(double value)
		{
			return new Unit(value);
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture) + "px";
		}
	}

	public enum AlignedPositions
	{
		None,
		Top,
		Bottom,
		Left,
		Right,
		Center
	}
}

namespace Telerik.Charting
{
	/// <summary>
	/// Only three series types are offered and each is drawn as plain bars, a polyline or a pie;
	/// Telerik's ChartSeriesType also has many others, such as StackedBar, Area, Point and Spline.
	/// </summary>
	public enum ChartSeriesType
	{
		Bar,
		Line,
		Pie
	}

	public enum ChartYAxisMode
	{
		/// <summary>The axis ends at the largest value.</summary>
		Normal,
		/// <summary>The axis leaves room above the largest value.</summary>
		Extended
	}

	// ---------------------------------------------------------------- styles

	public class StyleMargins
	{
		/// <summary>
		/// The margins are stored but never read: the SVG drawing in RadChart uses fixed plot
		/// margins, where Telerik lays out the plot area and its labels by these values.
		/// </summary>
		public Telerik.Charting.Styles.Unit Top { get; set; }
		public Telerik.Charting.Styles.Unit Bottom { get; set; }
		public Telerik.Charting.Styles.Unit Left { get; set; }
		public Telerik.Charting.Styles.Unit Right { get; set; }
	}

	public class StyleDimensions
	{
		private readonly StyleMargins _margins = new StyleMargins();

		public StyleMargins Margins
		{
			get { return _margins; }
		}
	}

	public class StylePosition
	{
		/// <summary>
		/// Stored only; label placement in the SVG drawing does not depend on it, unlike Telerik,
		/// which places labels by their aligned position.
		/// </summary>
		public AlignedPositions AlignedPosition { get; set; }
	}

	public class StyleFill
	{
		public Color MainColor { get; set; }
		/// <summary>
		/// Never read: fills use only MainColor, so no gradient is drawn, where Telerik can blend
		/// MainColor into SecondColor.
		/// </summary>
		public Color SecondColor { get; set; }
	}

	public class StyleTextProperties
	{
		public Color Color { get; set; }
		/// <summary>
		/// Never read: all SVG text uses the fixed Verdana 9 set on the root element, unlike
		/// Telerik, which draws text in the given font.
		/// </summary>
		public Font Font { get; set; }
	}

	public class StyleTextBlock
	{
		private readonly StyleTextProperties _textProperties = new StyleTextProperties();

		public StyleTextProperties TextProperties
		{
			get { return _textProperties; }
		}
	}

	public class StyleGridLine
	{
		public StyleGridLine()
		{
			Visible = true;
		}

		/// <summary>
		/// Stored only; this chart draws no grid lines, so turning minor grid lines on or off
		/// changes nothing, unlike Telerik.
		/// </summary>
		public bool Visible { get; set; }
	}

	public class StyleAxisLabel
	{
		private readonly StyleDimensions _dimensions = new StyleDimensions();
		private readonly StylePosition _position = new StylePosition();

		public StyleDimensions Dimensions
		{
			get { return _dimensions; }
		}

		public StylePosition Position
		{
			get { return _position; }
		}

		public float RotationAngle { get; set; }
	}

	public class StyleAxis
	{
		private readonly StyleAxisLabel _labelAppearance = new StyleAxisLabel();
		private readonly StyleGridLine _minorGridLines = new StyleGridLine();

		public StyleAxisLabel LabelAppearance
		{
			get { return _labelAppearance; }
		}

		public StyleGridLine MinorGridLines
		{
			get { return _minorGridLines; }
		}
	}

	public class StylePlotArea
	{
		private readonly StyleDimensions _dimensions = new StyleDimensions();

		public StyleDimensions Dimensions
		{
			get { return _dimensions; }
		}
	}

	public class StyleSeriesLabel
	{
		public StyleSeriesLabel()
		{
			Visible = true;
		}

		public bool Visible { get; set; }
	}

	public class StyleSeries
	{
		private readonly StyleSeriesLabel _labelAppearance = new StyleSeriesLabel();
		private readonly StyleFill _fillStyle = new StyleFill();
		private readonly StyleTextBlock _textAppearance = new StyleTextBlock();

		public StyleSeries()
		{
			DiameterScale = 0.8;
		}

		public StyleSeriesLabel LabelAppearance
		{
			get { return _labelAppearance; }
		}

		public StyleFill FillStyle
		{
			get { return _fillStyle; }
		}

		public StyleTextBlock TextAppearance
		{
			get { return _textAppearance; }
		}

		/// <summary>Pie diameter as a share of the plot area's smaller side.</summary>
		public double DiameterScale { get; set; }
	}

	public class StyleSeriesItem
	{
		private readonly StyleFill _fillStyle = new StyleFill();

		public StyleFill FillStyle
		{
			get { return _fillStyle; }
		}
	}

	// ---------------------------------------------------------------- text, axes, plot area

	public class ChartTextBlock
	{
		private readonly StyleTextBlock _appearance = new StyleTextBlock();

		public ChartTextBlock()
		{
			Text = string.Empty;
			Visible = true;
		}

		public string Text { get; set; }

		public bool Visible { get; set; }

		public StyleTextBlock Appearance
		{
			get { return _appearance; }
		}
	}

	public class ChartAxisLabel
	{
		private readonly ChartTextBlock _textBlock = new ChartTextBlock();

		public ChartAxisLabel()
		{
			Visible = true;
		}

		public ChartTextBlock TextBlock
		{
			get { return _textBlock; }
		}

		public bool Visible { get; set; }
	}

	public class ChartEmptySeriesMessage
	{
		private readonly ChartTextBlock _textBlock = new ChartTextBlock();

		public ChartTextBlock TextBlock
		{
			get { return _textBlock; }
		}
	}

	public class ChartAxisItem
	{
		public ChartAxisItem()
		{
			Text = string.Empty;
		}

		public ChartAxisItem(string text)
		{
			Text = text ?? string.Empty;
		}

		public string Text { get; set; }
	}

	public class ChartAxisItemsCollection : List<ChartAxisItem>
	{
	}

	public class ChartXAxis
	{
		private readonly StyleAxis _appearance = new StyleAxis();
		private readonly ChartAxisItemsCollection _items = new ChartAxisItemsCollection();

		public ChartXAxis()
		{
			AutoScale = true;
			DataLabelsColumn = string.Empty;
		}

		public StyleAxis Appearance
		{
			get { return _appearance; }
		}

		/// <summary>When false the x labels are the Items added by code.</summary>
		public bool AutoScale { get; set; }

		/// <summary>Data field whose values label the x positions when the chart is data-bound.</summary>
		public string DataLabelsColumn { get; set; }

		public ChartAxisItemsCollection Items
		{
			get { return _items; }
		}
	}

	public class ChartYAxis
	{
		private readonly StyleAxis _appearance = new StyleAxis();
		private readonly ChartAxisLabel _axisLabel = new ChartAxisLabel();

		public StyleAxis Appearance
		{
			get { return _appearance; }
		}

		public ChartAxisLabel AxisLabel
		{
			get { return _axisLabel; }
		}

		public ChartYAxisMode AxisMode { get; set; }
	}

	public class ChartPlotArea
	{
		private readonly StylePlotArea _appearance = new StylePlotArea();
		private readonly ChartEmptySeriesMessage _emptySeriesMessage = new ChartEmptySeriesMessage();
		private readonly ChartXAxis _xAxis = new ChartXAxis();
		private readonly ChartYAxis _yAxis = new ChartYAxis();
		private readonly ChartYAxis _yAxis2 = new ChartYAxis();

		public StylePlotArea Appearance
		{
			get { return _appearance; }
		}

		public ChartEmptySeriesMessage EmptySeriesMessage
		{
			get { return _emptySeriesMessage; }
		}

		public ChartXAxis XAxis
		{
			get { return _xAxis; }
		}

		public ChartYAxis YAxis
		{
			get { return _yAxis; }
		}

		/// <summary>The second y axis (right side); a chart whose YAxis2 has a title draws its later series against their own scale.</summary>
		public ChartYAxis YAxis2
		{
			get { return _yAxis2; }
		}
	}

	// ---------------------------------------------------------------- series

	public class ChartSeriesItem
	{
		private readonly StyleSeriesItem _appearance = new StyleSeriesItem();

		public ChartSeriesItem()
		{
			Label = string.Empty;
		}

		public ChartSeriesItem(double yValue, string label)
		{
			YValue = yValue;
			Label = label ?? string.Empty;
		}

		public double YValue { get; set; }

		public double XValue { get; set; }

		/// <summary>The item's text (pie slice label, or x label when the axis has none).</summary>
		public string Label { get; set; }

		public StyleSeriesItem Appearance
		{
			get { return _appearance; }
		}
	}

	public class ChartSeriesItemsCollection : List<ChartSeriesItem>
	{
	}

	/// <summary>One series of a chart: its items (added by code or by data binding on DataYColumn) and how they are drawn.</summary>
	public class ChartSeries
	{
		private readonly ChartSeriesItemsCollection _items = new ChartSeriesItemsCollection();
		private readonly StyleSeries _appearance = new StyleSeries();

		public ChartSeries()
		{
			Name = string.Empty;
			DataYColumn = string.Empty;
			DataXColumn = string.Empty;
		}

		public string Name { get; set; }

		public ChartSeriesType Type { get; set; }

		public string DataYColumn { get; set; }

		public string DataXColumn { get; set; }

		public ChartSeriesItemsCollection Items
		{
			get { return _items; }
		}

		public StyleSeries Appearance
		{
			get { return _appearance; }
		}

		/// <summary>The plot area of the chart holding the series.</summary>
		public ChartPlotArea PlotArea { get; internal set; }

		public void AddItem(double value, string label)
		{
			_items.Add(new ChartSeriesItem(value, label));
		}

		/// <summary>Removes the items.</summary>
		public void Clear()
		{
			_items.Clear();
		}
	}

	public class ChartSeriesCollection : Collection<ChartSeries>
	{
		private readonly ChartPlotArea _plotArea;

		internal ChartSeriesCollection(ChartPlotArea plotArea)
		{
			_plotArea = plotArea;
		}

		protected override void InsertItem(int index, ChartSeries item)
		{
			item.PlotArea = _plotArea;
			base.InsertItem(index, item);
		}
	}
}

namespace Telerik.Web.UI
{
	/// <summary>A chart of its Series drawn as inline SVG (bars, line or pie); see the file header.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadChart : System.Web.UI.WebControls.WebControl
	{
		private static readonly Color[] Palette =
		{
			Color.FromArgb(215, 157, 32), Color.FromArgb(113, 88, 143), Color.FromArgb(219, 132, 61),
			Color.FromArgb(65, 177, 201), Color.FromArgb(98, 178, 42), Color.FromArgb(155, 38, 174)
		};

		private readonly ChartPlotArea _plotArea = new ChartPlotArea();
		private readonly ChartSeriesCollection _series;
		private readonly List<string> _dataLabels = new List<string>();

		public RadChart() : base(HtmlTextWriterTag.Div)
		{
			_series = new ChartSeriesCollection(_plotArea);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ChartSeriesCollection Series
		{
			get { return _series; }
		}

		public ChartPlotArea PlotArea
		{
			get { return _plotArea; }
		}

		[Browsable(false)]
		public object DataSource { get; set; }

		/// <summary>
		/// Stored but never read by the drawing code, so long texts are never wrapped; in Telerik
		/// this property wraps chart texts that do not fit.
		/// </summary>
		public bool AutoTextWrap { get; set; }

		/// <summary>Fills each series that names a DataYColumn with one item per data row; x labels come from XAxis.DataLabelsColumn.</summary>
		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			if (DataSource == null)
			{
				return;
			}
			IEnumerable rows;
			if (DataSource is DataSet)
			{
				rows = ((DataSet)DataSource).Tables.Count > 0 ? ((DataSet)DataSource).Tables[0].DefaultView : (IEnumerable)new object[0];
			}
			else if (DataSource is IListSource)
			{
				rows = ((IListSource)DataSource).GetList();
			}
			else
			{
				rows = (IEnumerable)DataSource;
			}
			_dataLabels.Clear();
			foreach (ChartSeries series in _series)
			{
				if (series.DataYColumn.Length > 0)
				{
					series.Clear();
				}
			}
			string labelsColumn = _plotArea.XAxis.DataLabelsColumn;
			foreach (object row in rows)
			{
				string label = labelsColumn.Length == 0 ? string.Empty
					: Convert.ToString(DataBinder.GetPropertyValue(row, labelsColumn), CultureInfo.CurrentCulture);
				_dataLabels.Add(label);
				foreach (ChartSeries series in _series)
				{
					if (series.DataYColumn.Length == 0)
					{
						continue;
					}
					ChartSeriesItem item = new ChartSeriesItem(ToDouble(DataBinder.GetPropertyValue(row, series.DataYColumn)), label);
					if (series.DataXColumn.Length > 0)
					{
						item.XValue = ToDouble(DataBinder.GetPropertyValue(row, series.DataXColumn));
					}
					series.Items.Add(item);
				}
			}
		}

		private static double ToDouble(object value)
		{
			return value == null || value is DBNull ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		private int PixelWidth
		{
			get { return Width.IsEmpty ? 400 : (int)Width.Value; }
		}

		private int PixelHeight
		{
			get { return Height.IsEmpty ? 300 : (int)Height.Value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if (CssClass.Length == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadChart");
			}
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int width = PixelWidth;
			int height = PixelHeight;
			StringBuilder svg = new StringBuilder();
			svg.AppendFormat(CultureInfo.InvariantCulture,
				"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\" font-family=\"Verdana\" font-size=\"9\">",
				width, height);
			bool empty = true;
			foreach (ChartSeries series in _series)
			{
				empty &= series.Items.Count == 0;
			}
			if (empty)
			{
				ChartTextBlock message = _plotArea.EmptySeriesMessage.TextBlock;
				if (message.Visible)
				{
					svg.AppendFormat(CultureInfo.InvariantCulture, "<text x=\"{0}\" y=\"{1}\" text-anchor=\"middle\">{2}</text>",
						width / 2, height / 2, HttpUtility.HtmlEncode(message.Text));
				}
			}
			else if (_series[0].Type == ChartSeriesType.Pie)
			{
				DrawPie(svg, _series[0], width, height);
			}
			else
			{
				DrawAxes(svg, width, height);
			}
			svg.Append("</svg>");
			writer.Write(svg.ToString());
		}

		private static string ColorOf(Color color, Color fallback)
		{
			Color c = color.IsEmpty ? fallback : color;
			return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", c.R, c.G, c.B);
		}

		private static string F(double value)
		{
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		}

		private void DrawPie(StringBuilder svg, ChartSeries series, int width, int height)
		{
			double total = 0;
			foreach (ChartSeriesItem item in series.Items)
			{
				total += Math.Max(item.YValue, 0);
			}
			double radius = Math.Min(width, height) * series.Appearance.DiameterScale / 2;
			double cx = width / 2.0, cy = height / 2.0;
			double angle = -Math.PI / 2;
			Color textColor = series.Appearance.TextAppearance.TextProperties.Color;
			for (int i = 0; i < series.Items.Count; i++)
			{
				ChartSeriesItem item = series.Items[i];
				double share = total <= 0 ? 0 : Math.Max(item.YValue, 0) / total;
				double end = angle + share * 2 * Math.PI;
				string fill = ColorOf(item.Appearance.FillStyle.MainColor, Palette[i % Palette.Length]);
				if (share >= 0.9999)
				{
					svg.AppendFormat("<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" fill=\"{3}\"/>", F(cx), F(cy), F(radius), fill);
				}
				else if (share > 0)
				{
					svg.AppendFormat("<path d=\"M{0},{1} L{2},{3} A{4},{4} 0 {5},1 {6},{7} Z\" fill=\"{8}\" stroke=\"#ffffff\"/>",
						F(cx), F(cy), F(cx + radius * Math.Cos(angle)), F(cy + radius * Math.Sin(angle)), F(radius),
						share > 0.5 ? 1 : 0, F(cx + radius * Math.Cos(end)), F(cy + radius * Math.Sin(end)), fill);
				}
				if (share > 0 && item.Label.Length > 0)
				{
					double middle = (angle + end) / 2;
					double lx = cx + (radius + 12) * Math.Cos(middle), ly = cy + (radius + 12) * Math.Sin(middle);
					svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"{2}\" fill=\"{3}\">{4}</text>", F(lx), F(ly),
						Math.Cos(middle) >= 0 ? "start" : "end", ColorOf(textColor, Color.FromArgb(64, 64, 64)), HttpUtility.HtmlEncode(item.Label));
				}
				angle = end;
			}
		}

		private string XLabel(int index, ChartSeries series)
		{
			ChartXAxis axis = _plotArea.XAxis;
			if (axis.Items.Count > 0)
			{
				return index < axis.Items.Count ? axis.Items[index].Text : string.Empty;
			}
			if (index < _dataLabels.Count && _dataLabels[index].Length > 0)
			{
				return _dataLabels[index];
			}
			return index < series.Items.Count ? series.Items[index].Label : string.Empty;
		}

		private void DrawAxes(StringBuilder svg, int width, int height)
		{
			double left = 50, right = 20, top = 15, bottom = 60;
			bool secondAxis = _plotArea.YAxis2.AxisLabel.TextBlock.Text.Length > 0 && _series.Count > 1;
			if (secondAxis)
			{
				right = 50;
			}
			double plotWidth = Math.Max(width - left - right, 10), plotHeight = Math.Max(height - top - bottom, 10);
			int points = 0;
			foreach (ChartSeries series in _series)
			{
				points = Math.Max(points, series.Items.Count);
			}
			// Every bar or line is scaled from zero to the largest value with four evenly spaced
			// ticks, so negative values are flattened to the baseline; Telerik picks its own
			// rounded axis steps and can show negative ranges.
			double maxAll = MaxOf(_series, 0, _series.Count);
			double max1 = secondAxis ? MaxOf(_series, 0, 1) : maxAll;
			double max2 = secondAxis ? MaxOf(_series, 1, _series.Count) : maxAll;
			svg.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{0}\" y2=\"{2}\" stroke=\"#888\"/>", F(left), F(top), F(top + plotHeight));
			svg.AppendFormat("<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{1}\" stroke=\"#888\"/>", F(left), F(top + plotHeight), F(left + plotWidth));
			AxisTitle(svg, _plotArea.YAxis, 12, top + plotHeight / 2);
			AxisScale(svg, max1, left - 4, "end", top, plotHeight);
			if (secondAxis)
			{
				AxisTitle(svg, _plotArea.YAxis2, width - 6, top + plotHeight / 2);
				AxisScale(svg, max2, left + plotWidth + 4, "start", top, plotHeight);
			}
			double slot = points == 0 ? plotWidth : plotWidth / points;
			int barSeries = 0;
			foreach (ChartSeries series in _series)
			{
				barSeries += series.Type == ChartSeriesType.Bar && series.Items.Count > 0 ? 1 : 0;
			}
			int barIndex = 0;
			for (int s = 0; s < _series.Count; s++)
			{
				ChartSeries series = _series[s];
				double max = secondAxis && s > 0 ? max2 : max1;
				Color seriesColor = series.Appearance.FillStyle.MainColor.IsEmpty ? Palette[s % Palette.Length] : series.Appearance.FillStyle.MainColor;
				StringBuilder line = new StringBuilder();
				for (int i = 0; i < series.Items.Count; i++)
				{
					ChartSeriesItem item = series.Items[i];
					double y = top + plotHeight - (max <= 0 ? 0 : Math.Max(item.YValue, 0) / max * plotHeight);
					if (series.Type == ChartSeriesType.Line)
					{
						double x = left + slot * i + slot / 2;
						line.Append(F(x)).Append(',').Append(F(y)).Append(' ');
						continue;
					}
					double barWidth = slot * 0.8 / Math.Max(barSeries, 1);
					double bx = left + slot * i + slot * 0.1 + barWidth * barIndex;
					svg.AppendFormat("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"><title>{5}</title></rect>",
						F(bx), F(y), F(barWidth), F(top + plotHeight - y), ColorOf(item.Appearance.FillStyle.MainColor, seriesColor),
						HttpUtility.HtmlEncode(F(item.YValue)));
					if (series.Appearance.LabelAppearance.Visible)
					{
						svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"middle\">{2}</text>", F(bx + barWidth / 2), F(y - 2), F(item.YValue));
					}
				}
				if (line.Length > 0)
				{
					svg.AppendFormat("<polyline points=\"{0}\" fill=\"none\" stroke=\"{1}\" stroke-width=\"2\"/>", line.ToString().Trim(),
						ColorOf(series.Items[0].Appearance.FillStyle.MainColor, seriesColor));
				}
				if (series.Type == ChartSeriesType.Bar && series.Items.Count > 0)
				{
					barIndex++;
				}
			}
			// Only the rotation angle of the label appearance is applied, turning each x label
			// around its own anchor point; its margins and aligned position are ignored.
			float rotation = _plotArea.XAxis.Appearance.LabelAppearance.RotationAngle;
			int step = Math.Max(1, points / 24);
			for (int i = 0; i < points; i += step)
			{
				string label = XLabel(i, _series[0]);
				if (label.Length == 0)
				{
					continue;
				}
				double x = left + slot * i + slot / 2, y = top + plotHeight + 12;
				if (rotation != 0)
				{
					svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"start\" transform=\"rotate({2} {0} {1})\">{3}</text>",
						F(x), F(y - 6), F(rotation), HttpUtility.HtmlEncode(label));
				}
				else
				{
					svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"middle\">{2}</text>", F(x), F(y), HttpUtility.HtmlEncode(label));
				}
			}
		}

		private static double MaxOf(IList<ChartSeries> series, int from, int to)
		{
			double max = 0;
			for (int s = from; s < to && s < series.Count; s++)
			{
				foreach (ChartSeriesItem item in series[s].Items)
				{
					max = Math.Max(max, item.YValue);
				}
			}
			ChartPlotArea plotArea = from < series.Count ? series[from].PlotArea : null;
			if (plotArea != null && plotArea.YAxis.AxisMode == ChartYAxisMode.Extended)
			{
				max *= 1.1;
			}
			return max;
		}

		private static void AxisTitle(StringBuilder svg, ChartYAxis axis, double x, double y)
		{
			ChartTextBlock title = axis.AxisLabel.TextBlock;
			if (!axis.AxisLabel.Visible || !title.Visible || title.Text.Length == 0)
			{
				return;
			}
			svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"middle\" fill=\"{2}\" transform=\"rotate(-90 {0} {1})\">{3}</text>",
				F(x), F(y), ColorOf(title.Appearance.TextProperties.Color, Color.FromArgb(64, 64, 64)), HttpUtility.HtmlEncode(title.Text));
		}

		private static void AxisScale(StringBuilder svg, double max, double x, string anchor, double top, double plotHeight)
		{
			for (int i = 0; i <= 4; i++)
			{
				double value = max * i / 4;
				double y = top + plotHeight - plotHeight * i / 4;
				svg.AppendFormat("<text x=\"{0}\" y=\"{1}\" text-anchor=\"{2}\">{3}</text>", F(x), F(y + 3), anchor, F(value));
			}
		}
	}
}
