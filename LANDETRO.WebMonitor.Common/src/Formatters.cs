/*
 * Renders byte counts and minute counts as short readable strings for display. Both
 * GetFormattedBytes overloads, one for signed and one for unsigned 64-bit counts, share the same
 * binary thresholds: below 1024 the raw value with " B", then KB, MB and GB, each divided by
 * powers of 1024 and rounded to two decimals. Every method starts from a fallback string and, if
 * an exception is caught, logs it through DebugHelper and returns that fallback instead of
 * throwing.
 */
using System;

namespace LANDETRO.WebMonitor.Common
{
    public class Formatters
    {
        public static string GetFormattedBytes(long p_iBytes)
        {
            // This fallback is also the result for 0 to 1023 and for any negative value, since no
            // branch below matches a negative count, e.g. -5 gives "-5 B".
            string sFormattedBytes = p_iBytes.ToString() + " B";
            try
            {
                decimal dBytes = Convert.ToDecimal(p_iBytes);

                if ((p_iBytes >= 1024) && (p_iBytes < (1024 * 1024)))
                {
                    // Division is done in decimal, then cast to double for Math.Round, which
                    // rounds midpoints to even; e.g. 1536 gives "1.5 KB", and 1048575 gives "1024
                    // KB" because rounding can reach the next unit's threshold.
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024))), 2).ToString() + " KB";
                }
                else if ((p_iBytes >= (1024 * 1024)) && (p_iBytes < (1024 * 1024 * 1024)))
                {
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024)) / (new decimal(1024))), 2).ToString() + " MB";
                }
                else if (p_iBytes >= (1024 * 1024 * 1024))
                {
                    // GB is the largest unit, so 5 TiB is shown as "5120 GB"; the decimal
                    // separator follows the current culture.
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024)) / (new decimal(1024)) / (new decimal(1024))), 2).ToString() + " GB";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_COMMON);
            }
            return sFormattedBytes;
        }
        public static string GetFormattedBytes(UInt64 p_iBytes)
        {
            string sFormattedBytes = p_iBytes.ToString() + " B";
            try
            {
                decimal dBytes = Convert.ToDecimal(p_iBytes);

                // The int threshold constants widen to ulong for these comparisons, so values up
                // to UInt64.MaxValue take the same branches as in the long overload.
                if ((p_iBytes >= 1024) && (p_iBytes < (1024 * 1024)))
                {
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024))), 2).ToString() + " KB";
                }
                else if ((p_iBytes >= (1024 * 1024)) && (p_iBytes < (1024 * 1024 * 1024)))
                {
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024)) / (new decimal(1024))), 2).ToString() + " MB";
                }
                else if (p_iBytes >= (1024 * 1024 * 1024))
                {
                    sFormattedBytes = Math.Round((double)(dBytes / (new decimal(1024)) / (new decimal(1024)) / (new decimal(1024))), 2).ToString() + " GB";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_COMMON);
            }
            return sFormattedBytes;
        }

        public static string GetFormattedHours(Int32 p_iMinutes)
        {
            string sTimeSpent = "";
            try
            {
                // The test is strictly greater than: 60 gives "60 mins", 61 gives "1 hr 1 mins",
                // and negative inputs take the else branch, e.g. -90 gives "-90 mins".
                if (p_iMinutes > 60)
                    sTimeSpent = (p_iMinutes / 60) + " hr " + (p_iMinutes % 60) + " mins";
                else
                    sTimeSpent = p_iMinutes.ToString() + " mins";
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_COMMON);
            }
            return sTimeSpent;
        }
    }
}
