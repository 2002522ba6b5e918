/*
 * Loads four plug-ins named in an XML file beside the host executable, then runs an update pass
 * through them on a caller-supplied Hashtable that carries both inputs and results. Init must
 * succeed before DoUpdate. DoUpdate seeds the result keys, checks that the required input keys are
 * present, and takes a named system mutex per working directory and engine so only one pass runs
 * for that pair at a time. doupdate then chains the license, download and update plug-ins
 * according to the states each one writes back, and ends with the notify plug-in. Each pass
 * records a per-engine state in a locked table that GetStatus copies out.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO;
using LANDETRO.Common.AutoUpdate.Base;

namespace LANDETRO.Common.AutoUpdate
{
	/// <summary>
	/// Assembly and class names for each plug-in, filled by read_plugins_config; a pair stays null
	/// if its element is absent from the config file.
	/// </summary>
	struct PLUGINS
	{
		public string licassembly;
		public string licobjectclass;
		public string downassembly;
		public string downobjectclass;
		public string updateassembly;
		public string updateobjectclass;
		public string notifyassembly;
		public string notifyobjectclass;
	}

	public class AuCore: MarshalByRefObject, IAUCore, IAUCoreContext
	{
		const string CATEGORY = "autoupdate";

		private IAUPlugin m_AuLicense;
		private IAUPlugin m_AuDownload;
		private IAUPlugin m_AuUpdate;
		private IAUPlugin m_AuNotify;

		/// <summary>
		/// Maps engine ID to its latest ENGINESTATE; every read and write of it happens under
		/// lock(this), in UpdateState and GetStatus.
		/// </summary>
		private Hashtable m_enginestate = new Hashtable();

		public AuCore()
		{
			Trace.WriteLine("AuCore::AuCore()", CATEGORY);
		}

		/// <summary>
		/// Returning null gives this remoted object an infinite lease, so the remoting runtime
		/// never disconnects it while clients still hold a proxy.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Overwrites any earlier entry for the same engine, so only the most recent state per
		/// engine is kept. Plug-ins receive this object as their context in DoWork.
		/// </summary>
		public void UpdateState(string strEngineID, UPDATESTATE state, object extra_parm)
		{
			Trace.WriteLine("AuCore::UpdateState("+strEngineID+")", CATEGORY);
			ENGINESTATE es;
			lock(this)
			{
				es.updatestate = state;
				es.extra_parm = extra_parm;
				m_enginestate[strEngineID] = es;
			}
		}

		public void DoUpdate(ref Hashtable parm)
		{
			Trace.WriteLine("AuCore::DoUpdate()", CATEGORY);

			if (parm == null)
				throw new NullReferenceException("parm is null");

			// Every result key is seeded before validation, so a caller can read all of them even
			// when the method returns early for invalid input or a running update.
			parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.INITVALUE;
			parm["DIFFFINALSTATE"] = DIFFFINALSTATE.INITVALUE;
			parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.INITVALUE;
			parm["LICENSEFINALSTATE"] = LICENSEFINALSTATE.INITVALUE;
			parm["AUCOREFINALSTATE"] = AUCOREFINALSTATE.INITVALUE;
			parm["AUUPDATEDDIFF"] = false;
			parm["AUDIFFFROMVERSION"] = (uint)0;
			parm["AUDIFFTOVERSION"] = (uint)0;
			parm["AUDOWNLOADSIZE"] = (long)0;

			// Only key presence is checked here; on failure no mutex is taken and no plug-in runs.
			if (!validate_parm(parm))
			{
				parm["AUCOREFINALSTATE"] = AUCOREFINALSTATE.INVALIDPARM;
				parm["AUCOREFINALSTATEERROR"] = "";
				return;
			}

			// The name is lower-cased so that paths differing only in letter case map to the same
			// mutex.
			string s_mtx = get_mtx_name(parm);
            s_mtx = s_mtx.ToLower();
            Trace.WriteLine("mtx: " + s_mtx, CATEGORY);

			bool b_created = false;
			Mutex _Mutex = null;

			try
			{
				// initiallyOwned is honoured only when this call creates the mutex. If b_created
				// is false, another thread or process holds the name and this call does not own
				// it, so it must not release it.
				_Mutex = new Mutex(true, s_mtx, out b_created);
				if (!b_created)
				{
					Trace.WriteLine("Updating already in progress", CATEGORY);
					parm["AUCOREFINALSTATE"] = AUCOREFINALSTATE.ALUPDATERUNNING;
					parm["AUCOREFINALSTATEERROR"] = "";
					return;
				}

				doupdate(parm);

				if (((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.NEWDOWNLOAD)
					&& ((UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.UPDATED))
				{
                    Trace.WriteLine("auupdateddiff: " + ((bool)parm["AUUPDATEDDIFF"]), CATEGORY);

					if ((bool)parm["AUUPDATEDDIFF"])
					{
                        Trace.WriteLine("audifffromversion: " + ((uint)parm["AUDIFFFROMVERSION"]), CATEGORY);
                        Trace.WriteLine("audifftoversion: " + ((uint)parm["AUDIFFTOVERSION"]), CATEGORY);
					}
				}

                Trace.WriteLine("downloadsize: " + ((long)parm["AUDOWNLOADSIZE"]), CATEGORY);
			}
			catch(Exception exc)
			{
                Trace.WriteLine("error: DoUpdate exception: " + exc.Message, CATEGORY);
			}
			finally
			{
				// Release only when this call owns the mutex; the handle is closed in either case
				// so the name disappears once no one else holds it.
				if (b_created)
					_Mutex.ReleaseMutex();

				if (_Mutex != null)
					_Mutex.Close();
			}
		}

		/// <summary>
		/// Expects the plug-in fields to have been set by Init. If they are still null, the first
		/// DoWork call throws NullReferenceException, which the catch below turns into
		/// AUCOREFINALSTATE.ERROR.
		/// </summary>
		internal void doupdate(Hashtable parm)
		{
			// The engine state is reset at the start so GetStatus never shows the previous pass's
			// result while this one runs.
			UpdateState((string)parm["ENGINEID"], UPDATESTATE.NONE, null);			

			try
			{
				Trace.WriteLine("Invoking AuLicense", CATEGORY);
				m_AuLicense.DoWork(parm, this);
			
				if (!parm.Contains("LICENSEFINALSTATE"))
				{
					throw new Exception("error: license state unknown");
				}

				// Decision chain: if the license state is UPDATED, download runs; if download
				// reports NEWDOWNLOAD, update runs. ALREADYDOWNLOADED counts as updated without
				// running the update plug-in, and any other download or license state gives
				// NOTUPDATED.
				if ((LICENSEFINALSTATE)parm["LICENSEFINALSTATE"] == LICENSEFINALSTATE.UPDATED)
				{
					Trace.WriteLine("Invoking AuDownload", CATEGORY);
					m_AuDownload.DoWork(parm, this);

					if (!parm.Contains("DOWNLOADFINALSTATE"))
					{
						throw new Exception("error: download state unknown");
					}

					if ((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.NEWDOWNLOAD)
					{
						Trace.WriteLine("Invoking AuUpdate", CATEGORY);
						m_AuUpdate.DoWork(parm, this);
			
						// INITVALUE is accepted as success, so an update plug-in that leaves the
						// key untouched still marks the engine UPDATED.
						if (((UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.UPDATED)
							|| ((UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.INITVALUE))
						{
							UpdateState((string)parm["ENGINEID"], UPDATESTATE.UPDATED, null);
						}
						else
						{
							UpdateState((string)parm["ENGINEID"], UPDATESTATE.NOTUPDATED, null);
						}
					}
					else if((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.ALREADYDOWNLOADED)
					{
						UpdateState((string)parm["ENGINEID"], UPDATESTATE.UPDATED, null);
					}
					else
					{
						UpdateState((string)parm["ENGINEID"], UPDATESTATE.NOTUPDATED, null);
					}
				}
				else
				{
					UpdateState((string)parm["ENGINEID"], UPDATESTATE.NOTUPDATED, null);
				}

				// Notify runs whatever the license and download outcome was, with the engine state
				// already recorded, but it is skipped if any earlier plug-in throws.
				Trace.WriteLine("Invoking AuNotify", CATEGORY);
				m_AuNotify.DoWork(parm, this);

				parm["AUCOREFINALSTATE"] = AUCOREFINALSTATE.UPDATED;
				parm["AUCOREFINALSTATEERROR"] = "";
			}
			catch(Exception exc)
			{
  				Trace.WriteLine("error: invoking plug-ins exception " + exc.ToString(), CATEGORY);
				parm["AUCOREFINALSTATE"] = AUCOREFINALSTATE.ERROR;
				parm["AUCOREFINALSTATEERROR"] = exc.Message;
				UpdateState((string)parm["ENGINEID"], UPDATESTATE.NOTUPDATED, null);
			}
		}

		#region Context

		/// <summary>
		/// Returns false at the first missing key and traces only that one; values and their types
		/// are not checked.
		/// </summary>
		bool validate_parm(Hashtable parm)
		{
			if (!parm.Contains("ENGINEID"))
			{
				Trace.WriteLine("Property PROPERTYID.ENGINEID not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("WORKINGDIRECTORYBASE"))
			{
				Trace.WriteLine("Property PROPERTYID.WORKINGDIRECTORYBASE not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("BASENAME"))
			{
				Trace.WriteLine("Property PROPERTYID.BASENAME not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("CHECKUPDATES"))
			{
				Trace.WriteLine("Property PROPERTYID.CHECKUPDATES not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("REMOTEPATH"))
			{
				Trace.WriteLine("Property PROPERTYID.REMOTEPATH not found", CATEGORY);
				return false;
			}				
	
			if (!parm.Contains("USER"))
			{
				Trace.WriteLine("Property PROPERTYID.USER not found", CATEGORY);
				return false;
			}	

			if (!parm.Contains("PASSWORD"))
			{
				Trace.WriteLine("Property PROPERTYID.PASSWORD not found", CATEGORY);
				return false;
			}	
	
			if (!parm.Contains("PROXYENABLED"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYENABLED not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("PROXYESERVER"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYESERVER not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("PROXYPORT"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYPORT not found", CATEGORY);
				return false;
			}
	
			if (!parm.Contains("PROXYAUTHENABLED"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYAUTHENABLED not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("PROXYUSER"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYUSER not found", CATEGORY);
				return false;
			}

			if (!parm.Contains("PROXYPW"))
			{
				Trace.WriteLine("Property PROPERTYID.PROXYPW not found", CATEGORY);
				return false;
			}	

			if (!parm.Contains("DIFFERENTIALUPDATE"))
			{
				Trace.WriteLine("Property PROPERTYID.DIFFERENTIALUPDATE not found", CATEGORY);
				return false;
			}	

			if (!parm.Contains("LICENSEKEY"))
			{
				Trace.WriteLine("Property PROPERTYID.LICENSEKEY not found", CATEGORY);
				return false;
			}	

			if (!parm.Contains("ADMINISTRATOREMAIL"))
			{
				Trace.WriteLine("Property PROPERTYID.ADMINISTRATOREMAIL not found", CATEGORY);
				return false;
			}	

				
			return true;
		}

		/// <summary>
		/// Returns a new table filled under the lock, so callers, possibly remote, can enumerate it
		/// while UpdateState keeps writing to the original.
		/// </summary>
		public Hashtable GetStatus()
		{
			lock(this)
			{
				Hashtable ht = new Hashtable();

				foreach(string s in m_enginestate.Keys)
				{
					ht[s] = m_enginestate[s];
				}

				return ht;
			}
		}
		#endregion

		/// <summary>
		/// Plug-ins are created and initialised in the order download, update, notify, license; the
		/// first failure returns false and leaves the earlier ones loaded, which Uninit can still
		/// release.
		/// </summary>
		public bool Init()
		{
			Trace.WriteLine("AuCore::Init()", CATEGORY);

			PLUGINS plugins = new PLUGINS();
			if (!read_plugins_config(ref plugins))
				return false;

			try
			{
				Trace.WriteLine("Loading DownloadPlugin", CATEGORY);
				// Activator.CreateInstance loads the named assembly and creates the named type;
				// Unwrap yields the object, which must implement IAUPlugin or the cast throws and
				// is caught below.
				ObjectHandle hndl = Activator.CreateInstance(plugins.downassembly, plugins.downobjectclass);
				m_AuDownload = (IAUPlugin)hndl.Unwrap();
				if (m_AuDownload.Init())
				{
					Trace.WriteLine("DownloadPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize DownloadPlugin", CATEGORY);
					return false;
				}

				Trace.WriteLine("Loading UpdatePlugin", CATEGORY);
				hndl = Activator.CreateInstance(plugins.updateassembly, plugins.updateobjectclass);
				m_AuUpdate   = (IAUPlugin)hndl.Unwrap();
				if (m_AuUpdate.Init())
				{
					Trace.WriteLine("UpdatePlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize UpdatePlugin", CATEGORY);
					return false;
				}

				Trace.WriteLine("Loading NotifyPlugin", CATEGORY);
				hndl = Activator.CreateInstance(plugins.notifyassembly, plugins.notifyobjectclass);
				m_AuNotify   = (IAUPlugin)hndl.Unwrap();
				if (m_AuNotify.Init())
				{
					Trace.WriteLine("NotifyPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize NotifyPlugin", CATEGORY);
					return false;
				}

				Trace.WriteLine("Loading LicPlugin", CATEGORY);
				hndl = Activator.CreateInstance(plugins.licassembly, plugins.licobjectclass);
				m_AuLicense   = (IAUPlugin)hndl.Unwrap();
				if (m_AuLicense.Init())
				{
					Trace.WriteLine("LicPlugin loaded and initialized", CATEGORY);
				}
				else
				{
					Trace.WriteLine("error: Failed to initialize LicPlugin", CATEGORY);
					return false;
				}
		
			}
			catch(Exception exc)
			{
  				Trace.WriteLine("error: loading plug-ins exception " + exc.ToString(), CATEGORY);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false on any exception, for example a missing file or malformed XML. A plugin
		/// pair that was never set stays null here.
		/// </summary>
		bool read_plugins_config(ref PLUGINS plugins)
		{
			Trace.WriteLine("AuCore::read_plugins_config()", CATEGORY);

			try
			{
				// The config path is the executable's full path plus a suffix, e.g.
				// C:\app\host.exe becomes C:\app\host.exe.plugins.xml.
				string     configfile = Process.GetCurrentProcess().MainModule.FileName + ".plugins.xml";
				StreamReader objreader  = new StreamReader(configfile);

				XmlDocument xd = new XmlDocument();
				xd.Load(objreader);
			
				XPathDocument oXPath = new XPathDocument(configfile);
				XPathNavigator oNav = oXPath.CreateNavigator();
				XPathExpression exp = oNav.Compile("/Plugins/*");
				XPathNodeIterator iter = oNav.Select(exp);

				// Each child of the root Plugins element is matched by local name; unknown
				// elements are ignored, and a repeated element overwrites the earlier one.
				// GetAttribute returns an empty string when the attribute is missing.
				while (iter.MoveNext())
				{
					if (iter.Current.LocalName.Equals("LicPlugin"))
					{
						plugins.licassembly = iter.Current.GetAttribute("assembly", "");
						plugins.licobjectclass = iter.Current.GetAttribute("objectclass", "");
					}
					else if (iter.Current.LocalName.Equals("DownloadPlugin"))
					{
						plugins.downassembly = iter.Current.GetAttribute("assembly", "");
						plugins.downobjectclass = iter.Current.GetAttribute("objectclass", "");
					}
					else if (iter.Current.LocalName.Equals("UpdatePlugin"))
					{
						plugins.updateassembly = iter.Current.GetAttribute("assembly", "");
						plugins.updateobjectclass = iter.Current.GetAttribute("objectclass", "");
					}
					else if (iter.Current.LocalName.Equals("NotifyPlugin"))
					{
						plugins.notifyassembly = iter.Current.GetAttribute("assembly", "");
						plugins.notifyobjectclass = iter.Current.GetAttribute("objectclass", "");
					}
				}

				return true;
			}
			catch(Exception exc)
			{
				Trace.WriteLine("error: Reading plugin config: "+ exc.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Each plug-in is uninitialised and then cleared, so calling this after a partial Init, or
		/// twice, touches only plug-ins that are still set.
		/// </summary>
		public void Uninit()
		{
			Trace.WriteLine("AuCore::Uninit()", CATEGORY);

			if (m_AuLicense != null)
			{
				m_AuLicense.Uninit();
				m_AuLicense = null;
			}

			if (m_AuDownload != null)
			{
				m_AuDownload.Uninit();
				m_AuDownload = null;
			}

			if (m_AuUpdate != null)
			{
				m_AuUpdate.Uninit();
				m_AuUpdate = null;
			}

			if (m_AuNotify != null)
			{
				m_AuNotify.Uninit();
				m_AuNotify = null;
			}
		}

		/// <summary>
		/// Example: WORKINGDIRECTORYBASE C:\work and ENGINEID Eng1 give C:\work|Eng1, then
		/// C:|work|Eng1. Backslashes are replaced because Windows reads a backslash in a mutex name
		/// as a namespace separator, as in Global\.
		/// </summary>
		internal string get_mtx_name(Hashtable parm)
		{
			string s = (string)parm["WORKINGDIRECTORYBASE"] + "|" + (string)parm["ENGINEID"];
			return s.Replace('\\', '|');
		}
	}
}
