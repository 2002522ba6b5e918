/*
 * Gives the "display" collection's tests one X display, made before the first test and ended after
 * the last; the assembly attribute keeps tests from running at once.
 */
using System;
using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Troubleshooter.Tests
{
    /// <summary>WinForms under Mono needs an X display: without DISPLAY, start a private Xvfb for the tests.</summary>
    public class DisplayFixture : IDisposable
    {
        private Process xvfb;

        public DisplayFixture()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            // With -displayfd 1, Xvfb picks a free display number itself and writes it to standard
            // output, read here as the first line.
            ProcessStartInfo psi = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            xvfb = Process.Start(psi);
            string number = xvfb.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("DISPLAY", ":" + number.Trim());
        }

        public void Dispose()
        {
            // Null when DISPLAY was already set.
            if (xvfb != null && !xvfb.HasExited)
                xvfb.Kill();
        }
    }

    [CollectionDefinition("display")]
    public class DisplayCollection : ICollectionFixture<DisplayFixture> { }
}
