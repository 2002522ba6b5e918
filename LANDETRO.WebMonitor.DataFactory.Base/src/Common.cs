/*
 * Shared helpers for the report types: byte counts and minutes turned into readable text, a page
 * count for paged reports, and a dotted-quad IPv4 check. Formatting failures are logged through
 * DebugHelper under the module name held in WMONDATAFACTORY rather than thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    public class Common
    {
        public const string WMONDATAFACTORY = "LANDETRO.WebMonitor.DataFactory";      
        
        /// <summary>
        /// Each of the four octets accepts 0 to 255, allowing one or two leading digits such as 09;
        /// built once and shared by all calls.
        /// </summary>
        static Regex r = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
        /// <summary>
        /// Below 1024 the text is the byte count with " B"; otherwise it divides by 1024 once,
        /// twice or three times for KB, MB or GB and rounds to two places, so 1536 gives 1.5 KB and
        /// 1048576 gives 1 MB. Anything thrown is logged and the plain byte text kept.
        /// </summary>
        public static string GetFormattedBytes(UInt64 p_iBytes)
        {
            string sBytes = p_iBytes.ToString() + " B";

            try
            {
                Decimal dBytes = Convert.ToDecimal(p_iBytes);
                if (p_iBytes >= 1024 && p_iBytes < 1048576)
                {
                    sBytes = Math.Round((double)(dBytes / 1024), 2) + " KB";
                }
                else if (p_iBytes >= 1048576 && p_iBytes < 1073741824)
                {
                    sBytes = Math.Round((double)(dBytes / 1024 / 1024), 2) + " MB";
                }
                else if (p_iBytes >= 1073741824)
                {
                    sBytes = Math.Round((double)(dBytes / 1024 / 1024 / 1024), 2) + " GB";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, WMONDATAFACTORY);                
            }

            return sBytes;
        }

        /// <summary>
        /// Only counts above 60 are split, so 60 gives 60 mins and 125 gives 2 hr 5 mins; a
        /// negative count is written as is, like -5 mins.
        /// </summary>
        public static string GetFormattedHours(int p_iMinutes)
        {
            string sMinutes = "";
            try
            {
                if (p_iMinutes > 60)
                {
                    sMinutes = (p_iMinutes / 60) + " hr " + (p_iMinutes % 60) + " mins";
                }
                else
                {
                    sMinutes = p_iMinutes + " mins";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, WMONDATAFACTORY);                
            }

            return sMinutes;
        }

        /// <summary>
        /// The long division happens before the conversion to double, so the quotient is already
        /// whole, and one page is added for any remainder: 25 records at 10 per page gives 2 plus
        /// 1, so 3, and 0 records gives 0. A recordsPerPage of 0 throws DivideByZeroException.
        /// </summary>
        public static int GetTotalPages(long recordCount, int recordsPerPage)
        {
            double div = recordCount / recordsPerPage;
            int numPages = (int)Math.Ceiling(div);
            if (recordCount % recordsPerPage == 0)
            {
                return numPages;          
            }
            else
            {                
                return numPages + 1;
            }            
        }

        /// <summary>
        /// The pattern is not anchored to start and end, so it succeeds when a dotted quad appears
        /// anywhere in the trimmed text between word boundaries; a null argument throws
        /// NullReferenceException at Trim.
        /// </summary>
        public static bool IPValid(string p_sIPAddress)
        {
            
            return r.IsMatch(p_sIPAddress.Trim());
        }
    }
}
