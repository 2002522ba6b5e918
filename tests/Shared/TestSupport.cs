// Test helper shared by the test projects (linked with <Compile Include="../Shared/TestSupport.cs" />):
// the checkout's root, a process run that must succeed, an install laid out, the start and end of a DBCore host process.
// TestSupport.Sqlite.cs and TestSupport.Firebird.cs add the database helpers for projects that use them.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Shared
{
	public static partial class TestSupport
	{
		/// <summary>The checkout's root: the first folder above the test's output that holds Security.slnx.</summary>
		public static string RepoRoot()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "Security.slnx")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			return repo;
		}

		/// <summary>Runs a program in a folder, asserts its exit code 0 and returns its output and errors.</summary>
		public static string Run(string file, string args, string dir)
		{
			ProcessStartInfo psi = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				Assert.True(p.ExitCode == 0, file + " " + args + ": " + output);
				return output;
			}
		}

		/// <summary>
		/// Lays out an install with scripts/install.sh in root/install, with a Mono registry and a Firebird lock
		/// folder of its own under root (so that Firebird runs of other processes do not meet it), and makes it the
		/// working directory. Returns the install's folder.
		/// </summary>
		public static string LayOutInstall(string root)
		{
			string install = Path.Combine(root, "install");
			foreach (string dir in new[] { "registry", "fblock" })
				Directory.CreateDirectory(Path.Combine(root, dir));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
			Environment.SetEnvironmentVariable("FIREBIRD_LOCK", Path.Combine(root, "fblock"));
			Run("bash", "scripts/install.sh \"" + install + "\"", RepoRoot());
			Directory.SetCurrentDirectory(install);
			return install;
		}

		/// <summary>
		/// Starts the DBCore host built beside the tests (DBCoreHost.exe) with its output and errors gathered in
		/// output, and waits up to 60 s for it to publish its service.
		/// </summary>
		public static Process StartService(StringBuilder output)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBCoreHost.exe") + "\"")
			{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			// the IPC socket lies in the temp folder, which Mono reads once per process: the service takes this one's
			psi.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
			Process service = Process.Start(psi);
			service.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			service.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			service.BeginOutputReadLine();
			service.BeginErrorReadLine();
			DateTime end = DateTime.Now.AddSeconds(60);
			while (true)
			{
				lock (output)
				{
					if (output.ToString().Contains("published"))
						break;
					Assert.True(DateTime.Now < end && !service.HasExited, "the data service did not start: " + output);
				}
				Thread.Sleep(250);
			}
			return service;
		}

		/// <summary>Ends a DBCore host started with its input redirected: input closed (its stop signal), killed after 60 s.</summary>
		public static void EndService(Process service)
		{
			if (service != null && !service.HasExited)
			{
				service.StandardInput.Close();
				if (!service.WaitForExit(60000))
					service.Kill();
			}
		}
	}
}
