/*
 * Implements an update plugin that rebuilds a file from an old copy and a patch, then reports the
 * outcome in the caller's Hashtable. DoWork checks that the four required keys are present and
 * dispatches on DIFFMETHOD to one of three appliers. The appliers use the Windows patch API, an
 * xdelta executable, or a vendor tool found in the application's base directory. The external
 * tools run through one shared helper that waits for them to exit. DoWork writes the result to
 * DIFFFINALSTATE, and the vendor path also overwrites DIFFAPPLIEDONARCHIVE.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

using LANDETRO.Common.AutoUpdate.Base;


namespace LANDETRO.Common.AutoUpdate
{
    public class AuDiff : IAUPlugin
    {
        private const string CATEGORY = "autoupdate";

        /// <summary>
        /// Binds ApplyPatchToFile from the Windows patch-apply library, which writes NEWFILE from
        /// OLDFILE plus PATCH and returns false on failure.
        /// </summary>
        [DllImport("mspatcha.dll", EntryPoint = "ApplyPatchToFile")]
        private static extern bool
        ApplyPatchToFile(
            string PatchFileName,
            string OldFileName,
            string NewFileName,
            UInt32 ApplyOptionFlags);


        public AuDiff()
        {
        }

        public void DoWork(Hashtable parm, IAUCoreContext aucore)
        {
            Trace.WriteLine("AuDiff::DoWork()", CATEGORY);
            if (!parm.Contains("OLDFILE"))
            {
                Trace.WriteLine("error: property OLDFILE not set", CATEGORY);
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.FAILED;
                return;
            }
            if (!parm.Contains("NEWFILE"))
            {
                Trace.WriteLine("error: property NEWFILE not set", CATEGORY);
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.FAILED;
                return;
            }
            if (!parm.Contains("PATCH"))
            {
                Trace.WriteLine("error: property PATCH not set", CATEGORY);
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.FAILED;
                return;
            }
            if (!parm.Contains("DIFFMETHOD"))
            {
                Trace.WriteLine("error: property DIFFMETHOD not set", CATEGORY);
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.FAILED;
                return;
            }

            // Defaults to true before dispatch, and only the vendor path resets it to false, so
            // callers must read it after DoWork returns.
            parm["DIFFAPPLIEDONARCHIVE"] = true;

            bool success;
            // Method names match case-sensitively, so "MSPatch" falls through to the unsupported
            // branch.
            if (String.Compare((string)parm["DIFFMETHOD"], "mspatch") == 0)
            {
                success = apply_mspatch(parm);
            }
            else
                if (String.Compare((string)parm["DIFFMETHOD"], "xdelta") == 0)
                {
                    success = apply_xdelta(parm);
                }
                else
                    if (String.Compare((string)parm["DIFFMETHOD"], "vendor") == 0)
                    {
                        success = apply_vendor(parm);
                    }
                else
                    {
                        Trace.WriteLine("error: unsupported diff-method: " + (string)parm["DIFFMETHOD"], CATEGORY);
                        // An unrecognised method yields UNKNOWN rather than FAILED, letting
                        // callers tell a bad configuration apart from a failed patch.
                        parm["DIFFFINALSTATE"] = DIFFFINALSTATE.UNKNOWN;
                        return;
                    }


            if (success) 
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.SUCCEEDED;
            else
                parm["DIFFFINALSTATE"] = DIFFFINALSTATE.FAILED;
            return;
        }


        internal bool apply_mspatch(Hashtable parm)
        {
            // Passes zero as the apply-option flags.
            return
                ApplyPatchToFile(
                    (string)parm["PATCH"],
                    (string)parm["OLDFILE"],
                    (string)parm["NEWFILE"],
                    0);
        }


        internal bool apply_vendor(Hashtable parm)
        {
            // The engine id compares case-insensitively; any other ENGINEID, or a missing one,
            // returns false and DoWork reports FAILED.
            if (String.Compare((string)parm["ENGINEID"], "vipre", true) == 0)
            {
                return apply_viprediffrentials(parm);
            }
            return false;
        }


        internal bool apply_xdelta(Hashtable parm)
        {
            // Removes any existing output first so a stale NEWFILE cannot survive a run.
            if ( File.Exists( (string)parm["NEWFILE"] ) )
            {
                File.Delete( (string)parm["NEWFILE"] );
            }
            string diffExe = AppDomain.CurrentDomain.BaseDirectory + "xdelta30p.x86-32.exe";
            // For OLDFILE a.dat, PATCH p.vc and NEWFILE b.dat this builds: -d -s"a.dat" "p.vc"
            // "b.dat", which decodes p.vc against the source a.dat into b.dat.
            string diffParms = "-d -s\"" + (string)parm["OLDFILE"] + "\" \"" + (string)parm["PATCH"] + "\" \"" + (string)parm["NEWFILE"] + "\"";
            return execute_external_tool( diffExe, diffParms );
        }


        internal static bool execute_external_tool(string toolPath, string toolParams)
        {
            Process comProcess = null;
            try
            {
                Trace.WriteLine("tool exe: " + toolPath, CATEGORY);
                Trace.WriteLine("tool parm: " + toolParams, CATEGORY);
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = toolPath;
                psi.Arguments = toolParams;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                comProcess = Process.Start(psi);
                // Blocks the calling thread until the tool exits, with no timeout.
                comProcess.WaitForExit();
                Trace.WriteLine("tool returned: " + comProcess.ExitCode, CATEGORY);
                return (0 == comProcess.ExitCode);
            }
            catch (Exception err)
            {
                Trace.WriteLine("error: calling tool exception: " + err, CATEGORY);
                // Any exception, such as a missing executable, is logged and turned into failure
                // instead of propagating.
                return false;
            }
            finally
            {
                // Releases the process handle on every path, including after exceptions.
                if (comProcess != null)
                    comProcess.Close();
            }
        }


        internal bool apply_viprediffrentials(Hashtable parm)
        {
            parm["DIFFAPPLIEDONARCHIVE"] = false;

            string toolPath = AppDomain.CurrentDomain.BaseDirectory + "updvipre.exe";
            // OLDVERSION must be a boxed UInt32, or the cast throws outside any catch. For
            // OLDVERSION 41 and NEWVERSION 45 the arguments become "patchdir" "oldfolder" 42 45.
            string toolParams = String.Format("\"{0}\" \"{1}\" {2} {3}",
                Path.GetDirectoryName((string)parm["PATCH"]),
                (string)parm["OLDFOLDER"],
                (UInt32)parm["OLDVERSION"]+1,
                parm["NEWVERSION"]);
            return execute_external_tool(toolPath, toolParams);
        }


        public bool Init()
        {
            Trace.WriteLine("AuDiff::Init()", CATEGORY);
            // Always reports successful initialisation.
            return true;
        }

        public void Uninit() 
        {
            Trace.WriteLine("AuDiff::Uninit()", CATEGORY);
        }
 

    }
}
