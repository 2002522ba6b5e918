// Stand-in for the Telerik control library (Telerik.Web.UI): RadGrid and its table views, columns, items and
// events. Written from the web console's callers. The grid renders a plain HTML table: a header row whose
// sortable titles post back (SortCommand), one row per data item, and for hierarchical grids an expand link that
// binds the declared detail table below the row (DetailTableDataBind). Rows are rebuilt from view state on
// post-back, so template controls, commands and Items work as on the first request. Sorting and paging of the data
// are left to the page (the console cancels the built-in sort and queries its data sorted).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>
	/// Imitates RadGrid by building each GridTableView as a table of GridItem rows. DataBind
	/// resolves the DataSource to an enumerable of rows and adds a header row and one GridDataItem
	/// per row, whose cells the columns create with InitializeCell and fill with BindCell. Each
	/// row's ID, data keys and expanded flag go into view state, so LoadViewState can rebuild the
	/// rows on post-back without the data. Clicks inside a row bubble up to RadGrid as
	/// GridCommandEventArgs and raise ItemCommand, DeleteCommand or expand the row. Header links
	/// post back to the table view, which has RadGrid raise SortCommand.
	/// </summary>
	public enum GridSortOrder
	{
		None,
		Ascending,
		Descending
	}

	public class GridSortExpression
	{
		public GridSortExpression()
		{
			FieldName = string.Empty;
		}

		public string FieldName { get; set; }

		public GridSortOrder SortOrder { get; set; }

		/// <summary>Sets the order from its name ("Ascending", "Descending", "None", or "ASC"/"DESC").</summary>
		public void SetSortOrder(string sortOrder)
		{
			string order = (sortOrder ?? string.Empty).Trim();
			if (order.Equals("ASC", StringComparison.OrdinalIgnoreCase))
			{
				SortOrder = GridSortOrder.Ascending;
			}
			else if (order.Equals("DESC", StringComparison.OrdinalIgnoreCase))
			{
				SortOrder = GridSortOrder.Descending;
			}
			else
			{
				SortOrder = (GridSortOrder)Enum.Parse(typeof(GridSortOrder), order, true);
			}
		}
	}

	public class GridSortExpressionCollection : List<GridSortExpression>
	{
		/// <summary>Adds the expression, replacing one on the same field.</summary>
		public void AddSortExpression(GridSortExpression expression)
		{
			RemoveAll(e => e.FieldName == expression.FieldName);
			Add(expression);
		}

		internal GridSortExpression Find(string fieldName)
		{
			return Find(e => e.FieldName == fieldName);
		}
	}

	// ---------------------------------------------------------------- columns

	/// <summary>A column of a table view; its settings are kept in view state.</summary>
	public abstract class GridColumn : IStateManager
	{
		private readonly StateBag _viewState = new StateBag();
		private TableItemStyle _itemStyle;
		private TableItemStyle _headerStyle;
		private bool _tracking;

		protected StateBag ViewState
		{
			get { return _viewState; }
		}

		public virtual string UniqueName
		{
			get { return (string)ViewState["UniqueName"] ?? string.Empty; }
			set { ViewState["UniqueName"] = value; }
		}

		public string HeaderText
		{
			get { return (string)ViewState["HeaderText"] ?? string.Empty; }
			set { ViewState["HeaderText"] = value; }
		}

		public virtual string SortExpression
		{
			get { return (string)ViewState["SortExpression"] ?? string.Empty; }
			set { ViewState["SortExpression"] = value; }
		}

		public bool Visible
		{
			get { return ViewState["Visible"] == null || (bool)ViewState["Visible"]; }
			set { ViewState["Visible"] = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TableItemStyle ItemStyle
		{
			get
			{
				if (_itemStyle == null)
				{
					_itemStyle = new TableItemStyle();
					if (_tracking)
					{
						((IStateManager)_itemStyle).TrackViewState();
					}
				}
				return _itemStyle;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TableItemStyle HeaderStyle
		{
			get
			{
				if (_headerStyle == null)
				{
					_headerStyle = new TableItemStyle();
					if (_tracking)
					{
						((IStateManager)_headerStyle).TrackViewState();
					}
				}
				return _headerStyle;
			}
		}

		/// <summary>Creates the controls of a data cell (before ItemCreated).</summary>
		public virtual void InitializeCell(TableCell cell, GridDataItem item)
		{
		}

		/// <summary>Fills a data cell from the row's data object.</summary>
		public virtual void BindCell(TableCell cell, GridDataItem item, object dataItem)
		{
		}

		internal void RenderHeader(TableCell cell, GridTableView owner)
		{
			if (_headerStyle != null)
			{
				cell.MergeStyle(_headerStyle);
			}
			if (cell.HasControls() || cell.Text.Length > 0)
			{
				return;
			}
			RadGrid grid = owner.OwnerGrid;
			string text = HeaderText.Length == 0 ? "&nbsp;" : HttpUtility.HtmlEncode(HeaderText);
			if (grid != null && grid.AllowSorting && SortExpression.Length > 0)
			{
				string arrow = string.Empty;
				GridSortExpression current = owner.SortExpressions.Find(SortExpression);
				if (current != null && current.SortOrder == GridSortOrder.Ascending)
				{
					arrow = " &#9650;";
				}
				else if (current != null && current.SortOrder == GridSortOrder.Descending)
				{
					arrow = " &#9660;";
				}
				string href = "javascript:" + owner.Page.ClientScript.GetPostBackEventReference(owner, "Sort$" + SortExpression);
				cell.Text = "<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\">" + text + "</a>" + arrow;
			}
			else
			{
				cell.Text = text;
			}
		}

		internal static object Eval(object dataItem, string field)
		{
			if (dataItem == null || string.IsNullOrEmpty(field))
			{
				return null;
			}
			return DataBinder.GetPropertyValue(dataItem, field);
		}

		internal static string Format(object value, string format)
		{
			if (value == null || value is DBNull)
			{
				return string.Empty;
			}
			if (!string.IsNullOrEmpty(format))
			{
				return string.Format(CultureInfo.CurrentCulture, format, value);
			}
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		bool IStateManager.IsTrackingViewState
		{
			get { return _tracking; }
		}

		void IStateManager.TrackViewState()
		{
			_tracking = true;
			((IStateManager)_viewState).TrackViewState();
			if (_itemStyle != null)
			{
				((IStateManager)_itemStyle).TrackViewState();
			}
			if (_headerStyle != null)
			{
				((IStateManager)_headerStyle).TrackViewState();
			}
		}

		object IStateManager.SaveViewState()
		{
			object own = ((IStateManager)_viewState).SaveViewState();
			object item = _itemStyle == null ? null : ((IStateManager)_itemStyle).SaveViewState();
			object header = _headerStyle == null ? null : ((IStateManager)_headerStyle).SaveViewState();
			if (own == null && item == null && header == null)
			{
				return null;
			}
			return new Triplet(own, item, header);
		}

		void IStateManager.LoadViewState(object state)
		{
			Triplet t = state as Triplet;
			if (t == null)
			{
				return;
			}
			if (t.First != null)
			{
				((IStateManager)_viewState).LoadViewState(t.First);
			}
			if (t.Second != null)
			{
				((IStateManager)ItemStyle).LoadViewState(t.Second);
			}
			if (t.Third != null)
			{
				((IStateManager)HeaderStyle).LoadViewState(t.Third);
			}
		}
	}

	/// <summary>Shows a data field as cell text (DataFormatString applies); sorts on DataField unless told.</summary>
	public class GridBoundColumn : GridColumn
	{
		public string DataField
		{
			get { return (string)ViewState["DataField"] ?? string.Empty; }
			set { ViewState["DataField"] = value; }
		}

		public string DataFormatString
		{
			get { return (string)ViewState["DataFormatString"] ?? string.Empty; }
			set { ViewState["DataFormatString"] = value; }
		}

		public override string UniqueName
		{
			get { return ViewState["UniqueName"] != null ? base.UniqueName : DataField; }
			set { base.UniqueName = value; }
		}

		public override string SortExpression
		{
			get { return ViewState["SortExpression"] != null ? base.SortExpression : DataField; }
			set { base.SortExpression = value; }
		}

		public override void BindCell(TableCell cell, GridDataItem item, object dataItem)
		{
			string text = Format(Eval(dataItem, DataField), DataFormatString);
			cell.Text = text.Length == 0 ? "&nbsp;" : text;
		}
	}

	/// <summary>Instantiates ItemTemplate in each data cell; the template binds with the item as container.</summary>
	public class GridTemplateColumn : GridColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(GridItem))]
		[Browsable(false)]
		public ITemplate ItemTemplate { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(GridItem))]
		[Browsable(false)]
		public ITemplate HeaderTemplate { get; set; }

		public override void InitializeCell(TableCell cell, GridDataItem item)
		{
			if (ItemTemplate != null)
			{
				ItemTemplate.InstantiateIn(cell);
			}
		}
	}

	public enum GridButtonColumnType
	{
		LinkButton,
		PushButton,
		ImageButton
	}

	/// <summary>A button in each data cell whose click raises ItemCommand with CommandName (and DeleteCommand for "Delete").</summary>
	public class GridButtonColumn : GridColumn
	{
		public string CommandName
		{
			get { return (string)ViewState["CommandName"] ?? string.Empty; }
			set { ViewState["CommandName"] = value; }
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		public string DataTextField
		{
			get { return (string)ViewState["DataTextField"] ?? string.Empty; }
			set { ViewState["DataTextField"] = value; }
		}

		public GridButtonColumnType ButtonType
		{
			get { return ViewState["ButtonType"] == null ? GridButtonColumnType.LinkButton : (GridButtonColumnType)ViewState["ButtonType"]; }
			set { ViewState["ButtonType"] = value; }
		}

		/// <summary>The image of an ImageButton column.</summary>
		public string ImageUrl
		{
			get { return (string)ViewState["ImageUrl"] ?? string.Empty; }
			set { ViewState["ImageUrl"] = value; }
		}

		public override void InitializeCell(TableCell cell, GridDataItem item)
		{
			switch (ButtonType)
			{
				case GridButtonColumnType.ImageButton:
					ImageButton image = new ImageButton();
					cell.Controls.Add(image);
					image.CommandName = CommandName;
					image.ImageUrl = ImageUrl;
					image.AlternateText = Text;
					break;
				case GridButtonColumnType.PushButton:
					Button button = new Button();
					cell.Controls.Add(button);
					button.CommandName = CommandName;
					button.Text = Text;
					break;
				default:
					LinkButton link = new LinkButton();
					cell.Controls.Add(link);
					link.CommandName = CommandName;
					link.Text = Text;
					break;
			}
		}

		public override void BindCell(TableCell cell, GridDataItem item, object dataItem)
		{
			if (DataTextField.Length == 0 || cell.Controls.Count == 0)
			{
				return;
			}
			string text = Format(Eval(dataItem, DataTextField), null);
			if (cell.Controls[0] is LinkButton)
			{
				((LinkButton)cell.Controls[0]).Text = text;
			}
			else if (cell.Controls[0] is Button)
			{
				((Button)cell.Controls[0]).Text = text;
			}
			else if (cell.Controls[0] is ImageButton)
			{
				((ImageButton)cell.Controls[0]).AlternateText = text;
			}
		}
	}

	/// <summary>A link in each data cell: text from DataTextField (or Text), address from DataNavigateUrlFields.</summary>
	public class GridHyperLinkColumn : GridColumn
	{
		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		public string DataTextField
		{
			get { return (string)ViewState["DataTextField"] ?? string.Empty; }
			set { ViewState["DataTextField"] = value; }
		}

		public string NavigateUrl
		{
			get { return (string)ViewState["NavigateUrl"] ?? string.Empty; }
			set { ViewState["NavigateUrl"] = value; }
		}

		[TypeConverter(typeof(StringArrayConverter))]
		public string[] DataNavigateUrlFields
		{
			get { return (string[])ViewState["DataNavigateUrlFields"] ?? new string[0]; }
			set { ViewState["DataNavigateUrlFields"] = value; }
		}

		public string DataNavigateUrlFormatString
		{
			get { return (string)ViewState["DataNavigateUrlFormatString"] ?? string.Empty; }
			set { ViewState["DataNavigateUrlFormatString"] = value; }
		}

		public override void InitializeCell(TableCell cell, GridDataItem item)
		{
			HyperLink link = new HyperLink();
			cell.Controls.Add(link);
			link.Text = Text;
			link.NavigateUrl = NavigateUrl;
		}

		public override void BindCell(TableCell cell, GridDataItem item, object dataItem)
		{
			HyperLink link = (HyperLink)cell.Controls[0];
			if (DataTextField.Length > 0)
			{
				link.Text = Format(Eval(dataItem, DataTextField), null);
			}
			string[] fields = DataNavigateUrlFields;
			if (fields.Length > 0)
			{
				object[] values = new object[fields.Length];
				for (int i = 0; i < fields.Length; i++)
				{
					values[i] = Eval(dataItem, fields[i]);
				}
				string format = DataNavigateUrlFormatString.Length > 0 ? DataNavigateUrlFormatString : "{0}";
				link.NavigateUrl = string.Format(CultureInfo.InvariantCulture, format, values);
			}
		}
	}

	public class GridColumnCollection : List<GridColumn>
	{
		/// <summary>The column with this UniqueName; throws when there is none.</summary>
		public GridColumn FindByUniqueName(string uniqueName)
		{
			GridColumn column = FindByUniqueNameSafe(uniqueName);
			if (column == null)
			{
				throw new ArgumentException("No column with UniqueName '" + uniqueName + "'.", "uniqueName");
			}
			return column;
		}

		/// <summary>The column with this UniqueName, or null.</summary>
		public GridColumn FindByUniqueNameSafe(string uniqueName)
		{
			return Find(c => c.UniqueName == uniqueName);
		}
	}

	// ---------------------------------------------------------------- items

	/// <summary>A row of a table view. Cells[0] and Cells[1] are the expand and row-indicator cells; the columns follow.</summary>
	public class GridItem : TableRow, INamingContainer, IDataItemContainer
	{
		private readonly GridTableView _owner;
		private readonly int _itemIndex;

		public GridItem(GridTableView ownerTableView, int itemIndex)
		{
			_owner = ownerTableView;
			_itemIndex = itemIndex;
		}

		public GridTableView OwnerTableView
		{
			get { return _owner; }
		}

		public int ItemIndex
		{
			get { return _itemIndex; }
		}

		public virtual object DataItem { get; set; }

		int IDataItemContainer.DataItemIndex
		{
			get { return _itemIndex; }
		}

		int IDataItemContainer.DisplayIndex
		{
			get { return _itemIndex; }
		}

		protected override bool OnBubbleEvent(object source, EventArgs args)
		{
			CommandEventArgs command = args as CommandEventArgs;
			if (command != null && !(args is GridCommandEventArgs))
			{
				RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, command));
				return true;
			}
			return false;
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			List<GridColumn> columns = _owner.RenderColumns;
			bool expandCell = _owner.DetailTables.Count > 0;
			for (int i = 0; i < Cells.Count; i++)
			{
				if (i == 0 && !expandCell || i == 1)
				{
					continue;
				}
				if (i >= 2 && i - 2 < columns.Count)
				{
					GridColumn column = columns[i - 2];
					if (!column.Visible)
					{
						continue;
					}
					if (!(this is GridHeaderItem) && !column.ItemStyle.IsEmpty)
					{
						Cells[i].MergeStyle(column.ItemStyle);
					}
				}
				Cells[i].RenderControl(writer);
			}
		}
	}

	public class GridHeaderItem : GridItem
	{
		public GridHeaderItem(GridTableView ownerTableView) : base(ownerTableView, -1)
		{
		}
	}

	/// <summary>A data row; item["UniqueName"] is the column's cell, GetDataKeyValue the row's DataKeyNames values.</summary>
	public class GridDataItem : GridItem
	{
		private readonly Dictionary<string, object> _keys = new Dictionary<string, object>();

		public GridDataItem(GridTableView ownerTableView, int itemIndex) : base(ownerTableView, itemIndex)
		{
		}

		public TableCell this[string columnUniqueName]
		{
			get
			{
				List<GridColumn> columns = OwnerTableView.RenderColumns;
				for (int i = 0; i < columns.Count; i++)
				{
					if (columns[i].UniqueName == columnUniqueName)
					{
						return Cells[i + 2];
					}
				}
				// An unknown name throws ArgumentException in this stub; Telerik throws its own
				// GridException for a column it cannot find.
				throw new ArgumentException("No column with UniqueName '" + columnUniqueName + "'.", "columnUniqueName");
			}
		}

		internal bool Expanded { get; set; }

		internal Dictionary<string, object> Keys
		{
			get { return _keys; }
		}

		public object GetDataKeyValue(string keyName)
		{
			object value;
			return _keys.TryGetValue(keyName, out value) ? value : null;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute("data-item-index", ItemIndex.ToString(CultureInfo.InvariantCulture));
			RadGrid grid = OwnerTableView.OwnerGrid;
			if (grid == null)
			{
				return;
			}
			GridClientEvents events = grid.ClientSettings.ClientEvents;
			AddHandler(writer, "onclick", events.OnRowClick, string.Empty);
			AddHandler(writer, "onmouseover", events.OnRowMouseOver, string.Empty);
			AddHandler(writer, "oncontextmenu", events.OnRowContextMenu, " return false;");
		}

		private void AddHandler(HtmlTextWriter writer, string name, string function, string tail)
		{
			if (!string.IsNullOrEmpty(function) && Attributes[name] == null)
			{
				writer.AddAttribute(name, function + "(this, event);" + tail);
			}
		}
	}

	/// <summary>The row under an expanded data item holding its detail table.</summary>
	public class GridNestedViewItem : GridItem
	{
		public GridNestedViewItem(GridTableView ownerTableView, int itemIndex) : base(ownerTableView, itemIndex)
		{
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int span = 1;
			foreach (GridColumn column in OwnerTableView.RenderColumns)
			{
				span += column.Visible ? 1 : 0;
			}
			Cells[0].ColumnSpan = span;
			RenderChildren(writer);
		}
	}

	public class GridTableCell : TableCell
	{
	}

	public class GridDataItemCollection : List<GridDataItem>
	{
	}

	public class GridTableViewCollection : List<GridTableView>
	{
	}

	// ---------------------------------------------------------------- events

	public class GridItemEventArgs : EventArgs
	{
		private readonly GridItem _item;

		public GridItemEventArgs(GridItem item)
		{
			_item = item;
		}

		public GridItem Item
		{
			get { return _item; }
		}
	}

	public class GridCommandEventArgs : CommandEventArgs
	{
		private readonly GridItem _item;
		private readonly object _commandSource;

		public GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs) : base(originalArgs)
		{
			_item = item;
			_commandSource = commandSource;
		}

		public GridItem Item
		{
			get { return _item; }
		}

		public object CommandSource
		{
			get { return _commandSource; }
		}

		public bool Canceled { get; set; }
	}

	public class GridSortCommandEventArgs : GridCommandEventArgs
	{
		private readonly string _sortExpression;
		/// <summary>
		/// Telerik exposes this as OldSortOrder; this stub keeps it but has no property for it.
		/// </summary>
		private readonly GridSortOrder _oldSortOrder;
		private readonly GridSortOrder _newSortOrder;

		public GridSortCommandEventArgs(GridItem item, object commandSource, string sortExpression, GridSortOrder oldSortOrder, GridSortOrder newSortOrder)
			: base(item, commandSource, new CommandEventArgs("Sort", sortExpression))
		{
			_sortExpression = sortExpression;
			_oldSortOrder = oldSortOrder;
			_newSortOrder = newSortOrder;
		}

		public string SortExpression
		{
			get { return _sortExpression; }
		}

		public GridSortOrder NewSortOrder
		{
			get { return _newSortOrder; }
		}
	}

	public class GridDetailTableDataBindEventArgs : EventArgs
	{
		private readonly GridTableView _detailTableView;

		public GridDetailTableDataBindEventArgs(GridTableView detailTableView)
		{
			_detailTableView = detailTableView;
		}

		public GridTableView DetailTableView
		{
			get { return _detailTableView; }
		}

		public bool Canceled { get; set; }
	}

	public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
	public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);
	public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);
	public delegate void GridDetailTableDataBindEventHandler(object sender, GridDetailTableDataBindEventArgs e);

	// ---------------------------------------------------------------- client settings

	/// <summary>Names of client functions called on row events; each row calls them as fn(row, event).</summary>
	public class GridClientEvents
	{
		private readonly StateBag _state;

		internal GridClientEvents(StateBag state)
		{
			_state = state;
		}

		public string OnRowClick
		{
			get { return (string)_state["OnRowClick"] ?? string.Empty; }
			set { _state["OnRowClick"] = value; }
		}

		public string OnRowMouseOver
		{
			get { return (string)_state["OnRowMouseOver"] ?? string.Empty; }
			set { _state["OnRowMouseOver"] = value; }
		}

		public string OnRowContextMenu
		{
			get { return (string)_state["OnRowContextMenu"] ?? string.Empty; }
			set { _state["OnRowContextMenu"] = value; }
		}
	}

	public class GridClientSettings
	{
		private readonly GridClientEvents _clientEvents;

		internal GridClientSettings(StateBag state)
		{
			_clientEvents = new GridClientEvents(state);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		public GridClientEvents ClientEvents
		{
			get { return _clientEvents; }
		}
	}

	// ---------------------------------------------------------------- table view

	/// <summary>
	/// One table of the grid (the master table, or a detail table under an expanded row). Declared detail tables
	/// are patterns: each expanded row gets its own instance that shares the pattern's columns.
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class GridTableView : WebControl, INamingContainer, IPostBackEventHandler
	{
		private GridColumnCollection _columns = new GridColumnCollection();
		private GridTableViewCollection _detailTables = new GridTableViewCollection();
		private readonly GridSortExpressionCollection _sortExpressions = new GridSortExpressionCollection();
		private readonly GridDataItemCollection _items = new GridDataItemCollection();
		private List<GridColumn> _autoColumns;
		private RadGrid _ownerGrid;
		private GridTableView _pattern;

		public GridTableView() : base(HtmlTextWriterTag.Table)
		{
		}

		internal GridTableView(RadGrid ownerGrid) : this()
		{
			_ownerGrid = ownerGrid;
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridColumnCollection Columns
		{
			get { return _columns; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridTableViewCollection DetailTables
		{
			get { return _detailTables; }
		}

		[TypeConverter(typeof(StringArrayConverter))]
		public string[] DataKeyNames { get; set; }

		public string Name { get; set; }

		[Browsable(false)]
		public object DataSource { get; set; }

		public GridSortExpressionCollection SortExpressions
		{
			get { return _sortExpressions; }
		}

		public GridDataItemCollection Items
		{
			get { return _items; }
		}

		/// <summary>The expanded row a detail table stands under (null for the master table).</summary>
		public GridDataItem ParentItem { get; private set; }

		public RadGrid OwnerGrid
		{
			get { return _ownerGrid; }
		}

		internal List<GridColumn> RenderColumns
		{
			get { return _autoColumns ?? _columns; }
		}

		internal void SetOwner(RadGrid grid)
		{
			_ownerGrid = grid;
			foreach (GridTableView detail in _detailTables)
			{
				detail.SetOwner(grid);
			}
		}

		/// <summary>A new table for the detail rows of parentItem, made from this declared pattern.</summary>
		internal GridTableView CreateDetailInstance(GridDataItem parentItem)
		{
			GridTableView instance = new GridTableView(_ownerGrid);
			instance._pattern = this;
			instance._columns = _columns;
			instance._detailTables = _detailTables;
			instance.DataKeyNames = DataKeyNames;
			instance.Name = Name;
			instance.CssClass = CssClass;
			instance.Width = Width;
			instance.ParentItem = parentItem;
			instance.ID = "D";
			return instance;
		}

		/// <summary>Binds the table again when it has a DataSource.</summary>
		public void Rebind()
		{
			// Without a DataSource this stub does nothing, and it has no NeedDataSource event.
			// Telerik's Rebind raises NeedDataSource and binds whatever the handler supplies.
			if (DataSource != null)
			{
				DataBind();
			}
		}

		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			BindData(ResolveData(DataSource));
		}

		// -- building

		private static IEnumerable ResolveData(object source)
		{
			if (source == null)
			{
				return new object[0];
			}
			DataSet set = source as DataSet;
			if (set != null)
			{
				return set.Tables.Count == 0 ? (IEnumerable)new object[0] : set.Tables[0].DefaultView;
			}
			DataTable table = source as DataTable;
			if (table != null)
			{
				return table.DefaultView;
			}
			IListSource listSource = source as IListSource;
			if (listSource != null)
			{
				return listSource.GetList();
			}
			IEnumerable enumerable = source as IEnumerable;
			if (enumerable != null)
			{
				return enumerable;
			}
			throw new ArgumentException("DataSource must be a DataSet, DataTable, IListSource or IEnumerable.");
		}

		private void BindData(IEnumerable data)
		{
			Controls.Clear();
			ClearChildViewState();
			_items.Clear();
			List<object> rows = new List<object>();
			foreach (object row in data)
			{
				rows.Add(row);
			}
			_autoColumns = null;
			if (_columns.Count == 0 && _pattern == null && _ownerGrid != null && _ownerGrid.AutoGenerateColumns)
			{
				_autoColumns = AutoColumns(data, rows);
			}
			GridHeaderItem header = AddHeader();
			header.DataBind();
			if (_ownerGrid != null)
			{
				_ownerGrid.RaiseItemDataBound(new GridItemEventArgs(header));
			}
			for (int i = 0; i < rows.Count; i++)
			{
				GridDataItem item = CreateDataItem(i, null);
				item.DataItem = rows[i];
				if (DataKeyNames != null)
				{
					foreach (string key in DataKeyNames)
					{
						item.Keys[key] = GridColumn.Eval(rows[i], key);
					}
				}
				List<GridColumn> columns = RenderColumns;
				for (int c = 0; c < columns.Count; c++)
				{
					columns[c].BindCell(item.Cells[c + 2], item, rows[i]);
				}
				item.DataBind();
				if (_ownerGrid != null)
				{
					_ownerGrid.RaiseItemDataBound(new GridItemEventArgs(item));
				}
			}
		}

		private static List<GridColumn> AutoColumns(IEnumerable data, List<object> rows)
		{
			List<GridColumn> columns = new List<GridColumn>();
			PropertyDescriptorCollection properties = null;
			ITypedList typed = data as ITypedList;
			if (typed != null)
			{
				properties = typed.GetItemProperties(new PropertyDescriptor[0]);
			}
			else if (rows.Count > 0)
			{
				properties = TypeDescriptor.GetProperties(rows[0]);
			}
			if (properties != null)
			{
				foreach (PropertyDescriptor property in properties)
				{
					GridBoundColumn column = new GridBoundColumn();
					column.DataField = property.Name;
					column.HeaderText = property.Name;
					columns.Add(column);
				}
			}
			return columns;
		}

		private GridHeaderItem AddHeader()
		{
			GridHeaderItem header = new GridHeaderItem(this);
			header.ID = "H";
			Controls.Add(header);
			header.Cells.Add(new TableHeaderCell());
			header.Cells.Add(new TableHeaderCell());
			foreach (GridColumn column in RenderColumns)
			{
				TableHeaderCell cell = new TableHeaderCell();
				header.Cells.Add(cell);
				GridTemplateColumn template = column as GridTemplateColumn;
				if (template != null && template.HeaderTemplate != null)
				{
					template.HeaderTemplate.InstantiateIn(cell);
				}
			}
			if (_ownerGrid != null)
			{
				_ownerGrid.RaiseItemCreated(new GridItemEventArgs(header));
			}
			return header;
		}

		private GridDataItem CreateDataItem(int index, string savedID)
		{
			// fixed IDs, so that rows keep their names when a detail row is put in between
			GridDataItem item = new GridDataItem(this, index);
			item.ID = "R" + index.ToString(CultureInfo.InvariantCulture);
			Controls.Add(item);
			_items.Add(item);
			GridTableCell expand = new GridTableCell();
			item.Cells.Add(expand);
			item.Cells.Add(new GridTableCell());
			if (_detailTables.Count > 0)
			{
				LinkButton toggle = new LinkButton();
				expand.Controls.Add(toggle);
				toggle.CommandName = "ExpandCollapse";
				toggle.Text = "+";
			}
			foreach (GridColumn column in RenderColumns)
			{
				GridTableCell cell = new GridTableCell();
				item.Cells.Add(cell);
				column.InitializeCell(cell, item);
			}
			if (savedID != null)
			{
				item.ID = savedID;
			}
			if (_ownerGrid != null)
			{
				_ownerGrid.RaiseItemCreated(new GridItemEventArgs(item));
			}
			return item;
		}

		/// <summary>Expands or collapses the detail table under item (binding it through DetailTableDataBind).</summary>
		internal void SetExpanded(GridDataItem item, bool expanded)
		{
			if (_detailTables.Count == 0 || item.Expanded == expanded)
			{
				return;
			}
			item.Expanded = expanded;
			LinkButton toggle = item.Cells[0].Controls.Count > 0 ? item.Cells[0].Controls[0] as LinkButton : null;
			if (toggle != null)
			{
				toggle.Text = expanded ? "-" : "+";
			}
			int index = Controls.IndexOf(item);
			if (!expanded)
			{
				if (index + 1 < Controls.Count && Controls[index + 1] is GridNestedViewItem)
				{
					Controls.RemoveAt(index + 1);
				}
				return;
			}
			GridTableView detail = AddNestedView(item, index);
			GridDetailTableDataBindEventArgs args = new GridDetailTableDataBindEventArgs(detail);
			if (_ownerGrid != null)
			{
				_ownerGrid.RaiseDetailTableDataBind(args);
			}
			if (!args.Canceled)
			{
				detail.DataBind();
			}
		}

		private GridTableView AddNestedView(GridDataItem item, int index)
		{
			GridNestedViewItem nested = new GridNestedViewItem(this, item.ItemIndex);
			nested.ID = "N" + item.ItemIndex.ToString(CultureInfo.InvariantCulture);
			Controls.AddAt(index + 1, nested);
			TableCell cell = new TableCell();
			nested.Cells.Add(cell);
			// Only the first declared detail table is instantiated under the row in this stub;
			// Telerik shows each detail table declared at this level.
			GridTableView detail = _detailTables[0].CreateDetailInstance(item);
			cell.Controls.Add(detail);
			return detail;
		}

		// -- state: rows are kept as (ID, data keys, expanded) and rebuilt on post-back

		protected override object SaveViewState()
		{
			object own = base.SaveViewState();
			ArrayList columnStates = null;
			if (_pattern == null)
			{
				columnStates = new ArrayList();
				SaveColumns(this, columnStates);
			}
			ArrayList sort = new ArrayList();
			foreach (GridSortExpression expression in _sortExpressions)
			{
				sort.Add(new Pair(expression.FieldName, (int)expression.SortOrder));
			}
			ArrayList rows = new ArrayList();
			foreach (GridDataItem item in _items)
			{
				ArrayList keys = new ArrayList();
				foreach (KeyValuePair<string, object> key in item.Keys)
				{
					keys.Add(new Pair(key.Key, key.Value));
				}
				rows.Add(new Triplet(item.ID, keys, item.Expanded));
			}
			ArrayList auto = null;
			if (_autoColumns != null)
			{
				auto = new ArrayList();
				foreach (GridColumn column in _autoColumns)
				{
					auto.Add(((GridBoundColumn)column).DataField);
				}
			}
			return new object[] { own, columnStates, sort, rows, auto, Controls.Count > 0 };
		}

		private static void SaveColumns(GridTableView view, ArrayList states)
		{
			foreach (GridColumn column in view._columns)
			{
				states.Add(((IStateManager)column).SaveViewState());
			}
			foreach (GridTableView detail in view._detailTables)
			{
				SaveColumns(detail, states);
			}
		}

		private static void LoadColumns(GridTableView view, ArrayList states, ref int index)
		{
			foreach (GridColumn column in view._columns)
			{
				if (index < states.Count && states[index] != null)
				{
					((IStateManager)column).LoadViewState(states[index]);
				}
				index++;
			}
			foreach (GridTableView detail in view._detailTables)
			{
				LoadColumns(detail, states, ref index);
			}
		}

		private static void TrackColumns(GridTableView view)
		{
			foreach (GridColumn column in view._columns)
			{
				((IStateManager)column).TrackViewState();
			}
			foreach (GridTableView detail in view._detailTables)
			{
				TrackColumns(detail);
			}
		}

		protected override void TrackViewState()
		{
			base.TrackViewState();
			if (_pattern == null)
			{
				TrackColumns(this);
			}
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = savedState as object[];
			if (state == null)
			{
				base.LoadViewState(savedState);
				return;
			}
			base.LoadViewState(state[0]);
			if (state[1] != null)
			{
				int index = 0;
				LoadColumns(this, (ArrayList)state[1], ref index);
			}
			_sortExpressions.Clear();
			foreach (Pair pair in (ArrayList)state[2])
			{
				GridSortExpression expression = new GridSortExpression();
				expression.FieldName = (string)pair.First;
				expression.SortOrder = (GridSortOrder)(int)pair.Second;
				_sortExpressions.Add(expression);
			}
			if (state[4] != null)
			{
				_autoColumns = new List<GridColumn>();
				foreach (string field in (ArrayList)state[4])
				{
					GridBoundColumn column = new GridBoundColumn();
					column.DataField = field;
					column.HeaderText = field;
					_autoColumns.Add(column);
				}
			}
			if ((bool)state[5])
			{
				Rebuild((ArrayList)state[3]);
			}
		}

		private void Rebuild(ArrayList rows)
		{
			Controls.Clear();
			_items.Clear();
			AddHeader();
			for (int i = 0; i < rows.Count; i++)
			{
				Triplet row = (Triplet)rows[i];
				GridDataItem item = CreateDataItem(i, (string)row.First);
				foreach (Pair key in (ArrayList)row.Second)
				{
					item.Keys[(string)key.First] = key.Second;
				}
				if ((bool)row.Third && _detailTables.Count > 0)
				{
					// the detail instance restores its own rows from its view state
					item.Expanded = true;
					AddNestedView(item, Controls.IndexOf(item));
				}
			}
		}

		// -- rendering

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (CssClass.Length == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, _pattern == null ? "rgMasterTable" : "rgDetailTable");
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (Control control in Controls)
			{
				GridHeaderItem header = control as GridHeaderItem;
				if (header != null)
				{
					for (int i = 0; i < RenderColumns.Count; i++)
					{
						RenderColumns[i].RenderHeader(header.Cells[i + 2], this);
					}
					writer.RenderBeginTag(HtmlTextWriterTag.Thead);
					header.RenderControl(writer);
					writer.RenderEndTag();
					writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
				}
				else
				{
					control.RenderControl(writer);
				}
			}
			if (_items.Count == 0)
			{
				int span = 0;
				foreach (GridColumn column in RenderColumns)
				{
					span += column.Visible ? 1 : 0;
				}
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgNoRecords");
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(span, 1).ToString(CultureInfo.InvariantCulture));
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.WriteEncodedText("No records to display.");
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			if (Controls.Count > 0)
			{
				writer.RenderEndTag();
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (_ownerGrid != null && eventArgument != null && eventArgument.StartsWith("Sort$", StringComparison.Ordinal))
			{
				_ownerGrid.RaiseSort(this, eventArgument.Substring("Sort$".Length));
			}
		}

		internal GridHeaderItem HeaderItem
		{
			get
			{
				foreach (Control control in Controls)
				{
					if (control is GridHeaderItem)
					{
						return (GridHeaderItem)control;
					}
				}
				return null;
			}
		}
	}

	// ---------------------------------------------------------------- grid

	/// <summary>The grid: a MasterTableView (columns, data keys, detail tables) plus the events pages handle.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadGrid : WebControl, INamingContainer
	{
		private GridTableView _masterTableView;
		private GridClientSettings _clientSettings;

		public RadGrid() : base(HtmlTextWriterTag.Div)
		{
		}

		public event GridItemEventHandler ItemCreated;
		public event GridItemEventHandler ItemDataBound;
		public event GridCommandEventHandler ItemCommand;
		public event GridCommandEventHandler DeleteCommand;
		public event GridSortCommandEventHandler SortCommand;
		public event GridDetailTableDataBindEventHandler DetailTableDataBind;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridTableView MasterTableView
		{
			get
			{
				if (_masterTableView == null)
				{
					_masterTableView = new GridTableView(this);
				}
				return _masterTableView;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridClientSettings ClientSettings
		{
			get
			{
				if (_clientSettings == null)
				{
					_clientSettings = new GridClientSettings(ViewState);
				}
				return _clientSettings;
			}
		}

		public GridColumnCollection Columns
		{
			get { return MasterTableView.Columns; }
		}

		public GridDataItemCollection Items
		{
			get { return MasterTableView.Items; }
		}

		[Browsable(false)]
		public object DataSource
		{
			get { return MasterTableView.DataSource; }
			set { MasterTableView.DataSource = value; }
		}

		public bool AllowSorting
		{
			get { return ViewState["AllowSorting"] != null && (bool)ViewState["AllowSorting"]; }
			set { ViewState["AllowSorting"] = value; }
		}

		public bool AutoGenerateColumns
		{
			get { return ViewState["AutoGenerateColumns"] == null || (bool)ViewState["AutoGenerateColumns"]; }
			set { ViewState["AutoGenerateColumns"] = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			MasterTableView.SetOwner(this);
			if (MasterTableView.ID == null)
			{
				MasterTableView.ID = "MTV";
			}
			if (!Controls.Contains(MasterTableView))
			{
				Controls.Add(MasterTableView);
			}
		}

		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			MasterTableView.DataBind();
		}

		/// <summary>Binds the master table again from its DataSource.</summary>
		public void Rebind()
		{
			// As in GridTableView.Rebind, this binds nothing when no DataSource is set; Telerik
			// raises NeedDataSource here.
			MasterTableView.Rebind();
		}

		internal void RaiseItemCreated(GridItemEventArgs e)
		{
			if (ItemCreated != null)
			{
				ItemCreated(this, e);
			}
		}

		internal void RaiseItemDataBound(GridItemEventArgs e)
		{
			if (ItemDataBound != null)
			{
				ItemDataBound(this, e);
			}
		}

		internal void RaiseDetailTableDataBind(GridDetailTableDataBindEventArgs e)
		{
			if (DetailTableDataBind != null)
			{
				DetailTableDataBind(this, e);
			}
		}

		/// <summary>Raises SortCommand for a header click; unless cancelled the table's sort expression takes the new order (the page binds the sorted data).</summary>
		internal void RaiseSort(GridTableView table, string sortExpression)
		{
			GridSortExpression current = table.SortExpressions.Find(sortExpression);
			GridSortOrder oldOrder = current == null ? GridSortOrder.None : current.SortOrder;
			// In this stub a descending column goes back to ascending. Telerik, with its default
			// AllowNaturalSort, goes from descending to no sort, so a third click clears the
			// order.
			GridSortOrder newOrder = oldOrder == GridSortOrder.Ascending ? GridSortOrder.Descending : GridSortOrder.Ascending;
			GridSortCommandEventArgs e = new GridSortCommandEventArgs(table.HeaderItem, table, sortExpression, oldOrder, newOrder);
			if (SortCommand != null)
			{
				SortCommand(this, e);
			}
			if (!e.Canceled)
			{
				GridSortExpression expression = new GridSortExpression();
				expression.FieldName = sortExpression;
				expression.SortOrder = newOrder;
				table.SortExpressions.Clear();
				table.SortExpressions.AddSortExpression(expression);
			}
		}

		protected override bool OnBubbleEvent(object source, EventArgs args)
		{
			GridCommandEventArgs e = args as GridCommandEventArgs;
			if (e == null)
			{
				return false;
			}
			if (ItemCommand != null)
			{
				ItemCommand(this, e);
			}
			if (e.Canceled)
			{
				return true;
			}
			if (e.CommandName == "Delete" && DeleteCommand != null)
			{
				DeleteCommand(this, e);
			}
			else if (e.CommandName == "ExpandCollapse")
			{
				GridDataItem item = e.Item as GridDataItem;
				if (item != null)
				{
					item.OwnerTableView.SetExpanded(item, !item.Expanded);
				}
			}
			return true;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (CssClass.Length == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadGrid");
			}
		}
	}
}
