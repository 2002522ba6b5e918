/*
 * Sends a call-home report through a native autocheck library built for the process's bitness, and
 * returns the library's integer result unchanged.
 */
namespace LANDETRO.Common
{
    using System;
    using System.Diagnostics;

    public class CallHome
    {
        private const string CATEGORY = "CallHome";

        public static int Send(string URL, string productCode, string key, int eval, string langId, CallHomeType callType, string value, string installId, int evalDays)
        {
            // Key, langId and value are left out of the trace, and evalDays is logged under the
            // running label.
            Trace.WriteLine(string.Format("Send - url:[{0}], product:[{1}], eval:[{2}], running:[{3}], callType:[{4}], install:[{5}]", new object[] { URL, productCode, eval, evalDays, callType, installId }), CATEGORY);
            // IntPtr.Size is 4 only in a 32-bit process, and any other size takes the x64 library.
            if (IntPtr.Size == 4)
            {
                return CallHomeX86.AdvancedAutoCheck(URL, productCode, key, eval, langId, (int)callType, value, installId, evalDays);
            }
            return CallHomeX64.AdvancedAutoCheck(URL, productCode, key, eval, langId, (int)callType, value, installId, evalDays);
        }

        public enum CallHomeType
        {
            CheckForBuilds = 1,
            CheckForUpdated = 0,
            Install = 2,
            LicenseKeyChange = 4,
            Uninstall = 3,
            BuyNow = 5,
            // Names the web console uses: a key change (Licensing) and its two Buy Now reports.
            CallHomeForLicensing = LicenseKeyChange,
            /// <summary>
            /// These aliases share numbers, so CallHomeForAutocheck and WmonServer both send 5.
            /// </summary>
            CallHomeForAutocheck = BuyNow,
            WmonServer = BuyNow
        }
    }
}
