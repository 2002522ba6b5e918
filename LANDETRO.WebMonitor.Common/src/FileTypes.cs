/*
 * Turns a numeric content-type code into a short display label. The codes follow the WM_REALTYPE_*
 * numbering in Constants, from 0 for unknown to 32 for Silverlight, but the switch uses the
 * literal numbers rather than those constants, so the two lists have to be kept in step by hand.
 * Any code outside that range, negative or above 32, falls to the default and is shown as
 * "Unknown", the same label as code 0.
 */
using System;

namespace LANDETRO.WebMonitor.Common
{
    public class FileTypes
    {
        public static string GetFileType(int p_iFileTypeID)
        {
            // Returned unchanged if the catch runs, so a caller gets an empty string rather than
            // an exception.
            string sFileType = "";
            
            try
            {
                switch (p_iFileTypeID)
                {
                    case 0: sFileType = "Unknown"; break;
                    case 1: sFileType = "HTML"; break;
                    case 2: sFileType = "Jpg image"; break;
                    case 3: sFileType = "Gif image"; break;
                    case 4: sFileType = "Flash"; break;
                    case 5: sFileType = "CSS"; break;
                    case 6: sFileType = "XML .xml .xsl"; break;
                    case 7: sFileType = "Java Script"; break;
                    case 8: sFileType = "ZIP"; break;
                    case 9: sFileType = "Executable"; break;
                    case 10: sFileType = "RAR archive"; break;
                    case 11: sFileType = "Word .doc"; break;
                    case 12: sFileType = "Excel document"; break;
                    case 13: sFileType = "Powerpoint .ppt"; break;
                    // Code 14 is WM_REALTYPE_MSBIFFPACKAGE in Constants; the label shown for it is
                    // the .msi package text.
                    case 14: sFileType = "Ms-package .msi"; break;
                    case 15: sFileType = "Mp3 audio"; break;
                    case 16: sFileType = "PowerPoint Show (.pps)"; break;
                    case 17: sFileType = "Pdf document"; break;
                    case 18: sFileType = "Java package .jar"; break;
                    case 19: sFileType = "Cab archives .cab"; break;
                    case 20: sFileType = "Gzip archive .gz"; break;
                    case 21: sFileType = "Wmf image"; break;
                    case 22: sFileType = "Png image"; break;
                    case 23: sFileType = "MPEG video"; break;
                    case 24: sFileType = "Animated Cursor .ani"; break;
                    case 25: sFileType = "FlashVideo"; break;
                    case 26: sFileType = "Unknown Attachment"; break;
                    case 27: sFileType = "MSN In"; break;
                    case 28: sFileType = "MSN Out"; break;
                    case 29: sFileType = "MSN File-In"; break;
                    case 30: sFileType = "MSN File-Out"; break;
                    case 31: sFileType = "MSN"; break;
                    case 32: sFileType = "Silverlight Application"; break;
                    default: sFileType = "Unknown"; break;
                }
            }
            catch (Exception ex)
            {
                // Logged under the Common module category; LogError writes whether or not the
                // debug registry flag is set.
                DebugHelper.LogError(ex, LANDETRO.WebMonitor.Common.Constants.LANDETRO_WEBMONITOR_COMMON);
            }
            return sFileType;
        }
    }
}
