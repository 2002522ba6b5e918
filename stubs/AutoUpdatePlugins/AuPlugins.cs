// Stand-ins for the four update plug-ins that the product's update service supplies and that
// AuCore loads by the names in "<process exe>.plugins.xml" (licence, download, update, notify).
// The maker's plug-ins are not part of this repository. These are plain replacements:
//  - AuLicense always refuses: it never reports the licence as UPDATED, so no download or update
//    runs after it.
//  - AuDownload copies REMOTEPATH\BASENAME (a folder, not a server) into WORKINGDIRECTORYBASE.
//  - AuUpdate copies the downloaded file into WORKINGDIRECTORYBASE\<ENGINEID>\.
//  - AuNotify appends the cycle's outcome to WORKINGDIRECTORYBASE\notify.log instead of mailing
//    ADMINISTRATOREMAIL.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

using LANDETRO.Common.AutoUpdate.Base;

namespace AuPlugins
{
	public class AuLicense : IAUPlugin
	{
		const string CATEGORY = "autoupdate";

		public bool Init() { return true; }
		public void Uninit() { }

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			// No licence service answers here: LICENSEFINALSTATE keeps the value AuCore seeded.
			Trace.WriteLine("AuLicense: licence refused for engine " + parm["ENGINEID"], CATEGORY);
		}
	}

	public class AuDownload : IAUPlugin
	{
		const string CATEGORY = "autoupdate";

		public bool Init() { return true; }
		public void Uninit() { }

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			string src = Path.Combine((string)parm["REMOTEPATH"], (string)parm["BASENAME"]);
			string dst = Path.Combine((string)parm["WORKINGDIRECTORYBASE"], (string)parm["BASENAME"]);
			if (!File.Exists(src))
			{
				Trace.WriteLine("AuDownload: not found: " + src, CATEGORY);
				return;
			}
			byte[] data = File.ReadAllBytes(src);
			if (File.Exists(dst) && StructuralComparisons.StructuralEqualityComparer.Equals(File.ReadAllBytes(dst), data))
			{
				parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.ALREADYDOWNLOADED;
				return;
			}
			File.WriteAllBytes(dst, data);
			parm["AUDOWNLOADSIZE"] = (long)data.Length;
			parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.NEWDOWNLOAD;
		}
	}

	public class AuUpdate : IAUPlugin
	{
		public bool Init() { return true; }
		public void Uninit() { }

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			string work = (string)parm["WORKINGDIRECTORYBASE"];
			string dir = Path.Combine(work, (string)parm["ENGINEID"]);
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(work, (string)parm["BASENAME"]), Path.Combine(dir, (string)parm["BASENAME"]), true);
			parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.UPDATED;
		}
	}

	public class AuNotify : IAUPlugin
	{
		public bool Init() { return true; }
		public void Uninit() { }

		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
			string line = String.Format("{0:s} {1} to={2} license={3} download={4} update={5}",
				DateTime.Now, parm["ENGINEID"], parm["ADMINISTRATOREMAIL"],
				parm["LICENSEFINALSTATE"], parm["DOWNLOADFINALSTATE"], parm["UPDATEFINALSTATE"]);
			File.AppendAllText(Path.Combine((string)parm["WORKINGDIRECTORYBASE"], "notify.log"), line + Environment.NewLine);
		}
	}
}
