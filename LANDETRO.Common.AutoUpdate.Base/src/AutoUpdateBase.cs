using System;
using System.Collections;

namespace LANDETRO.Common.AutoUpdate.Base
{
	/// <summary>
	/// Per-engine result of the last update cycle, as AuCore.GetStatus hands it out (also over
	/// remoting, hence serializable).
	/// </summary>
	[Serializable]
	public struct ENGINESTATE
	{
		public UPDATESTATE updatestate;
		public object extra_parm;
	}

	public enum UPDATESTATE
	{
		NONE,
		UPDATED,
		NOTUPDATED
	}

	public enum DOWNLOADFINALSTATE
	{
		INITVALUE,
		NEWDOWNLOAD,
		ALREADYDOWNLOADED
	}

	public enum DIFFFINALSTATE
	{
		INITVALUE,
		SUCCEEDED,
		FAILED,
		UNKNOWN
	}

	public enum UPDATEFINALSTATE
	{
		INITVALUE,
		UPDATED
	}

	public enum LICENSEFINALSTATE
	{
		INITVALUE,
		UPDATED
	}

	public enum AUCOREFINALSTATE
	{
		INITVALUE,
		UPDATED,
		INVALIDPARM,
		ALUPDATERUNNING,
		ERROR
	}

	/// <summary>
	/// What a plug-in may call back on the core while it works.
	/// </summary>
	public interface IAUCoreContext
	{
		void UpdateState(string strEngineID, UPDATESTATE state, object extra_parm);
	}

	/// <summary>
	/// A step of the update cycle (licence, download, update, notify, diff). DoWork reads its
	/// inputs from parm and writes its results back into it.
	/// </summary>
	public interface IAUPlugin
	{
		bool Init();
		void Uninit();
		void DoWork(Hashtable parm, IAUCoreContext aucore);
	}

	/// <summary>
	/// The update cycle as the update service calls it.
	/// </summary>
	public interface IAUCore
	{
		bool Init();
		void Uninit();
		void DoUpdate(ref Hashtable parm);
		Hashtable GetStatus();
	}
}
