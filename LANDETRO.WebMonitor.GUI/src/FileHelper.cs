/*
 * Reports whether a LiveRulesB.txt file exists two folders above the application's physical path;
 * the file's content is never read.
 */
using System;
using System.IO;

using System.Web;

namespace LANDETRO.WebMonitor.GUI
{
	public class FileHelper
	{
        public static bool CheckForLiveRules(HttpRequest Request)
        {
            // With a physical path of C:\a\b\web\ the checked file is
            // C:\a\b\web\..\..\LiveRulesB.txt, that is C:\a\LiveRulesB.txt.
            string TestFilePath = Request.PhysicalApplicationPath.TrimEnd('\\')+@"\..\..\LiveRulesB.txt";
            if (File.Exists(TestFilePath))
            {
                return true;
            }
            return false;
        }
	}
}
