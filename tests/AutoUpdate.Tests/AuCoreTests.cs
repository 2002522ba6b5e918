/*
 * Exercises AuCore's update cycle through DoUpdate, which takes a Hashtable of parameters by
 * reference and writes its results back into it, and through GetStatus and Init. One test runs a
 * whole cycle in a separate host process and checks its printed results and its notify log. The
 * other tests call AuCore in the test process with parameters from Parms, each in a fresh
 * temporary folder. They cover a missing parameter, a second cycle while the lock is held, a
 * plug-in failure repeated on one instance, and Init without a plug-ins file.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LANDETRO.Common.AutoUpdate;
using LANDETRO.Common.AutoUpdate.Base;
using Xunit;

public class AuCoreTests
{
	/// <summary>
	/// Makes a new, uniquely named folder under the temp path on each call, so tests share no
	/// files. Nothing here deletes it.
	/// </summary>
	static string NewDir()
	{
		string d = Path.Combine(Path.GetTempPath(), "autest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return d;
	}

	/// <summary>
	/// Every string key DoUpdate reads is first set to empty, then the ones the tests depend on get
	/// values. The missing-parameter test removes ADMINISTRATOREMAIL from this set to make it
	/// invalid.
	/// </summary>
	static Hashtable Parms(string work)
	{
		Hashtable p = new Hashtable();
		foreach (string k in new string[] { "ENGINEID", "BASENAME", "REMOTEPATH", "USER", "PASSWORD", "PROXYESERVER",
			"PROXYUSER", "PROXYPW", "LICENSEKEY", "ADMINISTRATOREMAIL" })
			p[k] = "";
		p["ENGINEID"] = "engine1";
		p["WORKINGDIRECTORYBASE"] = work;
		p["CHECKUPDATES"] = true;
		p["PROXYENABLED"] = false;
		p["PROXYPORT"] = 0;
		p["PROXYAUTHENABLED"] = false;
		p["DIFFERENTIALUPDATE"] = false;
		return p;
	}

	[Fact]
	public void UpdateCycle_LicenceRefused_OnlyNotifyRuns()
	{
		// The example host runs through a copy of the runtime named AuHost.exe, so that AuCore
		// finds AuHost.exe.plugins.xml beside the process's exe.
		string dir = NewDir();
		string bin = AppDomain.CurrentDomain.BaseDirectory;
		// The child process's main module becomes AuHost.exe in dir, so the copied plugins file
		// sits beside it.
		File.Copy(Process.GetCurrentProcess().MainModule.FileName, Path.Combine(dir, "AuHost.exe"));
		File.Copy(Path.Combine(bin, "AuHost.exe.plugins.xml"), Path.Combine(dir, "AuHost.exe.plugins.xml"));
		string work = Path.Combine(dir, "work"), remote = Path.Combine(dir, "remote");
		Directory.CreateDirectory(remote);
		File.WriteAllText(Path.Combine(remote, "definitions.dat"), "new definitions");

		// The child is the copied runtime. Its arguments are the real AuHost.exe from bin, then
		// the working folder and the remote folder, each quoted.
		ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(dir, "AuHost.exe"),
			"\"" + Path.Combine(bin, "AuHost.exe") + "\" \"" + work + "\" \"" + remote + "\"");
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		string output;
		using (Process p = Process.Start(psi))
		{
			// All output is read before WaitForExit, so the child never blocks on a full output
			// pipe.
			output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
		}

		// After the licence refusal, licence, download and update stay at INITVALUE, yet AuCore
		// reports UPDATED and the example engine NOTUPDATED. The remote file is not copied into
		// work, but the notify plug-in still logs the states.
		Assert.Contains("LICENSEFINALSTATE=INITVALUE", output);
		Assert.Contains("DOWNLOADFINALSTATE=INITVALUE", output);
		Assert.Contains("UPDATEFINALSTATE=INITVALUE", output);
		Assert.Contains("AUCOREFINALSTATE=UPDATED", output);
		Assert.Contains("STATUS example=NOTUPDATED", output);
		Assert.False(File.Exists(Path.Combine(work, "definitions.dat")));
		Assert.Contains("license=INITVALUE download=INITVALUE", File.ReadAllText(Path.Combine(work, "notify.log")));
	}

	[Fact]
	public void DoUpdate_MissingParameter_IsInvalidAndSeedsResults()
	{
		AuCore core = new AuCore();
		Hashtable p = Parms(NewDir());
		p.Remove("ADMINISTRATOREMAIL");
		core.DoUpdate(ref p);

		Assert.Equal(AUCOREFINALSTATE.INVALIDPARM, p["AUCOREFINALSTATE"]);
		Assert.Equal(LICENSEFINALSTATE.INITVALUE, p["LICENSEFINALSTATE"]);
		Assert.Equal(DOWNLOADFINALSTATE.INITVALUE, p["DOWNLOADFINALSTATE"]);
		Assert.Equal(DIFFFINALSTATE.INITVALUE, p["DIFFFINALSTATE"]);
		// Even when the parameters are invalid, the result keys are seeded with their initial
		// values and no engine status is recorded.
		Assert.Equal(false, p["AUUPDATEDDIFF"]);
		Assert.Equal(0L, p["AUDOWNLOADSIZE"]);
		Assert.Empty(core.GetStatus());

		Hashtable none = null;
		// DoUpdate does not guard against a null table: it throws NullReferenceException.
		Assert.Throws<NullReferenceException>(() => core.DoUpdate(ref none));
	}

	[Fact]
	public void DoUpdate_WhileACycleRuns_LeavesAtOnce()
	{
		string work = NewDir();
		// A running cycle holds the mutex named after working folder and engine.
		string name = (work + "|engine1").Replace('\\', '|').ToLower();
		ManualResetEvent held = new ManualResetEvent(false), done = new ManualResetEvent(false);
		Thread first = new Thread(() =>
		{
			// The thread creates the mutex owned and releases it itself, because a Mutex may only
			// be released by the thread that owns it.
			using (Mutex m = new Mutex(true, name))
			{
				held.Set();
				done.WaitOne();
				m.ReleaseMutex();
			}
		});
		first.Start();
		// Blocks until the mutex is really held, so DoUpdate meets a taken lock.
		held.WaitOne();

		AuCore core = new AuCore();
		Hashtable p = Parms(work);
		// The upper-case id still finds the lower-cased lock held above.
		p["ENGINEID"] = "ENGINE1";
		core.DoUpdate(ref p);
		// The holder lets go only after DoUpdate has returned, so DoUpdate must have left without
		// waiting for the lock.
		done.Set();
		first.Join();

		Assert.Equal(AUCOREFINALSTATE.ALUPDATERUNNING, p["AUCOREFINALSTATE"]);
		Assert.Empty(core.GetStatus());
	}

	[Fact]
	public void DoUpdate_PluginFailure_EndsInErrorAndFreesTheLock()
	{
		// Without Init no plug-in is loaded: invoking the licence plug-in throws.
		AuCore core = new AuCore();
		// Both runs use one instance and the same folder. The second run would find the lock taken
		// if the failed first run had not freed it.
		for (int run = 0; run < 2; run++)
		{
			Hashtable p = Parms("same");
			core.DoUpdate(ref p);
			Assert.Equal(AUCOREFINALSTATE.ERROR, p["AUCOREFINALSTATE"]);
			Assert.NotEqual("", p["AUCOREFINALSTATEERROR"]);
			Assert.Equal(UPDATESTATE.NOTUPDATED, ((ENGINESTATE)core.GetStatus()["engine1"]).updatestate);
		}
	}

	[Fact]
	public void Init_WithoutPluginsConfig_Fails()
	{
		// The test runner's exe has no plugins.xml beside it.
		AuCore core = new AuCore();
		Assert.False(core.Init());
		core.Uninit();
	}
}
