/*
 * Declares the 32-bit entry point that CallHome.Send calls when pointers are 4 bytes, matching the
 * x64 declaration argument for argument.
 */
namespace LANDETRO.Common
{
    using System.Runtime.InteropServices;

    internal static class CallHomeX86
    {
        [DllImport("autocheck2.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
        public static extern int AdvancedAutoCheck(string URL, string prodcode, string key, int eval, string langid, int checktype, string value, string installid, int evaldays);
    }
}
