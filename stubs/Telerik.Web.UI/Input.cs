// Stand-in for the Telerik control library (Telerik.Web.UI): the input controls the web console uses. Written
// from the console's callers. RadComboBox is a text input whose offered items come from Items (an HTML datalist);
// its find button posts back and raises ItemsRequested with the typed text. RadDatePicker is a text input parsed
// to SelectedDate. RadUpload is a file input whose posted files are UploadedFiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	// ---------------------------------------------------------------- RadComboBox

	public class RadComboBoxItem
	{
		public RadComboBoxItem()
		{
			Text = string.Empty;
			Value = string.Empty;
		}

		public RadComboBoxItem(string text) : this(text, text)
		{
		}

		public RadComboBoxItem(object text) : this(Convert.ToString(text, CultureInfo.CurrentCulture))
		{
		}

		public RadComboBoxItem(string text, string value)
		{
			Text = text ?? string.Empty;
			Value = value ?? string.Empty;
		}

		public string Text { get; set; }

		public string Value { get; set; }
	}

	public class RadComboBoxItemCollection : Collection<RadComboBoxItem>
	{
	}

	public class RadComboBoxItemsRequestedEventArgs : EventArgs
	{
		private readonly string _text;
		private readonly int _numberOfItems;

		public RadComboBoxItemsRequestedEventArgs(string text, int numberOfItems)
		{
			_text = text;
			_numberOfItems = numberOfItems;
			Message = string.Empty;
		}

		/// <summary>The text typed in the box.</summary>
		public string Text
		{
			get { return _text; }
		}

		/// <summary>How many items the box holds already (load on demand adds more).</summary>
		public int NumberOfItems
		{
			get { return _numberOfItems; }
		}

		/// <summary>Shown under the offered items.</summary>
		public string Message { get; set; }
	}

	public delegate void RadComboBoxItemsRequestedEventHandler(object sender, RadComboBoxItemsRequestedEventArgs e);

	/// <summary>
	/// A text box offering Items. When ItemsRequested has handlers a find button posts back; the handlers add items
	/// for the typed text (a new text starts from an empty list, the same text asks for more) and they are offered.
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	[ValidationProperty("Text")]
	public class RadComboBox : WebControl, IPostBackDataHandler, IPostBackEventHandler
	{
		private readonly RadComboBoxItemCollection _items = new RadComboBoxItemCollection();
		private string _message;

		public RadComboBox() : base(HtmlTextWriterTag.Span)
		{
		}

		public event RadComboBoxItemsRequestedEventHandler ItemsRequested;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadComboBoxItemCollection Items
		{
			get { return _items; }
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		[Browsable(false)]
		public object DataSource { get; set; }

		private string RequestedText
		{
			get { return (string)ViewState["RequestedText"]; }
			set { ViewState["RequestedText"] = value; }
		}

		/// <summary>Fills Items from DataSource, one item per entry.</summary>
		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			if (DataSource == null)
			{
				return;
			}
			_items.Clear();
			IEnumerable data = DataSource is IListSource ? ((IListSource)DataSource).GetList() : (IEnumerable)DataSource;
			foreach (object entry in data)
			{
				string text = Convert.ToString(entry, CultureInfo.CurrentCulture);
				string value = text;
				_items.Add(new RadComboBoxItem(text, value));
			}
		}

		protected override object SaveViewState()
		{
			ArrayList items = new ArrayList();
			foreach (RadComboBoxItem item in _items)
			{
				items.Add(new Pair(item.Text, item.Value));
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
			foreach (Pair item in (ArrayList)state.Second)
			{
				_items.Add(new RadComboBoxItem((string)item.First, (string)item.Second));
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null && IsEnabled)
			{
				Page.RegisterRequiresPostBack(this);
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string listID = ClientID + "_list";
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Input");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			writer.AddAttribute("list", listID);
			writer.AddAttribute("autocomplete", "off");
			if (!IsEnabled)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (ItemsRequested != null && IsEnabled)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
				writer.AddAttribute(HtmlTextWriterAttribute.Value, "...");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, "Find");
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, "ItemsRequested"));
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Id, listID);
			writer.RenderBeginTag("datalist");
			foreach (RadComboBoxItem item in _items)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Text);
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			if (!string.IsNullOrEmpty(_message))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "rcbMoreResults");
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.Write(_message);
				writer.RenderEndTag();
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || posted == Text)
			{
				return false;
			}
			Text = posted;
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (eventArgument != "ItemsRequested")
			{
				return;
			}
			if (RequestedText != Text)
			{
				_items.Clear();
			}
			RequestedText = Text;
			RadComboBoxItemsRequestedEventArgs e = new RadComboBoxItemsRequestedEventArgs(Text, _items.Count);
			if (ItemsRequested != null)
			{
				ItemsRequested(this, e);
			}
			_message = e.Message;
		}
	}

	// ---------------------------------------------------------------- RadDatePicker

	/// <summary>A text input holding a date (yyyy-MM-dd); what is posted is parsed to SelectedDate (null when empty or not a date).</summary>
	[ValidationProperty("SelectedDate")]
	public class RadDatePicker : WebControl, IPostBackDataHandler
	{
		private const string DateFormat = "yyyy-MM-dd";

		public RadDatePicker() : base(HtmlTextWriterTag.Input)
		{
		}

		/// <summary>The date picked; a date only (a time of day set with it is dropped), as the posted yyyy-MM-dd.</summary>
		public DateTime? SelectedDate
		{
			get { return (DateTime?)ViewState["SelectedDate"]; }
			set { ViewState["SelectedDate"] = value.HasValue ? value.Value.Date : value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null && IsEnabled)
			{
				Page.RegisterRequiresPostBack(this);
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value,
				SelectedDate.HasValue ? SelectedDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : string.Empty);
			writer.AddAttribute("placeholder", DateFormat.ToLowerInvariant());
			base.AddAttributesToRender(writer);
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
			{
				return false;
			}
			DateTime? old = SelectedDate;
			DateTime parsed;
			posted = posted.Trim();
			if (DateTime.TryParseExact(posted, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
				|| DateTime.TryParse(posted, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
			{
				SelectedDate = parsed.Date;
			}
			else
			{
				SelectedDate = null;
			}
			return old != SelectedDate;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}
	}

	// ---------------------------------------------------------------- RadUpload

	/// <summary>A file posted through a RadUpload.</summary>
	public class UploadedFile
	{
		private readonly HttpPostedFile _file;

		internal UploadedFile(HttpPostedFile file)
		{
			_file = file;
		}

		/// <summary>The file name as the client sent it.</summary>
		public string FileName
		{
			get { return _file.FileName; }
		}

		public void SaveAs(string fileName)
		{
			_file.SaveAs(fileName);
		}
	}

	public class UploadedFileCollection : List<UploadedFile>
	{
	}

	/// <summary>A file input; UploadedFiles holds the non-empty files posted under it. It makes the form multipart.</summary>
	public class RadUpload : WebControl
	{
		public RadUpload() : base(HtmlTextWriterTag.Input)
		{
		}

		public UploadedFileCollection UploadedFiles
		{
			get
			{
				UploadedFileCollection files = new UploadedFileCollection();
				HttpRequest request = Context == null ? null : Context.Request;
				if (request == null)
				{
					return files;
				}
				for (int i = 0; i < request.Files.Count; i++)
				{
					HttpPostedFile file = request.Files[i];
					if (request.Files.AllKeys[i] == UniqueID && file != null && file.ContentLength > 0)
					{
						files.Add(new UploadedFile(file));
					}
				}
				return files;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null && Page.Form != null)
			{
				Page.Form.Enctype = "multipart/form-data";
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			base.AddAttributesToRender(writer);
		}
	}
}
