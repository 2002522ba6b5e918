// Test helper: hosts a laid-out web root in-process (System.Web.Hosting.ApplicationHost, which stands in for
// IIS in tests) and runs GET and POST requests through SimpleWorkerRequest. Later web test projects link this
// file with <Compile Include="../Web.Tests/WebHost.cs" />.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace Web.Tests
{
	/// <summary>What a request answered: status, body, Location and the cookies set.</summary>
	[Serializable]
	public class WebResult
	{
		public int Status;
		public string Body = string.Empty;
		public string Location;
		/// <summary>The body as sent (images and files).</summary>
		public byte[] Bytes;
		public Dictionary<string, string> Cookies = new Dictionary<string, string>();

		/// <summary>The value of a hidden field (__VIEWSTATE ...) in the body, or null.</summary>
		public string Hidden(string name)
		{
			Match m = Regex.Match(Body, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*value=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}

	/// <summary>
	/// The application host. Create copies this assembly into the web root's bin/ (ASP.NET loads the host
	/// type there) and returns a proxy into the web application's AppDomain.
	/// </summary>
	public class WebHost : MarshalByRefObject
	{
		public static WebHost Create(string webRoot)
		{
			string assembly = typeof(WebHost).Assembly.Location;
			File.Copy(assembly, Path.Combine(webRoot, "bin", Path.GetFileName(assembly)), true);
			return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", webRoot);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public WebResult Get(string pathAndQuery, string cookie = null)
		{
			return Run("GET", pathAndQuery, null, cookie);
		}

		/// <summary>Posts form fields (already named as the page renders them) to the page.</summary>
		public WebResult Post(string pathAndQuery, IDictionary<string, string> fields, string cookie = null)
		{
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in fields)
			{
				if (body.Length > 0)
					body.Append('&');
				body.Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value ?? string.Empty));
			}
			return Run("POST", pathAndQuery, Encoding.UTF8.GetBytes(body.ToString()), cookie);
		}

		/// <summary>
		/// A post-back of a page rendered before: its __VIEWSTATE, __VIEWSTATEGENERATOR and __EVENTVALIDATION, an
		/// optional __EVENTTARGET/__EVENTARGUMENT, and the given fields.
		/// </summary>
		public WebResult PostBack(string pathAndQuery, WebResult page, IDictionary<string, string> fields, string eventTarget = null, string eventArgument = null, string cookie = null)
		{
			Dictionary<string, string> all = new Dictionary<string, string>();
			foreach (string name in new[] { "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION" })
			{
				string value = page.Hidden(name);
				if (value != null)
					all[name] = value;
			}
			all["__EVENTTARGET"] = eventTarget ?? string.Empty;
			all["__EVENTARGUMENT"] = eventArgument ?? string.Empty;
			foreach (KeyValuePair<string, string> field in fields)
				all[field.Key] = field.Value;
			return Post(pathAndQuery, all, cookie);
		}

		private WebResult Run(string verb, string pathAndQuery, byte[] body, string cookie)
		{
			int q = pathAndQuery.IndexOf('?');
			string page = (q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q)).TrimStart('/');
			string query = q < 0 ? string.Empty : pathAndQuery.Substring(q + 1);
			StringWriter output = new StringWriter();
			Request request = new Request(page, query, output, verb, body, cookie);
			HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne(60000);
			request.Result.Body = output.ToString();
			request.Result.Bytes = request.Sent.ToArray();
			return request.Result;
		}

		private class Request : SimpleWorkerRequest
		{
			private readonly string _verb;
			private readonly byte[] _body;
			private readonly string _cookie;
			public readonly WebResult Result = new WebResult { Status = 200 };
			public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
			public readonly MemoryStream Sent = new MemoryStream();

			public Request(string page, string query, TextWriter output, string verb, byte[] body, string cookie)
				: base(page, query, output)
			{
				_verb = verb;
				_body = body;
				_cookie = cookie;
			}

			public override string GetHttpVerbName()
			{
				return _verb;
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return _body;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return true;
			}

			public override string GetKnownRequestHeader(int index)
			{
				switch (index)
				{
					case HeaderContentType:
						return _body != null ? "application/x-www-form-urlencoded" : null;
					case HeaderContentLength:
						return _body != null ? _body.Length.ToString() : null;
					case HeaderCookie:
						return _cookie;
				}
				return base.GetKnownRequestHeader(index);
			}

			public override void SendResponseFromMemory(byte[] data, int length)
			{
				Sent.Write(data, 0, length);
				base.SendResponseFromMemory(data, length);
			}

			public override void SendStatus(int statusCode, string statusDescription)
			{
				Result.Status = statusCode;
			}

			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderLocation)
					Result.Location = value;
				else if (index == HeaderSetCookie)
					AddCookie(value);
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
					AddCookie(value);
				else if (string.Equals(name, "Location", StringComparison.OrdinalIgnoreCase))
					Result.Location = value;
			}

			private void AddCookie(string header)
			{
				string pair = header.Split(';')[0];
				int eq = pair.IndexOf('=');
				if (eq > 0)
					Result.Cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1);
			}

			public override void EndOfRequest()
			{
				Done.Set();
			}
		}
	}

	/// <summary>One browser: keeps the session cookie and the last page for its post-backs.</summary>
	public class Browser
	{
		private readonly WebHost _host;
		/// <summary>The session cookie (another Browser given it opens pages in the same session).</summary>
		public string Cookie;
		public WebResult Page;
		public string Url;

		public Browser(WebHost host, string cookie = null)
		{
			_host = host;
			Cookie = cookie;
		}

		public WebResult Open(string url)
		{
			Url = url;
			return Keep(_host.Get(url, Cookie));
		}

		/// <summary>Posts back the last page with the given fields (a button: its name and text).</summary>
		public WebResult Post(IDictionary<string, string> fields, string target = null, string argument = null)
		{
			return Keep(_host.PostBack(Url, Page, fields ?? new Dictionary<string, string>(), target, argument, Cookie));
		}

		private WebResult Keep(WebResult result)
		{
			string session;
			if (result.Cookies.TryGetValue("ASP.NET_SessionId", out session))
				Cookie = "ASP.NET_SessionId=" + session;
			if (result.Status == 200)
				Page = result;
			return result;
		}
	}
}
