/*
 * Shows the product's build and version: Page_Load changes the header when the ID request
 * parameter is 1, then PopulateValues fills the build label from a machine-wide registry key and
 * the version label from the configuration database.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class VersionInformation : SuperPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //Checking if this page run by Web Security
                string pageId = "";
                try
                {
                    // Request.Params searches query string, form, cookies and server variables; a
                    // missing ID returns null, ToString throws, and the catch falls back to "0".
                    pageId = this.Page.Request.Params["ID"].ToString();
                }
                catch
                {
                    pageId = "0";
                }

                // Checking if there is asking information for WS
                if (pageId.Trim().ToLower() == "1")
                {
                    // An ID of 1, compared after trimming and lowercasing, swaps the header text
                    // and hides the build-check button and the description.
                    lblMain.Text = "LANDETRO WebMonitor";
                    btnCkeckNewBuild.Visible = false;
                    lblDescription.Visible = false;
                }

                // Working on page
                PopulateValues();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Function Populates page controls
        /// </summary>
        private void PopulateValues()
        {
            try
            {
                // Taking knowledge base version as a last build number
                Microsoft.Win32.RegistryKey rkey;
                rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
                // If the key is absent, lblBuild keeps whatever text the markup gives it.
                if (!(rkey == null))
                {
                    lblBuild.Text = Convert.ToString(rkey.GetValue("Build"));
                    rkey.Close();
                }

                // Getting product version
                ConfigSettings dh = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Version");

                lblVersionNumber.Text = dh.GetOptionValue("");
            }
            catch (Exception ex)
            {
                // Because both reads share this try, a registry failure also skips the version
                // lookup.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
