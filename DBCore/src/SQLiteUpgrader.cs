using System.Threading; 
using System; 
using Microsoft.Win32; //namespace for accessing the Windows Registry
using LANDETRO.WebMonitor.DataFactory;

namespace DBCore
{
    public class SQLiteUpgrader
    {
        private System.Threading.Timer timer;
        public int Status { get; set; } // 1 = waiting, 2= processing, 3 = done  
        public string StatusString { get; set; }
        private System.DateTime StartTime { get; set; }

        public void StartWait(System.DateTime startTime)
        {
            Status = 1; 
            // The callback runs at once and then every 300000 ms, five minutes, so the upgrade
            // starts within five minutes of the start time.
            timer = new System.Threading.Timer(new TimerCallback(CallbackT), null, 0, 300000);
            StartTime = startTime; 
        }

        private void CallbackT(object o)
        {

            // Status 2 blocks a second start while a transfer is running. The timer is disposed
            // when the transfer starts, so no later tick starts it again.
            if ((Status != 2) && (Status != 3) && (StartTime <= System.DateTime.Now))
            {  
                Status = 2;
                if (timer != null)
                {
                    timer.Dispose();
                }
                timer = null;  
                try
                {
                    StartUpgrade();
                }
                catch (Exception ex)
                {
                    DebugHelper.LogInfo("Upgrade failed: " + ex.Message, "DBCore");
                    StatusString = ex.Message;
                    Status = 3;
                }
            }
        }

        /// <summary>
        /// Queues every file in the interface\App_Data folder under the installed path. The
        /// registry Path value is combined with the folder name, so a trailing backslash is
        /// optional.
        /// </summary>
        private void StartUpgrade()
        {
            DebugHelper.LogInfo("Retrieving path...", "DBCore");
            //STEP 1 - Retrieving the Path to WebMonitor 
            RegistryKey objSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\WebMonitor");
            if (objSubKey != null)
            {
                string SetupPath = Convert.ToString(objSubKey.GetValue("Path"));
                SetupPath = System.IO.Path.Combine(SetupPath, "interface\\App_Data\\"); 

                DBRetriever retriever = new DBRetriever(@SetupPath);

                DebugHelper.LogInfo("Path is: " + @SetupPath, "DBCore"); 
                string[] files = System.IO.Directory.GetFiles(@SetupPath);
                int x = files.Length;
                DebugHelper.LogInfo("Total files found in path is: " + x, "DBCore"); 
                for (int i = 0; i < x; i++)
                {
                    retriever.SendFileForTransfer(files[i]);
                }
            }
            // Status becomes 3 even when the registry key is missing and no file was queued.
            Status = 3;
        }


    }
}
