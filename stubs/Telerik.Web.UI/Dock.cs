// Stand-in for the Telerik control library (Telerik.Web.UI): dockable panels (RadDock in RadDockZone under a
// RadDockLayout) and their state. Written from the web console's dashboard; a dock renders as a plain panel
// with a title bar whose command links (close, expand/collapse) post back and raise Command. No dragging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>
	/// Imitates the Telerik dock controls. Each RadDock keeps its settings in view state and finds
	/// its zone and place from its nearest RadDockZone parent. RadDockLayout collects the docks
	/// beneath it, moves them between zones from the places its LoadDockLayout handler returns, and
	/// reports their current places through SaveDockLayout. DockState carries one dock's settings
	/// to and from ApplyState and GetState, and is stored as a JSON object of strings.
	/// </summary>
	public enum DockMode
	{
		Default,
		Floating,
		Docked
	}

	/// <summary>A title-bar command of a dock; Name is what the Command event reports.</summary>
	public class DockCommand
	{
		private string _name;
		private string _text;

		public DockCommand()
		{
		}

		public DockCommand(string name, string text)
		{
			_name = name;
			_text = text;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
	}

	public class DockCloseCommand : DockCommand
	{
		public DockCloseCommand() : base("Close", "Close")
		{
		}
	}

	public class DockExpandCollapseCommand : DockCommand
	{
		public DockExpandCollapseCommand() : base("ExpandCollapse", "Expand/Collapse")
		{
		}
	}

	public class DockCommandCollection : List<DockCommand>
	{
	}

	public class DockCommandEventArgs : EventArgs
	{
		private readonly DockCommand _command;

		public DockCommandEventArgs(DockCommand command)
		{
			_command = command;
		}

		public DockCommand Command
		{
			get { return _command; }
		}
	}

	public delegate void DockCommandEventHandler(object sender, DockCommandEventArgs e);

	/// <summary>
	/// The state of one dock: its place (zone, index), size and flags. ToString gives the serialized form
	/// (a JSON object of strings) that Deserialize reads back.
	/// </summary>
	public class DockState
	{
		public string UniqueName { get; set; } = string.Empty;
		public string DockZoneID { get; set; } = string.Empty;
		public Unit Width { get; set; } = Unit.Empty;
		public Unit Height { get; set; } = Unit.Empty;
		public bool Closed { get; set; }
		public bool Collapsed { get; set; }
		public bool Pinned { get; set; }
		public bool Resizable { get; set; }
		public string Title { get; set; } = string.Empty;
		public string Text { get; set; } = string.Empty;
		public string Tag { get; set; } = string.Empty;
		public int Index { get; set; }

		public static DockState Deserialize(string text)
		{
			Dictionary<string, object> values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
			DockState state = new DockState();
			state.UniqueName = Read(values, "UniqueName");
			state.DockZoneID = Read(values, "DockZoneID");
			string width = Read(values, "Width");
			string height = Read(values, "Height");
			state.Width = width.Length == 0 ? Unit.Empty : Unit.Parse(width, CultureInfo.InvariantCulture);
			state.Height = height.Length == 0 ? Unit.Empty : Unit.Parse(height, CultureInfo.InvariantCulture);
			state.Closed = ReadBool(values, "Closed");
			state.Collapsed = ReadBool(values, "Collapsed");
			state.Pinned = ReadBool(values, "Pinned");
			state.Resizable = ReadBool(values, "Resizable");
			state.Title = Read(values, "Title");
			state.Text = Read(values, "Text");
			state.Tag = Read(values, "Tag");
			int index;
			state.Index = int.TryParse(Read(values, "Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ? index : 0;
			return state;
		}

		private static string Read(Dictionary<string, object> values, string name)
		{
			object value;
			return values.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
		}

		private static bool ReadBool(Dictionary<string, object> values, string name)
		{
			bool flag;
			return bool.TryParse(Read(values, name), out flag) && flag;
		}

		public override string ToString()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["UniqueName"] = UniqueName;
			values["DockZoneID"] = DockZoneID;
			values["Width"] = Width.IsEmpty ? string.Empty : Width.ToString(CultureInfo.InvariantCulture);
			values["Height"] = Height.IsEmpty ? string.Empty : Height.ToString(CultureInfo.InvariantCulture);
			values["Resizable"] = Resizable.ToString();
			values["Closed"] = Closed.ToString();
			values["Collapsed"] = Collapsed.ToString();
			values["Pinned"] = Pinned.ToString();
			values["Title"] = Title;
			values["Text"] = Text;
			values["Tag"] = Tag;
			values["Index"] = Index.ToString(CultureInfo.InvariantCulture);
			return new JavaScriptSerializer().Serialize(values);
		}
	}

	/// <summary>A panel with a title bar and command links; its content goes into ContentContainer.</summary>
	public class RadDock : WebControl, INamingContainer, IPostBackEventHandler
	{
		private readonly DockCommandCollection _commands = new DockCommandCollection();
		private Panel _contentContainer;

		public RadDock() : base(HtmlTextWriterTag.Div)
		{
		}

		public event DockCommandEventHandler Command;

		/// <summary>Raised when the dock is moved; docks are not dragged here, so it is never raised.</summary>
		public event EventHandler DockPositionChanged;

		public string UniqueName
		{
			get { return (string)ViewState["UniqueName"] ?? string.Empty; }
			set { ViewState["UniqueName"] = value; }
		}

		public string Title
		{
			get { return (string)ViewState["Title"] ?? string.Empty; }
			set { ViewState["Title"] = value; }
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		public string Tag
		{
			get { return (string)ViewState["Tag"] ?? string.Empty; }
			set { ViewState["Tag"] = value; }
		}

		public bool Closed
		{
			get { return GetFlag("Closed"); }
			set { ViewState["Closed"] = value; }
		}

		public bool Collapsed
		{
			get { return GetFlag("Collapsed"); }
			set { ViewState["Collapsed"] = value; }
		}

		public bool Pinned
		{
			get { return GetFlag("Pinned"); }
			set { ViewState["Pinned"] = value; }
		}

		public bool EnableDrag
		{
			get { return ViewState["EnableDrag"] == null || (bool)ViewState["EnableDrag"]; }
			set { ViewState["EnableDrag"] = value; }
		}

		public bool AutoPostBack
		{
			get { return GetFlag("AutoPostBack"); }
			set { ViewState["AutoPostBack"] = value; }
		}

		public bool CommandsAutoPostBack
		{
			get { return GetFlag("CommandsAutoPostBack"); }
			set { ViewState["CommandsAutoPostBack"] = value; }
		}

		public DockMode DockMode
		{
			get { return ViewState["DockMode"] == null ? DockMode.Default : (DockMode)ViewState["DockMode"]; }
			set { ViewState["DockMode"] = value; }
		}

		public DockCommandCollection Commands
		{
			get { return _commands; }
		}

		public Control ContentContainer
		{
			get
			{
				EnsureChildControls();
				return _contentContainer;
			}
		}

		/// <summary>The zone the dock stands in (its nearest RadDockZone parent), or null.</summary>
		internal RadDockZone Zone
		{
			get
			{
				Control parent = Parent;
				while (parent != null && !(parent is RadDockZone))
				{
					parent = parent.Parent;
				}
				return (RadDockZone)parent;
			}
		}

		private bool GetFlag(string name)
		{
			return ViewState[name] != null && (bool)ViewState[name];
		}

		protected override void CreateChildControls()
		{
			_contentContainer = new Panel();
			_contentContainer.ID = "C";
			Controls.Add(_contentContainer);
		}

		public void ApplyState(DockState state)
		{
			UniqueName = state.UniqueName;
			Title = state.Title;
			Text = state.Text;
			Tag = state.Tag;
			Closed = state.Closed;
			Collapsed = state.Collapsed;
			Pinned = state.Pinned;
			if (!state.Width.IsEmpty)
			{
				Width = state.Width;
			}
			if (!state.Height.IsEmpty)
			{
				Height = state.Height;
			}
		}

		internal DockState GetState()
		{
			DockState state = new DockState();
			state.UniqueName = UniqueName;
			state.Title = Title;
			state.Text = Text;
			state.Tag = Tag;
			state.Closed = Closed;
			state.Collapsed = Collapsed;
			state.Pinned = Pinned;
			state.Width = Width;
			state.Height = Height;
			RadDockZone zone = Zone;
			if (zone != null)
			{
				state.DockZoneID = zone.ID;
				state.Index = zone.Docks.IndexOf(this);
			}
			return state;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (Closed)
			{
				return;
			}
			base.Render(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rdTitleBar");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rdTitle");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.WriteEncodedText(Title);
			writer.RenderEndTag();
			foreach (DockCommand command in _commands)
			{
				writer.Write(" ");
				// In this stub every command link posts back and raises Command, whatever
				// AutoPostBack or CommandsAutoPostBack say. In Telerik a command raises the server
				// Command event only when its own AutoPostBack or the dock's CommandsAutoPostBack
				// is true.
				writer.AddAttribute(HtmlTextWriterAttribute.Href,
					"javascript:" + Page.ClientScript.GetPostBackEventReference(this, "Command$" + command.Name));
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "rdCommand rd" + command.Name);
				writer.AddAttribute(HtmlTextWriterAttribute.Title, command.Text ?? command.Name);
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(command.Name == "Close" ? "x" : (Collapsed ? "+" : "-"));
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			if (!Collapsed)
			{
				writer.Write(Text);
				RenderChildren(writer);
			}
		}

		protected virtual void OnCommand(DockCommandEventArgs e)
		{
			if (Command != null)
			{
				Command(this, e);
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (eventArgument == null || !eventArgument.StartsWith("Command$", StringComparison.Ordinal))
			{
				return;
			}
			string name = eventArgument.Substring("Command$".Length);
			DockCommand command = _commands.Find(c => c.Name == name);
			if (command == null)
			{
				return;
			}
			if (command is DockCloseCommand)
			{
				Closed = true;
			}
			else if (command is DockExpandCollapseCommand)
			{
				Collapsed = !Collapsed;
			}
			OnCommand(new DockCommandEventArgs(command));
		}
	}

	/// <summary>A column of docks; Docks lists the RadDock controls placed in it, in order.</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadDockZone : WebControl
	{
		public RadDockZone() : base(HtmlTextWriterTag.Div)
		{
		}

		public List<RadDock> Docks
		{
			get
			{
				List<RadDock> docks = new List<RadDock>();
				foreach (Control control in Controls)
				{
					RadDock dock = control as RadDock;
					if (dock != null)
					{
						docks.Add(dock);
					}
				}
				return docks;
			}
		}
	}

	public class DockLayoutEventArgs : EventArgs
	{
		private readonly Dictionary<string, string> _positions;
		private readonly Dictionary<string, int> _indices;

		public DockLayoutEventArgs(Dictionary<string, string> positions, Dictionary<string, int> indices)
		{
			_positions = positions;
			_indices = indices;
		}

		/// <summary>Zone ID of each dock, by the dock's UniqueName.</summary>
		public Dictionary<string, string> Positions
		{
			get { return _positions; }
		}

		/// <summary>Place of each dock within its zone, by the dock's UniqueName.</summary>
		public Dictionary<string, int> Indices
		{
			get { return _indices; }
		}
	}

	public delegate void DockLayoutEventHandler(object sender, DockLayoutEventArgs e);

	/// <summary>
	/// Holds the zones. When the page's Init is complete it raises LoadDockLayout and moves every dock (docks
	/// added to the layout itself included) into the zone and place the handler gave; before rendering it
	/// raises SaveDockLayout with the current places.
	/// </summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadDockLayout : Control
	{
		public event DockLayoutEventHandler LoadDockLayout;
		public event DockLayoutEventHandler SaveDockLayout;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.InitComplete += Page_InitComplete;
		}

		private void Page_InitComplete(object sender, EventArgs e)
		{
			DockLayoutEventArgs args = new DockLayoutEventArgs(new Dictionary<string, string>(), new Dictionary<string, int>());
			if (LoadDockLayout != null)
			{
				LoadDockLayout(this, args);
			}
			List<RadDock> docks = GetRegisteredDocks();
			docks.Sort(delegate (RadDock a, RadDock b)
			{
				int ia, ib;
				args.Indices.TryGetValue(a.UniqueName, out ia);
				args.Indices.TryGetValue(b.UniqueName, out ib);
				return ia.CompareTo(ib);
			});
			foreach (RadDock dock in docks)
			{
				string zoneID;
				if (!args.Positions.TryGetValue(dock.UniqueName, out zoneID))
				{
					continue;
				}
				RadDockZone zone = FindZone(this, zoneID);
				if (zone != null && dock.Parent != zone)
				{
					dock.Parent.Controls.Remove(dock);
					zone.Controls.Add(dock);
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			DockLayoutEventArgs args = new DockLayoutEventArgs(new Dictionary<string, string>(), new Dictionary<string, int>());
			foreach (RadDock dock in GetRegisteredDocks())
			{
				DockState state = dock.GetState();
				args.Positions[state.UniqueName] = state.DockZoneID;
				args.Indices[state.UniqueName] = state.Index;
			}
			if (SaveDockLayout != null)
			{
				SaveDockLayout(this, args);
			}
		}

		/// <summary>The state of every dock under the layout, closed ones included.</summary>
		public List<DockState> GetRegisteredDocksState()
		{
			List<DockState> states = new List<DockState>();
			foreach (RadDock dock in GetRegisteredDocks())
			{
				states.Add(dock.GetState());
			}
			return states;
		}

		private List<RadDock> GetRegisteredDocks()
		{
			List<RadDock> docks = new List<RadDock>();
			Collect(this, docks);
			return docks;
		}

		private static void Collect(Control parent, List<RadDock> docks)
		{
			foreach (Control control in parent.Controls)
			{
				RadDock dock = control as RadDock;
				if (dock != null)
				{
					docks.Add(dock);
				}
				else
				{
					Collect(control, docks);
				}
			}
		}

		private static RadDockZone FindZone(Control parent, string id)
		{
			foreach (Control control in parent.Controls)
			{
				RadDockZone zone = control as RadDockZone;
				if (zone != null && zone.ID == id)
				{
					return zone;
				}
				if (!(control is RadDock))
				{
					zone = FindZone(control, id);
					if (zone != null)
					{
						return zone;
					}
				}
			}
			return null;
		}
	}
}
