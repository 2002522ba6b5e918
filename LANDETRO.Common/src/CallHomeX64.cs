/*
 * Declares the 64-bit native entry point that CallHome.Send calls whenever pointers are not 4
 * bytes, and CharSet.Unicode marshals each string as UTF-16.
 */
namespace LANDETRO.Common
{
    using System.Runtime.InteropServices;

    internal static class CallHomeX64
    {
        [DllImport("autocheck2_x64.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
        public static extern int AdvancedAutoCheck(string URL, string prodcode, string key, int eval, string langid, int checktype, string value, string installid, int evaldays);
    }
}
