/*
 * Integer codes for the detected content type of a monitored item, numbered 0 to 32 in steps of
 * one, plus the module name the Common library uses as its trace category when logging caught
 * exceptions.
 */
using System;

namespace LANDETRO.WebMonitor.Common
{
    public class Constants
    {
        /// <summary>
        /// Each code must keep its number, because FileTypes.GetFileType maps the same literals 0
        /// through 32 to display labels, so renumbering or inserting a code here needs that switch
        /// changed too.
        /// </summary>
        public const Int32 WM_REALTYPE_UNKNOWN = 0;
        public const Int32 WM_REALTYPE_HTML = 1;
        public const Int32 WM_REALTYPE_JPG = 2;
        public const Int32 WM_REALTYPE_GIF = 3;
        public const Int32 WM_REALTYPE_FLASH = 4;
        public const Int32 WM_REALTYPE_CSS = 5;
        public const Int32 WM_REALTYPE_XML = 6;
        public const Int32 WM_REALTYPE_JAVASCRIPT = 7;
        public const Int32 WM_REALTYPE_ZIP = 8;
        public const Int32 WM_REALTYPE_EXECUTABLE = 9;
        public const Int32 WM_REALTYPE_RAR = 10;
        public const Int32 WM_REALTYPE_MSWORD_DOC = 11;
        public const Int32 WM_REALTYPE_MSEXCEL_XLS = 12;
        public const Int32 WM_REALTYPE_MSPOWERPOINT_PPT = 13;
        public const Int32 WM_REALTYPE_MSBIFFPACKAGE = 14;
        public const Int32 WM_REALTYPE_MP3 = 15;
        public const Int32 WM_REALTYPE_MSPOWERPOINT_PPS = 16;
        public const Int32 WM_REALTYPE_PDF = 17;
        public const Int32 WM_REALTYPE_JAR = 18;
        public const Int32 WM_REALTYPE_CAB = 19;
        public const Int32 WM_REALTYPE_GZIP = 20;
        public const Int32 WM_REALTYPE_WMF = 21;
        public const Int32 WM_REALTYPE_PNG = 22;
        public const Int32 WM_REALTYPE_MPEG = 23;
        public const Int32 WM_REALTYPE_ANI = 24;
        public const Int32 WM_REALTYPE_FLASHVIDEO = 25;
        /// <summary>
        /// Code 26 sits apart from code 0: FileTypes gives it its own label, while code 0 and any
        /// out-of-range value both read "Unknown".
        /// </summary>
        public const Int32 WM_REALTYPE_UNKNOWN_ATTACHMENT = 26;
        public const Int32 WM_REALTYPE_MSN_IN = 27;
        public const Int32 WM_REALTYPE_MSN_OUT = 28;
        public const Int32 WM_REALTYPE_MSN_FILE_IN = 29;
        public const Int32 WM_REALTYPE_MSN_FILE_OUT = 30;
        public const Int32 WM_REALTYPE_MSN = 31;
        public const Int32 WM_REALTYPE_SILVERLIGHT = 32;

        /// <summary>
        /// FileTypes and Formatters pass this as the moduleName, and so the Trace category, when
        /// they log a caught exception.
        /// </summary>
        public const string LANDETRO_WEBMONITOR_COMMON = "LANDETRO.WebMonitor.Common";
    }
}
