/*
 * Checks one install's web interface through an in-process host. The fixture lays out an install
 * once per test class, or reuses the one WEB_TESTS_INSTALL names, and gives it its own registry
 * and a state folder for the engine helper. The tests then check pages for HTML, status,
 * redirects, cookies and the lines added to configchanged.log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// One install laid out by scripts/install.sh (the web root is its interface/ folder) with the engine
	/// helper's state folder beside it, hosted in-process.
	/// </summary>
	public class WebFixture : IDisposable
	{
		public readonly string Install;
		public readonly string WmlhState;
		public readonly WebHost Host;

		/// <summary>
		/// True only when this fixture made the install, so that Dispose deletes nothing it did not
		/// make.
		/// </summary>
		private readonly bool _laidOut;

		/// <summary>Lays out a new install, or uses the one WEB_TESTS_INSTALL names (quicker while working on pages).</summary>
		public WebFixture()
		{
			string root = TestSupport.RepoRoot();
			Install = Environment.GetEnvironmentVariable("WEB_TESTS_INSTALL");
			_laidOut = string.IsNullOrEmpty(Install);
			// The process id keeps the folder apart from other runs on the same machine.
			if (_laidOut)
				Install = Path.Combine(Path.GetTempPath(), "Web.Tests-" + Process.GetCurrentProcess().Id);
			// a registry of its own (before anything reads it): other test runs lay out installs at the same time
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Install + ".registry");
			// A failed install.sh fails the fixture, and so every test of the class.
			if (_laidOut)
				Assert.Equal(0, Run(root, "bash", "scripts/install.sh " + Install));
			// as the installer sets it: the licence and evaluation reminders are on
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\WebMonitor").SetValue("StatusNotifications", 1);
			// WMLH_STATE, set for the whole process, names this folder to the engine helper;
			// ConfigChangedLog reads from it.
			WmlhState = Path.Combine(Install, "wmlh-state");
			Directory.CreateDirectory(WmlhState);
			Environment.SetEnvironmentVariable("WMLH_STATE", WmlhState);
			// Created last, after the environment variables and the registry value are in place.
			Host = WebHost.Create(Path.Combine(Install, "interface"));
		}

		/// <summary>
		/// Unlike TestSupport.Run, it neither reads the output nor asserts: the caller gets the
		/// exit code.
		/// </summary>
		private static int Run(string folder, string program, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false };
			using (Process process = Process.Start(start))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		public string ConfigChangedLog()
		{
			string log = Path.Combine(WmlhState, "configchanged.log");
			// Empty before the first line is written, so the tests can compare the log before and
			// after a request.
			return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
		}

		public void Dispose()
		{
			if (_laidOut)
				Run(Path.GetTempPath(), "rm", "-rf " + Install + " " + Install + ".registry");
		}
	}

	public class ShellTests : IClassFixture<WebFixture>
	{
		private readonly WebFixture _web;

		public ShellTests(WebFixture web)
		{
			_web = web;
		}

		[Fact]
		public void ContentRendersTheTreeAndTheExpiredPopup()
		{
			WebResult page = _web.Host.Get("content.aspx");

			Assert.Equal(200, page.Status);
			Assert.Contains("href=\"ActiveConnections.aspx\"", page.Body);
			Assert.Contains("href=\"Licensing.aspx\"", page.Body);
			Assert.Contains("href=\"configuration.aspx\"", page.Body);
			// the engine's licence answer is "expired trial": the reminder opens with Buy Now
			Assert.Contains("DisplayNagDIV('nagDivPopupMask', 'nagDivPopupShadow', 'nagDivPopupWindow');", page.Body);
			Assert.Contains("Extend Evaluation", page.Body);
			// With no last-page cookie, the frame opens ActiveConnections.aspx.
			Assert.Contains("iframe2.src = 'ActiveConnections.aspx';", page.Body);
		}

		[Fact]
		public void EveryPageTheTreeOpensIsAFileOfThatName()
		{
			WebResult page = _web.Host.Get("content.aspx");
			HashSet<string> files = new HashSet<string>();
			foreach (string file in Directory.GetFileSystemEntries(Path.Combine(_web.Install, "interface")))
				files.Add(Path.GetFileName(file));

			// The capture stops at a quote or ?, so data-value="Whitelist.aspx?x=1" is checked as
			// Whitelist.aspx.
			foreach (System.Text.RegularExpressions.Match link in System.Text.RegularExpressions.Regex.Matches(page.Body, "data-value=\"([^\"?]+)"))
				Assert.Contains(link.Groups[1].Value, files);
		}

		/// <summary>
		/// Only a plain local page name in the cookie is opened; a javascript: or //host value
		/// falls back to ActiveConnections.aspx.
		/// </summary>
		[Theory]
		[InlineData("WebMonSelectedPage=Whitelist.aspx", "Whitelist.aspx")]
		[InlineData("WebMonSelectedPage=javascript:alert(1)", "ActiveConnections.aspx")]
		[InlineData("WebMonSelectedPage=//elsewhere.example/x.aspx", "ActiveConnections.aspx")]
		public void ContentOpensTheLastLocalPage(string cookie, string opened)
		{
			WebResult page = _web.Host.Get("content.aspx", cookie);

			Assert.Contains("iframe2.src = '" + opened + "';", page.Body);
		}

		[Fact]
		public void ContentAfterALicenceSaveOpensLicensing()
		{
			// Licensing, a SuperPage, has set the last-page cookie to itself
			WebResult page = _web.Host.Get("content.aspx?lic=1", "WebMonSelectedPage=Licensing.aspx");

			Assert.Equal(200, page.Status);
			// Licensing opens with save=1 and a random value after randomGuid=, so only the start
			// is compared.
			Assert.Contains("iframe2.src = 'Licensing.aspx?save=1&randomGuid=", page.Body);
		}

		[Fact]
		public void LicensingSavesANewKeyAndTellsTheEngine()
		{
			WebResult page = _web.Host.Get("Licensing.aspx");
			Assert.Equal("Licensing.aspx", page.Cookies["WebMonSelectedPage"]);
			string session = "ASP.NET_SessionId=" + page.Cookies["ASP.NET_SessionId"];
			Assert.Contains("value=\"Evaluation\"", page.Body);
			Assert.Contains("Expired", page.Body);
			// The log before the save; the save must add exactly one line to it.
			string told = _web.ConfigChangedLog();

			// The post-back carries the session cookie of the first GET; the key is sent with
			// spaces around it and read back trimmed.
			WebResult saved = _web.Host.PostBack("Licensing.aspx", page,
				new Dictionary<string, string> { { "txtLicenseKey", " NEW-KEY-1234 " }, { "btnSave", "Save" } }, cookie: session);

			Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
			Assert.Contains("parent.window.location='content.aspx?lic=1'", saved.Body);
			Assert.Contains("value=\"NEW-KEY-1234\"", _web.Host.Get("Licensing.aspx").Body);
			Assert.Equal(told + "\n", _web.ConfigChangedLog());
		}

		[Theory]
		[InlineData("webfilteredition.aspx")]
		[InlineData("websecurityedition.aspx")]
		public void EditionPagesSendTheUnlicensedToUnlicensedHtm(string link)
		{
			WebResult page = _web.Host.Get(link);

			// With the expired licence, both edition pages redirect to Unlicensed.htm instead of
			// rendering.
			Assert.Equal(302, page.Status);
			Assert.EndsWith("Unlicensed.htm", page.Location);
		}

		[Fact]
		public void VersionInformationShowsTheInstalledVersion()
		{
			WebResult page = _web.Host.Get("VersionInformation.aspx?ID=1");

			Assert.Contains("5.0", page.Body);
			// The new-build check button is not rendered.
			Assert.DoesNotContain("btnCkeckNewBuild", page.Body);
		}

		[Fact]
		public void LiveRulesTellsTheEngine()
		{
			_web.Host.Get("LiveRules.aspx");

			// A plain GET of LiveRules.aspx already adds a LiveRules line to the log.
			Assert.EndsWith("LiveRules\n", _web.ConfigChangedLog());
		}
	}
}
