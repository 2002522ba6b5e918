// Example host for AuCore (009): the part the product's update service plays. It makes an
// AuCore, lets it load the plug-ins named in "<process exe>.plugins.xml", runs one update cycle
// with the 16 parameters AuCore checks, prints the final states and the engine status, and
// unloads. Usage: AuHost.exe [working folder] [remote folder]
// Under Mono the process's exe is the runtime: scripts/autoupdate-example.sh starts this program
// through a copy of the runtime named AuHost.exe, beside which AuHost.exe.plugins.xml lies.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

using LANDETRO.Common.AutoUpdate;
using LANDETRO.Common.AutoUpdate.Base;

class Program
{
	static int Main(string[] args)
	{
		string work = Path.GetFullPath(args.Length > 0 ? args[0] : "work");
		string remote = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(work, "remote"));
		Directory.CreateDirectory(work);
		Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
		Trace.AutoFlush = true;

		AuCore core = new AuCore();
		if (!core.Init())
		{
			Console.WriteLine("Init failed");
			core.Uninit();
			return 1;
		}

		Hashtable parm = new Hashtable();
		parm["ENGINEID"] = "example";
		parm["WORKINGDIRECTORYBASE"] = work;
		parm["BASENAME"] = "definitions.dat";
		parm["CHECKUPDATES"] = true;
		parm["REMOTEPATH"] = remote;
		parm["USER"] = "";
		parm["PASSWORD"] = "";
		parm["PROXYENABLED"] = false;
		parm["PROXYESERVER"] = "";
		parm["PROXYPORT"] = 0;
		parm["PROXYAUTHENABLED"] = false;
		parm["PROXYUSER"] = "";
		parm["PROXYPW"] = "";
		parm["DIFFERENTIALUPDATE"] = false;
		parm["LICENSEKEY"] = "";
		parm["ADMINISTRATOREMAIL"] = "admin@localhost";

		core.DoUpdate(ref parm);

		foreach (string key in new string[] { "LICENSEFINALSTATE", "DOWNLOADFINALSTATE", "UPDATEFINALSTATE", "AUCOREFINALSTATE", "AUCOREFINALSTATEERROR" })
			Console.WriteLine(key + "=" + parm[key]);
		Hashtable status = core.GetStatus();
		foreach (string engine in status.Keys)
			Console.WriteLine("STATUS " + engine + "=" + ((ENGINESTATE)status[engine]).updatestate);

		core.Uninit();
		return 0;
	}
}
