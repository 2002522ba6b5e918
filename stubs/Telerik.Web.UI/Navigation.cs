// Stand-in for the Telerik control library (Telerik.Web.UI): tab strip with multi-page, menus and the tree view
// the web console uses. Written from the console's callers. Tabs are links that post back and select the tab and
// the page view of the same index (only the selected view is visible); menu items post back and raise ItemClick;
// tree nodes are nested links whose Value is the address.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	// ---------------------------------------------------------------- tabs

	public class RadTab
	{
		private bool _selected;

		public RadTab()
		{
			Text = string.Empty;
			Value = string.Empty;
			PageViewID = string.Empty;
		}

		public string Text { get; set; }

		public string Value { get; set; }

		public string PageViewID { get; set; }

		internal RadTabStrip Owner { get; set; }

		public bool Selected
		{
			get { return Owner == null ? _selected : Owner.SelectedIndex == Owner.Tabs.IndexOf(this); }
			set
			{
				_selected = value;
				if (Owner == null)
				{
					return;
				}
				if (value)
				{
					Owner.SelectedIndex = Owner.Tabs.IndexOf(this);
				}
				else if (Selected)
				{
					Owner.SelectedIndex = -1;
				}
			}
		}
	}

	public class RadTabCollection : Collection<RadTab>
	{
		private readonly RadTabStrip _owner;

		internal RadTabCollection(RadTabStrip owner)
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, RadTab item)
		{
			base.InsertItem(index, item);
			bool selected = item.Selected;
			item.Owner = _owner;
			if (selected)
			{
				_owner.SelectedIndex = IndexOf(item);
			}
		}
	}

	/// <summary>Tabs rendered as links; a click posts back, selects the tab and the page view of the same index in MultiPageID.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadTabStrip : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// This stub never saves Tabs to view state, so tabs added in code are gone on postback
		/// unless the page adds them again; Telerik's RadTabStrip keeps them in view state.
		/// </summary>
		private readonly RadTabCollection _tabs;

		public RadTabStrip() : base(HtmlTextWriterTag.Div)
		{
			_tabs = new RadTabCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadTabCollection Tabs
		{
			get { return _tabs; }
		}

		public string MultiPageID
		{
			get { return (string)ViewState["MultiPageID"] ?? string.Empty; }
			set { ViewState["MultiPageID"] = value; }
		}

		public int SelectedIndex
		{
			get { return ViewState["SelectedIndex"] == null ? (_tabs.Count > 0 ? 0 : -1) : (int)ViewState["SelectedIndex"]; }
			set { ViewState["SelectedIndex"] = value; }
		}

		private RadMultiPage MultiPage
		{
			get { return MultiPageID.Length == 0 ? null : NamingContainer.FindControl(MultiPageID) as RadMultiPage; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsUL");
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < _tabs.Count; i++)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, i == SelectedIndex ? "rtsLI rtsSelected" : "rtsLI");
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (IsEnabled)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href,
						"javascript:" + Page.ClientScript.GetPostBackEventReference(this, i.ToString(CultureInfo.InvariantCulture)));
				}
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(_tabs[i].Text);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			int index;
			if (!int.TryParse(eventArgument, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= _tabs.Count)
			{
				return;
			}
			SelectedIndex = index;
			RadMultiPage multiPage = MultiPage;
			if (multiPage != null)
			{
				RadTab tab = _tabs[index];
				Control view = tab.PageViewID.Length == 0 ? null : multiPage.FindControl(tab.PageViewID);
				multiPage.SelectedIndex = view is RadPageView ? multiPage.PageViews.IndexOf((RadPageView)view) : index;
			}
		}
	}

	/// <summary>Holds RadPageView children; only the selected one is visible.</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadMultiPage : WebControl
	{
		public RadMultiPage() : base(HtmlTextWriterTag.Div)
		{
		}

		public int SelectedIndex
		{
			get { return ViewState["SelectedIndex"] == null ? 0 : (int)ViewState["SelectedIndex"]; }
			set { ViewState["SelectedIndex"] = value; }
		}

		internal List<RadPageView> PageViews
		{
			get
			{
				List<RadPageView> views = new List<RadPageView>();
				foreach (Control control in Controls)
				{
					if (control is RadPageView)
					{
						views.Add((RadPageView)control);
					}
				}
				return views;
			}
		}
	}

	/// <summary>One page of a RadMultiPage; when not selected it is not visible (not rendered, its inputs not read).</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadPageView : WebControl
	{
		public RadPageView() : base(HtmlTextWriterTag.Div)
		{
		}

		private RadMultiPage MultiPage
		{
			get { return Parent as RadMultiPage; }
		}

		public bool Selected
		{
			get { return MultiPage == null || MultiPage.SelectedIndex == MultiPage.PageViews.IndexOf(this); }
			set
			{
				if (MultiPage != null && value)
				{
					MultiPage.SelectedIndex = MultiPage.PageViews.IndexOf(this);
				}
			}
		}

		/// <summary>
		/// An unselected view reports Visible as false in this stub, so it is neither rendered nor
		/// has its inputs read. Telerik's RadMultiPage, unless RenderSelectedPageOnly is set,
		/// renders every page view and only hides the unselected ones on the client.
		/// </summary>
		public override bool Visible
		{
			get { return base.Visible && Selected; }
			set { base.Visible = value; }
		}
	}

	// ---------------------------------------------------------------- menus

	public class RadMenuItem
	{
		public RadMenuItem()
		{
			Text = string.Empty;
			Value = string.Empty;
			NavigateUrl = string.Empty;
		}

		public RadMenuItem(string text) : this()
		{
			Text = text ?? string.Empty;
		}

		public string Text { get; set; }

		public string Value { get; set; }

		public string NavigateUrl { get; set; }
	}

	public class RadMenuItemCollection : List<RadMenuItem>
	{
		/// <summary>The first item with this text, or null.</summary>
		public RadMenuItem FindItemByText(string text)
		{
			return Find(i => i.Text == text);
		}
	}

	public class RadMenuEventArgs : EventArgs
	{
		private readonly RadMenuItem _item;

		public RadMenuEventArgs(RadMenuItem item)
		{
			_item = item;
		}

		public RadMenuItem Item
		{
			get { return _item; }
		}
	}

	public delegate void RadMenuEventHandler(object sender, RadMenuEventArgs e);

	/// <summary>A list of item links; an item without NavigateUrl posts back and raises ItemClick. Items are kept in view state.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadMenu : WebControl, IPostBackEventHandler
	{
		private readonly RadMenuItemCollection _items = new RadMenuItemCollection();

		public RadMenu() : base(HtmlTextWriterTag.Div)
		{
		}

		public event RadMenuEventHandler ItemClick;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadMenuItemCollection Items
		{
			get { return _items; }
		}

		protected override object SaveViewState()
		{
			ArrayList items = new ArrayList();
			foreach (RadMenuItem item in _items)
			{
				items.Add(new Triplet(item.Text, item.Value, item.NavigateUrl));
			}
			return new Pair(base.SaveViewState(), items);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair state = savedState as Pair;
			if (state == null)
			{
				base.LoadViewState(savedState);
				return;
			}
			base.LoadViewState(state.First);
			_items.Clear();
			foreach (Triplet t in (ArrayList)state.Second)
			{
				RadMenuItem item = new RadMenuItem((string)t.First);
				item.Value = (string)t.Second;
				item.NavigateUrl = (string)t.Third;
				_items.Add(item);
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmRootGroup");
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < _items.Count; i++)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmItem");
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (IsEnabled)
				{
					string href = _items[i].NavigateUrl.Length > 0 ? ResolveClientUrl(_items[i].NavigateUrl)
						: "javascript:" + Page.ClientScript.GetPostBackEventReference(this, i.ToString(CultureInfo.InvariantCulture));
					writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
				}
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(_items[i].Text);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			int index;
			if (int.TryParse(eventArgument, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0
				&& index < _items.Count && ItemClick != null)
			{
				ItemClick(this, new RadMenuEventArgs(_items[index]));
			}
		}
	}

	/// <summary>
	/// A menu hidden until the client shows it: <c>window["&lt;ClientID&gt;"].show(event)</c> places it at the pointer,
	/// a click elsewhere hides it. When not Enabled it is not shown.
	/// </summary>
	public class RadContextMenu : RadMenu
	{
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "absolute");
			writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "1000");
			if (CssClass.Length == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadMenu rmContext");
			}
			base.AddAttributesToRender(writer);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			string id = HttpUtility.JavaScriptStringEncode(ClientID);
			writer.Write("<script type=\"text/javascript\">window['" + id + "'] = { enabled: " + (IsEnabled ? "true" : "false") +
				", show: function (e) { if (!this.enabled) return; var m = document.getElementById('" + id + "'); e = e || window.event;" +
				" m.style.left = (e.pageX || e.clientX) + 'px'; m.style.top = (e.pageY || e.clientY) + 'px'; m.style.display = 'block';" +
				" if (e.preventDefault) e.preventDefault(); return false; }," +
				" hide: function () { document.getElementById('" + id + "').style.display = 'none'; } };" +
				" (function () { var old = document.onclick; document.onclick = function (e) { window['" + id + "'].hide(); if (old) return old(e); }; })();</script>");
		}
	}

	// ---------------------------------------------------------------- tree

	public class RadTreeNodeCollection : List<RadTreeNode>
	{
	}

	/// <summary>A tree node: a link to Value (the address) with its image, and its child Nodes.</summary>
	public class RadTreeNode
	{
		private readonly RadTreeNodeCollection _nodes = new RadTreeNodeCollection();

		public RadTreeNode()
		{
			Text = string.Empty;
			Value = string.Empty;
			ImageUrl = string.Empty;
			CssClass = string.Empty;
			HoveredCssClass = string.Empty;
		}

		public RadTreeNode(string text) : this()
		{
			Text = text ?? string.Empty;
		}

		public string Text { get; set; }

		public string Value { get; set; }

		public string ImageUrl { get; set; }

		public string CssClass { get; set; }

		public string HoveredCssClass { get; set; }

		public bool Expanded { get; set; }

		/// <summary>
		/// This stub stores AllowEdit but nothing reads it, so nodes can never be renamed in place;
		/// in Telerik, with node editing turned on for the tree, this flag lets the node be edited.
		/// </summary>
		public bool AllowEdit { get; set; }

		public bool Selected { get; set; }

		public RadTreeNodeCollection Nodes
		{
			get { return _nodes; }
		}
	}

	/// <summary>Nested lists of node links; a collapsed node's children are rendered hidden and its sign link shows them.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadTreeView : WebControl
	{
		/// <summary>
		/// This stub never saves Nodes to view state, so nodes added in code are gone on postback
		/// unless the page adds them again; Telerik's RadTreeView keeps them in view state.
		/// </summary>
		private readonly RadTreeNodeCollection _nodes = new RadTreeNodeCollection();

		public RadTreeView() : base(HtmlTextWriterTag.Div)
		{
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadTreeNodeCollection Nodes
		{
			get { return _nodes; }
		}

		public void ClearSelectedNodes()
		{
			ClearSelected(_nodes);
		}

		private static void ClearSelected(RadTreeNodeCollection nodes)
		{
			foreach (RadTreeNode node in nodes)
			{
				node.Selected = false;
				ClearSelected(node.Nodes);
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if (CssClass.Length == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadTreeView");
			}
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, _nodes, true);
		}

		private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection nodes, bool shown)
		{
			if (nodes.Count == 0)
			{
				return;
			}
			if (!shown)
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (RadTreeNode node in nodes)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtLI" + (node.Selected ? " rtSelected" : string.Empty));
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.Nodes.Count > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtToggle");
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
						"var l=this.parentNode.getElementsByTagName('ul')[0];var o=l.style.display=='none';l.style.display=o?'':'none';this.innerHTML=o?'-':'+';return false;");
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(node.Expanded ? "-" : "+");
					writer.RenderEndTag();
					writer.Write(" ");
				}
				if (node.ImageUrl.Length > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(node.ImageUrl));
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
					writer.Write(" ");
				}
				// The link address here is the node's Value. In Telerik, Value is only a data
				// value and the link address is the node's NavigateUrl, which this stub does not
				// have.
				if (node.Value.Length > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, node.Value);
				}
				if (node.CssClass.Length > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, node.CssClass);
				}
				if (node.HoveredCssClass.Length > 0)
				{
					string hovered = HttpUtility.JavaScriptStringEncode(node.HoveredCssClass);
					string normal = HttpUtility.JavaScriptStringEncode(node.CssClass);
					writer.AddAttribute("onmouseover", "this.className='" + hovered + "';");
					writer.AddAttribute("onmouseout", "this.className='" + normal + "';");
				}
				writer.AddAttribute("data-value", node.Value);
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(node.Text);
				writer.RenderEndTag();
				RenderNodes(writer, node.Nodes, node.Expanded);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
