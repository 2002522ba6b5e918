// Stand-in for xdelta30p.x86-32.exe, the xdelta 3.0 Windows build that AuDiff runs from its base
// folder. It hands its arguments unchanged to Debian's xdelta3 (same options) and returns its
// exit code.
using System;
using System.Diagnostics;
using System.Text;

class Program
{
	static int Main(string[] args)
	{
		StringBuilder sb = new StringBuilder();
		foreach (string a in args)
		{
			if (sb.Length > 0)
				sb.Append(' ');
			sb.Append('"').Append(a.Replace("\"", "\\\"")).Append('"');
		}
		ProcessStartInfo psi = new ProcessStartInfo("xdelta3", sb.ToString());
		psi.UseShellExecute = false;
		using (Process p = Process.Start(psi))
		{
			p.WaitForExit();
			return p.ExitCode;
		}
	}
}
