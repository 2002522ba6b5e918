// Stand-in for the Telerik control library (Telerik.Web.UI): the AJAX manager, script/style managers,
// windows, tool tips and the plain containers the web console uses. Written from the console's callers;
// there is no partial-page AJAX here: every request is a full post-back and the controls render plain HTML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>Event data of RadAjaxManager.AjaxRequest: the argument the client passed.</summary>
	public class AjaxRequestEventArgs : EventArgs
	{
		private readonly string _argument;

		public AjaxRequestEventArgs(string argument)
		{
			_argument = argument;
		}

		public string Argument
		{
			get { return _argument; }
		}
	}

	public delegate void RadAjaxRequestEventHandler(object sender, AjaxRequestEventArgs e);

	/// <summary>
	/// Collects scripts the page wants run on the client (ResponseScripts) and writes them as one script block at
	/// the end of the form. A client call <c>window["&lt;ClientID&gt;"].ajaxRequest(arg)</c> posts the page back
	/// and raises AjaxRequest with that argument.
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadAjaxManager : Control, IPostBackEventHandler
	{
		private readonly List<string> _responseScripts = new List<string>();

		public event RadAjaxRequestEventHandler AjaxRequest;

		public List<string> ResponseScripts
		{
			get { return _responseScripts; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.PreRenderComplete += Page_PreRenderComplete;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// makes the page emit __doPostBack
			Page.ClientScript.GetPostBackEventReference(this, string.Empty);
		}

		private void Page_PreRenderComplete(object sender, EventArgs e)
		{
			StringBuilder script = new StringBuilder();
			script.Append("window['").Append(ClientID).Append("'] = { ajaxRequest: function (arg) { __doPostBack('")
				.Append(UniqueID).Append("', arg); } };\n");
			foreach (string line in _responseScripts)
			{
				script.Append(line).Append('\n');
			}
			// A startup script lands at the end of the form (also in an UpdatePanel's partial response).
			ScriptManager.RegisterStartupScript(Page, typeof(RadAjaxManager), UniqueID, script.ToString(), true);
		}

		protected override void Render(HtmlTextWriter writer)
		{
		}

		protected virtual void OnAjaxRequest(AjaxRequestEventArgs e)
		{
			if (AjaxRequest != null)
			{
				AjaxRequest(this, e);
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			OnAjaxRequest(new AjaxRequestEventArgs(eventArgument));
		}
	}

	/// <summary>A user control's share of the page's RadAjaxManager: nothing to do without partial updates.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadAjaxManagerProxy : Control
	{
	}

	/// <summary>Container whose content is posted back with the page (no partial update here).</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadAjaxPanel : Panel
	{
	}

	/// <summary>The "loading" overlay of AJAX requests: with full post-backs it never shows; its content is not rendered.</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadAjaxLoadingPanel : Panel
	{
		protected override void Render(HtmlTextWriter writer)
		{
		}
	}

	/// <summary>Container that lets code blocks (&lt;%= %&gt;) stand inside the page head or form.</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadCodeBlock : Control
	{
	}

	/// <summary>The page's ScriptManager.</summary>
	public class RadScriptManager : ScriptManager
	{
	}

	/// <summary>Combines the controls' style sheets; these controls have none, so it renders nothing.</summary>
	public class RadStyleSheetManager : Control
	{
	}

	/// <summary>A pop-up window: rendered as a hidden iframe block with the NavigateUrl; the client shows it.</summary>
	public class RadWindow : WebControl
	{
		public RadWindow() : base(HtmlTextWriterTag.Div)
		{
		}

		public string NavigateUrl
		{
			get { return (string)ViewState["NavigateUrl"] ?? string.Empty; }
			set { ViewState["NavigateUrl"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(NavigateUrl));
			writer.AddAttribute("frameborder", "0");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
			writer.RenderEndTag();
		}
	}

	public class RadWindowCollection : List<RadWindow>
	{
	}

	/// <summary>Holds the page's pop-up windows (Windows) and renders them.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadWindowManager : Control
	{
		private readonly RadWindowCollection _windows = new RadWindowCollection();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadWindowCollection Windows
		{
			get { return _windows; }
		}

		protected override void CreateChildControls()
		{
			foreach (RadWindow window in _windows)
			{
				Controls.Add(window);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			EnsureChildControls();
		}
	}

	/// <summary>A tip shown when the pointer rests on the target control: rendered as the target's title text.</summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class RadToolTip : WebControl
	{
		public RadToolTip() : base(HtmlTextWriterTag.Span)
		{
		}

		public string TargetControlID
		{
			get { return (string)ViewState["TargetControlID"] ?? string.Empty; }
			set { ViewState["TargetControlID"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The content stays hidden; the client script copies it into the target's title.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			RenderChildren(writer);
			writer.RenderEndTag();
			Control target = TargetControlID.Length == 0 ? null : NamingContainer.FindControl(TargetControlID);
			if (target != null)
			{
				writer.Write("<script type=\"text/javascript\">(function(){var t=document.getElementById('" + target.ClientID +
					"'),s=document.getElementById('" + ClientID + "');if(t&&s){t.title=(s.textContent||s.innerText||'').replace(/^\\s+|\\s+$/g,'');}})();</script>");
			}
		}
	}
}
