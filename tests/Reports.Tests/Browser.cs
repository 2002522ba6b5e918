using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Web.Tests;
using Xunit;

namespace Reports.Tests
{
	/// <summary>A page visit as a browser makes it: the session cookie kept, post-backs send the form's fields.</summary>
	public class Browser
	{
		private readonly WebHost _host;
		private string _cookie;
		public string Url;
		public WebResult Page;

		public Browser(WebHost host)
		{
			_host = host;
		}

		public WebResult Get(string url)
		{
			Url = url;
			return Keep(_host.Get(url, _cookie));
		}

		/// <summary>Posts the page's form back: its inputs, checked boxes and selected options, then the given fields.</summary>
		public WebResult Post(IDictionary<string, string> fields, string target = null, string argument = null)
		{
			Dictionary<string, string> all = Form(Page.Body);
			all["__EVENTTARGET"] = target ?? string.Empty;
			all["__EVENTARGUMENT"] = argument ?? string.Empty;
			foreach (KeyValuePair<string, string> field in fields ?? new Dictionary<string, string>())
				all[field.Key] = field.Value;
			return Keep(_host.Post(Url, all, _cookie));
		}

		public WebResult Click(string button, int status = 200)
		{
			Dictionary<string, string> all = Form(Page.Body);
			all["__EVENTTARGET"] = all["__EVENTARGUMENT"] = string.Empty;
			all[button] = button;
			return Keep(_host.Post(Url, all, _cookie), status);
		}

		/// <summary>Clicks a button that answers with a download: the browser stays on the page.</summary>
		public string Download(string button)
		{
			Dictionary<string, string> all = Form(Page.Body);
			all["__EVENTTARGET"] = all["__EVENTARGUMENT"] = string.Empty;
			all[button] = button;
			WebResult result = _host.Post(Url, all, _cookie);
			Assert.True(result.Status == 200, result.Status + "\n" + result.Body);
			return result.Body;
		}

		private WebResult Keep(WebResult result, int status = 200)
		{
			string id;
			if (result.Cookies.TryGetValue("ASP.NET_SessionId", out id))
				_cookie = "ASP.NET_SessionId=" + id;
			Assert.True(result.Status == status, result.Status + " " + result.Location + "\n" + result.Body);
			Page = result;
			return result;
		}

		private static string Attribute(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		public static Dictionary<string, string> Form(string body)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(body, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
			{
				string name = Attribute(m.Value, "name"), type = (Attribute(m.Value, "type") ?? "text").ToLowerInvariant();
				if (name == null || type == "submit" || type == "image" || type == "button" || type == "file")
					continue;
				if ((type == "checkbox" || type == "radio") && Attribute(m.Value, "checked") == null)
					continue;
				fields[name] = Attribute(m.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : string.Empty);
			}
			foreach (Match m in Regex.Matches(body, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
			{
				MatchCollection options = Regex.Matches(m.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase);
				Match selected = options.Cast<Match>().FirstOrDefault(o => Attribute(o.Value, "selected") != null) ?? options.Cast<Match>().FirstOrDefault();
				if (selected != null)
					fields[Attribute(m.Groups[1].Value, "name")] = Attribute(selected.Value, "value");
			}
			return fields;
		}

		/// <summary>The grid's data rows, each as its column cells' texts (the expand and indicator cells are not rendered).</summary>
		public List<string[]> Rows()
		{
			List<string[]> rows = new List<string[]>();
			foreach (Match row in Regex.Matches(Page.Body, "<tr[^>]*data-item-index=\"\\d+\"[^>]*>(.*?)</tr>", RegexOptions.Singleline))
			{
				List<string> cells = Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
					.Select(c => HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToList();
				rows.Add(cells.ToArray());
			}
			return rows;
		}

		/// <summary>The first column of each row.</summary>
		public string[] Keys()
		{
			return Rows().Select(r => r[0]).ToArray();
		}

		/// <summary>The post-back target of the grid's header link sorting on the field.</summary>
		public string SortTarget(string field, out string argument)
		{
			Match m = Regex.Match(Page.Body, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;(Sort\\$" + field + ")&#39;\\)|__doPostBack\\('([^']*)','(Sort\\$" + field + ")'\\)");
			Assert.True(m.Success, "no sort link for " + field);
			argument = m.Groups[2].Success && m.Groups[2].Value.Length > 0 ? m.Groups[2].Value : m.Groups[4].Value;
			return m.Groups[1].Value.Length > 0 ? m.Groups[1].Value : m.Groups[3].Value;
		}

		/// <summary>The address the page's response script sends the browser to, or null.</summary>
		public string Location()
		{
			Match m = Regex.Match(Page.Body, "window\\.location = \"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}
	}
}
