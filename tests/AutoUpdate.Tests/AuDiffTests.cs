/*
 * Runs AuDiff.DoWork on a Hashtable of patch parameters and checks the DIFFFINALSTATE and
 * DIFFAPPLIEDONARCHIVE it writes back, for the xdelta and vendor methods. Each test instance has
 * its own temp folder. Patch builds an old file, a new file with one line added, and an xdelta3
 * patch from old to new. DoWork runs AuDiff inside a fresh AppDomain whose base folder ends in a
 * separator, and returns the table it gets back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using LANDETRO.Common.AutoUpdate;
using LANDETRO.Common.AutoUpdate.Base;
using Xunit;

public class AuDiffTests
{
	readonly string dir;

	public AuDiffTests()
	{
		dir = Path.Combine(Path.GetTempPath(), "audiff-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
	}

	// AuDiff runs its tools from the base folder as BaseDirectory + name. The runner's test domain
	// has no trailing separator there, so AuDiff runs in a domain set up as a host's would be.
	public class Host : MarshalByRefObject
	{
		/// <summary>
		/// Runs inside the new domain. The Hashtable crosses the boundary by value in both
		/// directions, so callers must use the returned table, as the tests do with parm =
		/// DoWork(parm).
		/// </summary>
		public Hashtable DoWork(Hashtable parm)
		{
			new AuDiff().DoWork(parm, null);
			return parm;
		}
	}

	static Hashtable DoWork(Hashtable parm)
	{
		AppDomainSetup setup = new AppDomainSetup();
		// Strips any trailing separators, then appends exactly one.
		setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
		AppDomain domain = AppDomain.CreateDomain("audiff", null, setup);
		try
		{
			Host host = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
			return host.DoWork(parm);
		}
		finally
		{
			// The domain is unloaded even when DoWork throws.
			AppDomain.Unload(domain);
		}
	}

	string F(string name) { return Path.Combine(dir, name); }

	Hashtable Patch(string method)
	{
		// Joining 200 nulls with "\n" gives 199 newlines. Each one becomes "definition line\n", so
		// the old file holds 199 such lines.
		File.WriteAllText(F("old"), string.Join("\n", new string[200]).Replace("\n", "definition line\n"));
		File.WriteAllText(F("new"), File.ReadAllText(F("old")) + "added definition\n");
		// -e encodes, -f overwrites an existing patch, and -s names old as the source, so the
		// patch turns old into new.
		Process p = Process.Start(new ProcessStartInfo("xdelta3", "-e -f -s \"" + F("old") + "\" \"" + F("new") + "\" \"" + F("patch") + "\"") { UseShellExecute = false });
		p.WaitForExit();
		Assert.Equal(0, p.ExitCode);
		Hashtable parm = new Hashtable();
		parm["OLDFILE"] = F("old");
		parm["NEWFILE"] = F("out");
		parm["PATCH"] = F("patch");
		parm["DIFFMETHOD"] = method;
		return parm;
	}

	[Fact]
	public void Xdelta_AppliesPatch_OverAnEarlierOutput()
	{
		Hashtable parm = Patch("xdelta");
		// A leftover output file must be overwritten, not refused.
		File.WriteAllText(F("out"), "left from an earlier run");
		parm = DoWork(parm);

		Assert.Equal(DIFFFINALSTATE.SUCCEEDED, parm["DIFFFINALSTATE"]);
		Assert.Equal(true, parm["DIFFAPPLIEDONARCHIVE"]);
		Assert.Equal(File.ReadAllText(F("new")), File.ReadAllText(F("out")));
	}

	[Fact]
	public void Xdelta_BrokenPatch_Fails()
	{
		Hashtable parm = Patch("xdelta");
		File.WriteAllText(F("patch"), "not a delta");
		parm = DoWork(parm);

		Assert.Equal(DIFFFINALSTATE.FAILED, parm["DIFFFINALSTATE"]);
	}

	[Fact]
	public void MissingInputOrUnknownMethod_PatchesNothing()
	{
		Hashtable parm = Patch("xdelta");
		File.WriteAllText(F("out"), "kept");
		// Without PATCH the result is FAILED, and DIFFAPPLIEDONARCHIVE is never set.
		parm.Remove("PATCH");
		parm = DoWork(parm);
		Assert.Equal(DIFFFINALSTATE.FAILED, parm["DIFFFINALSTATE"]);
		Assert.False(parm.Contains("DIFFAPPLIEDONARCHIVE"));

		// Method names match case-sensitively: "XDelta" gives UNKNOWN and leaves out untouched.
		parm = Patch("XDelta");
		File.WriteAllText(F("out"), "kept");
		parm = DoWork(parm);
		Assert.Equal(DIFFFINALSTATE.UNKNOWN, parm["DIFFFINALSTATE"]);
		Assert.Equal("kept", File.ReadAllText(F("out")));
	}

	[Fact]
	public void Vendor_AppliesVersionsAfterTheOldOne_OnTheFolder()
	{
		string defs = F("defs");
		Directory.CreateDirectory(defs);
		foreach (string v in new string[] { "41", "42", "43" })
		{
			// Creates diffs/41, diffs/42 and diffs/43, each holding a v<n>.def file.
			Directory.CreateDirectory(F("diffs/" + v));
			File.WriteAllText(F("diffs/" + v + "/v" + v + ".def"), v);
		}
		Hashtable parm = new Hashtable();
		parm["OLDFILE"] = F("defs.zip");
		parm["NEWFILE"] = F("defs-new.zip");
		parm["PATCH"] = F("diffs/patch.zip");
		parm["DIFFMETHOD"] = "vendor";
		parm["ENGINEID"] = "VIPRE";
		parm["OLDFOLDER"] = defs;
		// With old version 41 and new version 43, only 42 and 43 are applied, so v41.def never
		// reaches defs.
		parm["OLDVERSION"] = (uint)41;
		parm["NEWVERSION"] = (uint)43;
		parm = DoWork(parm);
		Assert.Equal(DIFFFINALSTATE.SUCCEEDED, parm["DIFFFINALSTATE"]);
		// The vendor method changes OLDFOLDER in place rather than the archive.
		Assert.Equal(false, parm["DIFFAPPLIEDONARCHIVE"]);
		Assert.False(File.Exists(Path.Combine(defs, "v41.def")));
		Assert.True(File.Exists(Path.Combine(defs, "v43.def")));

		// With the engine id "other" the vendor method fails.
		parm["ENGINEID"] = "other";
		parm = DoWork(parm);
		Assert.Equal(DIFFFINALSTATE.FAILED, parm["DIFFFINALSTATE"]);
	}
}
