/*
 * Serves an ASP.NET page for viewing and editing the proxy configuration held in ProxyConfig.xml,
 * together with two HTTPS options kept in the configuration database. On the first request,
 * PopulatePage reads the XML file and sets every control from it. After that, the CheckedChanged
 * handlers keep the controls' enabled states consistent with each other. Edits live in the
 * controls, in Session (exception list, encrypted chained-proxy password, external interface,
 * HTTPS wizard data) and in ViewState (the CA certificate) until btnSave_Click runs. That handler
 * reads the file again, applies the page values, checks them and writes the file back. It then
 * updates the database options and notifies the native ConfigChanged export; the wizard's AJAX
 * save follows the same final steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using Telerik.Web.UI;
using LandeTroCertificateManager;
using CheckProxySettings;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net;
using System.Security;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class ProxySettings : System.Web.UI.Page
    {
        /// <summary>
        /// Native export called with an empty path after each successful save of ProxyConfig.xml;
        /// its integer result is only written to the info log, and the page does not act on it.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Raw CA certificate bytes kept in ViewState so they survive postbacks between creating or
        /// importing a certificate and pressing Save. PopulatePage loads them from the file,
        /// btnUploadCert_Click replaces them, and btnSave_Click copies them into the configuration
        /// only when they are not null.
        /// </summary>
        private byte[] Cert
        {
            // Returns null until something is stored under the key, and the page treats null as
            // "no certificate".
            get { return (byte[])ViewState["WMonCert"]; }
            set { ViewState["WMonCert"] = value; }
        }

        /// <summary>
        /// Runs on every request. Control setup and loading from the file happen only on the first
        /// GET, while the certificate-required banner is re-evaluated on postbacks too.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Covers the first request and the fresh GET that btnCancel_Click's redirect produces,
            // so cancelling goes through this same load path.
            if (!IsPostBack)
            {
                CookieHelper.SetPageCookie(this.Request, this.Response);

                // These client handlers only show the "unsaved settings" banner in the browser;
                // they do not change any server state.
                this.txtChainedUsername.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtChainedPassword.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.cmbInterface.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtPort.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtDomainName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtWpad.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtCertExpDays.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtCachePath.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtCacheSizeLimt.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");

                this.chkbxDomainAuth.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkbxListen.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkbxNoAuth.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkbxWpad.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.btnAddExcept.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkChainedProxy.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.txtChainedAddress.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.txtChainedPort.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                this.rdbtnBasicAuth.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.rdbtnIntegratedAuth.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.rdbtnWPADHost.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.rdbtnWPADIP.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkCache.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkbxBlockExpCert.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkBlockUnvalidCert.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                // Besides showing the banner, this checkbox also calls the client EnableHttps
                // function so the HTTPS controls can react in the browser before a postback.
                this.chkbxHTTPSScanning.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');EnableHttps();");
                this.chkCertRevocation.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                this.chkWarningPage.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                // The certificate section starts in create mode, so only the name and expiry
                // fields are enabled. rdbtnImportCert_CheckedChanged and
                // rdbtnCreateCert_CheckedChanged swap this set later.
                this.rdbtnCreateCert.Checked = true;
                this.txtNewCertName.Enabled = true;
                this.dtCertExpiration.Enabled = true;
                this.txtCertPassword.Enabled = false;
                this.radUploadCert.Enabled = false;
                // Default expiry for a new CA certificate is two years from now;
                // btnUploadCert_Click rejects any date that is not later than the current time.
                this.dtCertExpiration.SelectedDate = DateTime.Now.AddYears(2);
                // PopulatePage overwrites this with the stored encrypted password when the file
                // loads.
                Session["EncryptedPass"] = "";

                // The interface list must be filled before PopulatePage, because PopulatePage
                // selects the saved interface by value from these items.
                LoadInternalIPs();
                PopulatePage(false, false);
            }

            // Cert variable is set in PopulatePage();
            if (Cert == null && this.chkbxHTTPSScanning.Checked == true) 
            {
                // The certificate-required note is shown only when HTTPS scanning is ticked and no
                // certificate bytes are held. After a postback, the checkbox state here is the one
                // the browser posted.
                RadAjaxManager.ResponseScripts.Add("document.getElementById('lblCertReqDiv').style.display  = 'block';");
            }
            else
            {
                RadAjaxManager.ResponseScripts.Add("document.getElementById('lblCertReqDiv').style.display  = 'none';");
            }
        }

        /// <summary>
        /// This method will check if there are any other WPAD servers in the network.
        /// </summary>
        private void CheckWpadServices()
        {
            // The returned text is searched for the "Host:" marker, and the number of markers
            // decides whether a warning is shown.
            string problem = CheckWPADServices.GetWPADService();

            // The message appears only when the marker occurs at least twice. For "Host: a Host:
            // b", removing the first five-character marker leaves " a Host: b", which still
            // contains it, so the warning is shown. For "Host: a" nothing is shown.
            if (problem.Contains("Host:"))
            {
                string problemHost = problem.Remove(problem.IndexOf("Host:"), 5);
                // more than one service exists, the caller will need to take action
                if (problemHost.Contains("Host:"))
                {
                    // The full service text is shown ahead of the instruction, so the user sees
                    // every WPAD host that was found.
                    MessageBox.Show(problem + "\n\n" + "WebMonitor WPAD Server must be the only WPAD server running in your network. " +
                        "All the above WPAD servers must be disabled.");
                }
            }
        }        

        /// <summary>
        /// loads the internal IP addresses of the machine
        /// </summary>
        private void LoadInternalIPs()
        {
            // Every adapter type except loopback is scanned, and adapters are not filtered by
            // operational status, so addresses of adapters that are down are listed as well.
            NetworkInterface[] fNics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in fNics)
            {
                // check that we are not using a loopback adapter
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation uniCast in properties.UnicastAddresses)
                    {
                        if (AddressFamily.InterNetwork == uniCast.Address.AddressFamily)
                        {
                            cmbInterface.Items.Add(uniCast.Address.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a two-column table ("Value" and an empty "Delete" column) from the list and binds
        /// it to the exception grid. The grid is bound even if building the table fails part way.
        /// </summary>
        private void PopulateAuthenticationExceptionList(List<string> exceptList)
        {
            DataTable Dt = null;

            try
            {
                Dt = new DataTable("table");
                DataColumn dtColValue = new DataColumn("Value", typeof(System.String));
                Dt.Columns.Add(dtColValue);
                dtColValue = new DataColumn("Delete", typeof(System.String));
                Dt.Columns.Add(dtColValue);
                DataRow dr;
                // Making "Value" the primary key means a duplicate address makes Rows.Add throw.
                // The catch then logs it, and the grid shows only the rows added before the
                // duplicate.
                Dt.PrimaryKey = new DataColumn[1] { Dt.Columns["Value"] };
                // A null list throws here; the catch logs it and the grid is bound to a table that
                // has columns but no rows.
                for (int i = 0; i < exceptList.Count; i++)
                {
                    string ip = exceptList[i];
                    dr = Dt.NewRow();
                    dr["Value"] = ip;
                    Dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the user sees no message for a partly filled grid.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            // Dt is null only if the DataTable constructor itself failed, in which case the grid
            // is bound to nothing.
            RadGridIPExceptionList.DataSource = Dt;
            RadGridIPExceptionList.DataBind();
        }
     

        /// <summary>
        /// Loads the WPAD configuration from the proxy configuration and populates the fields
        /// </summary>
        private void PopulatePage(bool isCancel, bool returnFromWizard)
        {
            // isCancel suppresses the WPAD duplicate check, and returnFromWizard shows the
            // "Settings Saved" note at the end. Page_Load passes (false, false), and the wizard
            // save passes (true, true).
            try
            {
                HideErrorNote();
                ProxySettingsHelper ps = new ProxySettingsHelper();
                // A null result produces the "Error loading configuration!" note; an exception
                // anywhere below produces the same note with the exception message appended.
                ProxyConfiguration proxyConfig = ProxyConfiguration.DeserializeConfiguration(DBHelper.GetDBRootPath(Request) + "ProxyConfig.xml");

                if (proxyConfig != null)
                {
                    // The force-guest result is copied into the IsForceGuest hidden field, where
                    // chkbxNoAuth_CheckedChanged reads it back as text on later postbacks.
                    bool IsForceGuest = ps.CheckIsForceGuest();
                    this.IsForceGuest.Value = IsForceGuest.ToString();

                    if (proxyConfig.ProxyInterface.Equals("0.0.0.0"))
                    {
                        this.chkbxListen.Checked = true;
                    }
                    else
                    {
                        // The saved address must be one of the IPv4 items that LoadInternalIPs
                        // added.
                        this.cmbInterface.SelectedValue = proxyConfig.ProxyInterface;
                        this.chkbxListen.Checked = false;
                    }

                    this.txtPort.Text = proxyConfig.PortNumber.ToString();
                    this.chkbxWpad.Checked = proxyConfig.UseWPADService;
                    this.txtDomainName.Text = proxyConfig.DomainName;

                    // if wpad is checked, all the wpad options should be displayed, otherwise leaves them off
                    if (this.chkbxWpad.Checked)
                    {
                        this.rdbtnWPADIP.Enabled = true;
                        this.rdbtnWPADHost.Enabled = true;

                        // The configuration's UseProxyAsIP flag picks the radio button; it is read
                        // only while WPAD is enabled.
                        if (proxyConfig.UseProxyAsIP)
                        {
                            this.rdbtnWPADIP.Checked = true;
                        }
                        else
                        {
                            this.rdbtnWPADHost.Checked = true;
                        }
                    }
                    else // if disabled, set the checked to false as that is not the actual option that we need to select
                    {
                        // With WPAD off neither radio button is checked, so btnSave_Click keeps
                        // the file's UseProxyAsIP value unchanged.
                        this.rdbtnWPADIP.Enabled = false;
                        this.rdbtnWPADHost.Enabled = false;
                        this.rdbtnWPADIP.Checked = false;
                        this.rdbtnWPADHost.Checked = false;
                    }

                    // Any value other than the three listed leaves every authentication control
                    // unchecked. In that case btnSave_Click also leaves the stored type as it is.
                    switch (proxyConfig.AuthenticationType)
                    {
                        case "None":
                            this.chkbxNoAuth.Checked = true;
                            break;

                        case "Basic":
                            this.rdbtnBasicAuth.Checked = true;
                            break;

                        case "Negotiate":
                            this.rdbtnIntegratedAuth.Checked = true;
                            break;
                    }

                    // check listening settings and configure the appropriate fields
                    if (this.chkbxListen.Checked)
                    {
                        // The port box is greyed along with the interface combo; btnSave_Click
                        // still reads the port from this box when saving.
                        this.cmbInterface.Enabled = false;
                        this.txtPort.Enabled = false;
                        this.txtPort.BackColor = Color.LightGray;
                    }
                    else
                    {
                        this.cmbInterface.Enabled = true;
                        this.txtPort.Enabled = true;
                        this.txtPort.BackColor = Color.White;
                    }

                    // Check if the WPAD have their proper settings
                    if (chkbxWpad.Checked)
                    {
                        this.txtWpad.Enabled = true;
                        this.txtWpad.BackColor = Color.White;

                        // A cancel or a wizard reload skips the WPAD server check, so its message
                        // box appears only on the initial load or after a save.
                        if (!isCancel)
                        {
                            CheckWpadServices();
                        }
                    }
                    else
                    {
                        this.txtWpad.Enabled = false;
                        this.txtWpad.BackColor = Color.LightGray;
                    }

                    // This block disables the chained-proxy credential boxes for "None"
                    // authentication. The chained-proxy block below runs afterwards and can enable
                    // them again.
                    if (this.chkbxNoAuth.Checked)
                    {
                        this.rdbtnBasicAuth.Enabled = false;
                        this.rdbtnBasicAuth.Checked = false;
                        this.rdbtnIntegratedAuth.Enabled = false;
                        this.rdbtnIntegratedAuth.Checked = false;
                        this.chkbxDomainAuth.Enabled = false;

                        // btnExcepts is switched through a raw HTML disabled attribute rather than
                        // its Enabled property, so the attribute is removed again in the else
                        // branch.
                        this.btnExcepts.Attributes.Add("disabled", "true");
                        
                        this.txtChainedUsername.Enabled = false;
                        this.txtChainedPassword.Enabled = false;
                        this.txtChainedPassword.BackColor = Color.LightGray;
                        this.txtChainedUsername.BackColor = Color.LightGray;
                    }
                    else
                    {
                        this.rdbtnBasicAuth.Enabled = true;
                        this.rdbtnIntegratedAuth.Enabled = true;
                        this.chkbxDomainAuth.Enabled = true;

                        this.btnExcepts.Attributes.Remove("disabled");

                        this.txtChainedUsername.Enabled = true;
                        this.txtChainedPassword.Enabled = true;
                        this.txtChainedPassword.BackColor = Color.White;
                        this.txtChainedUsername.BackColor = Color.White;
                    }

                    // The domain box follows chkbxDomainAuth as the control holds it; PopulatePage
                    // never sets that checkbox from the configuration.
                    if (this.chkbxDomainAuth.Checked)
                    {
                        this.txtDomainName.Enabled = true;
                        this.txtDomainName.BackColor = Color.White;
                    }
                    else
                    {
                        this.txtDomainName.Enabled = false;
                        this.txtDomainName.BackColor = Color.LightGray;
                    }

                    // A null or empty ChainedProxyName is the stored form of "no chained proxy".
                    // btnSave_Click writes "" and port 8080 when the box is unticked.
                    if (proxyConfig.ChainedProxyName == null || proxyConfig.ChainedProxyName == "")
                    {
                        this.chkChainedProxy.Checked = false;
                        this.txtChainedAddress.BackColor = Color.LightGray;
                        this.txtChainedAddress.Enabled = false;
                        this.txtChainedUsername.BackColor = Color.LightGray;
                        this.txtChainedUsername.Enabled = false;
                        this.txtChainedPassword.BackColor = Color.LightGray;
                        this.txtChainedPassword.Enabled = false;
                        this.txtChainedPort.BackColor = Color.LightGray;
                        this.txtChainedPort.Enabled = false;
                        this.btnTestChaining.Enabled = false;
                    }
                    else
                    {
                        // The password box is enabled but never filled from the file. It receives
                        // only the placeholder set further down.
                        this.chkChainedProxy.Checked = true;
                        this.txtChainedAddress.Text = proxyConfig.ChainedProxyName;
                        this.txtChainedAddress.Enabled = true;
                        this.txtChainedPort.Text = proxyConfig.ChainedProxyPort.ToString();
                        this.txtChainedPort.Enabled = true;
                        this.txtChainedUsername.Text = proxyConfig.ChainedProxyUserName;
                        this.txtChainedUsername.Enabled = true;
                        this.txtChainedPassword.Enabled = true;
                        this.btnTestChaining.Enabled = true;
                    }

                    // Force-guest overrides whatever type was loaded: Basic is selected,
                    // Integrated is disabled and the integrated-authentication note is shown,
                    // unless "None" is ticked.
                    if ((IsForceGuest == true) && (!chkbxNoAuth.Checked))
                    {
                        this.rdbtnBasicAuth.Checked = true;
                        this.rdbtnIntegratedAuth.Enabled = false;
                        this.rdbtnIntegratedAuth.Checked = false;
                        RadAjaxManager.ResponseScripts.Add("document.getElementById('lblIntegAuthNote').style.display = 'block';");
                    }

                    // The stored encrypted password is kept in session so that btnSave_Click can
                    // write it back unchanged when the password box still holds the placeholder.
                    Session["EncryptedPass"] = proxyConfig.ChainedProxyEncryptedPassword;
                    // Ten spaces act as the "unchanged" placeholder. btnSave_Click compares the
                    // box text with exactly this string, so a different number of spaces counts as
                    // a newly typed password.
                    this.txtChainedPassword.Attributes.Add("value", "          ");

                    
                    // The external interface is not shown on the page; it goes through session so
                    // btnSave_Click can copy it back into the configuration.
                    Session["ExternalInterface"] = proxyConfig.ExternalInterface;
                    Session["IPExceptionList"] = proxyConfig.IPsThatWillNotBeAuthenticated;
                    PopulateAuthenticationExceptionList(proxyConfig.IPsThatWillNotBeAuthenticated);

                    this.chkCache.Checked = proxyConfig.IsCacheActive;
                    this.txtCacheSizeLimt.Text = Convert.ToString(proxyConfig.MaxCacheSizeKb);
                    this.txtCachePath.Text = proxyConfig.ProxyCachePath;

                    // These HTTPS settings are collected into one object and stored in session;
                    // RadAjaxManager_AjaxRequest reads the same object back when the wizard saves.
                    HttpsInspectionObj httpsSettings = new HttpsInspectionObj();

                    httpsSettings.Expired = proxyConfig.BlockExpiredCertificates;
                    httpsSettings.NonValidated = proxyConfig.BlockNotYetValidCertificates;
                    httpsSettings.RevocationCheck = proxyConfig.CheckForCertificateRevocation;
                    httpsSettings.DaysAfterExpiration = proxyConfig.ExpiredCertExtendedValidityDays;
                    httpsSettings.Certificate = proxyConfig.RawCACertificate;
                    bool optionNotFound = false;
                    // The warning-page state comes from the configuration database, not from the
                    // XML file, and is read with the option name "HTTPS_Warning_Page".
                    ConfigSettings procSettings = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "HTTPS_Warning_Page");
                    bool notificationPageEnabled =  procSettings.CheckOptionEnabled(true ,out optionNotFound);
                    this.chkWarningPage.Checked = notificationPageEnabled;
                    httpsSettings.NotificationPageEnabled = notificationPageEnabled;
                    // The same settings object is reused for the second option by changing its
                    // name before the next call.
                    procSettings.OptionName = "HTTPS_Scanning";
                    procSettings.CheckOptionEnabled(false, out optionNotFound);
                    

                    // This must happen after the warning-page flag is set, so the wizard receives
                    // the complete set of values.
                    Session["httpssettingswizard"] = httpsSettings;

                    this.chkbxHTTPSScanning.Checked = proxyConfig.EnableHTTPSInspection;
                    this.chkBlockUnvalidCert.Checked = proxyConfig.BlockNotYetValidCertificates;
                    this.chkbxBlockExpCert.Checked = proxyConfig.BlockExpiredCertificates;
                    this.chkCertRevocation.Checked = proxyConfig.CheckForCertificateRevocation;
                    this.txtCertExpDays.Text = proxyConfig.ExpiredCertExtendedValidityDays.ToString();
                    // The certificate goes into ViewState before SetCurrentCertificateStatus runs,
                    // because that method reads Cert to fill the status labels.
                    Cert = proxyConfig.RawCACertificate;
                    SetCurrentCertificateStatus();

                    // The same enable/disable set is repeated in
                    // chkbxHTTPSScanning_CheckedChanged, so a change to one list needs the same
                    // change in the other.
                    if (this.chkbxHTTPSScanning.Checked) 
                    {
                        this.chkBlockUnvalidCert.Enabled = true;
                        this.chkbxBlockExpCert.Enabled = true;
                        this.chkWarningPage.Enabled = true;
                        this.txtCertExpDays.Enabled = true;
                        this.chkCertRevocation.Enabled = true;
                        this.rdbtnCert.Enabled = true;
                        this.rdbtnPfx.Enabled = true;
                        this.lblCertExpDays.Enabled = true;
                        this.btnCreateImpCert.Enabled = true;
                        this.lblCertExpDaysDesc.Enabled = true;
                        RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = false;");
                        
                    }
                    else
                    {
                        this.chkBlockUnvalidCert.Enabled = false;
                        this.chkbxBlockExpCert.Enabled = false;
                        this.chkWarningPage.Enabled = false;
                        this.txtCertExpDays.Enabled = false;
                        this.chkCertRevocation.Enabled = false;
                        this.rdbtnCert.Enabled = false;
                        this.rdbtnPfx.Enabled = false;
                        this.lblCertExpDays.Enabled = false;
                        this.btnCreateImpCert.Enabled = false;
                        this.lblCertExpDaysDesc.Enabled = false;
                        RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = true;");
                    }

                    // Only the wizard save passes true here, so the success note appears after the
                    // reload that follows the wizard's write.
                    if (returnFromWizard)
                    {
                        ShowSaveSuccessfulNote("Settings Saved");
                    }
                }
                else
                {
                    // A null configuration skips every control update, so the page keeps whatever
                    // the controls already hold.
                    ShowErrorNote("Error loading configuration! ");
                }
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error loading configuration! " + ex.Message);
            }            
        }

        /// <summary>
        /// Starts again from the file on disk and overlays each page value onto it. It collects
        /// validity flags along the way, and writes the file only when the whole check chain
        /// passes. The session password is updated and the export button is toggled whether the
        /// save succeeds or not.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                bool isLocalMachine = false;
                HideErrorNote();
                HideSaveSuccessfulNote();

                // Reading the file first means that fields this page does not edit keep their
                // stored values when it is written back.
                ProxyConfiguration proxyConfig = ProxyConfiguration.DeserializeConfiguration(DBHelper.GetDBRootPath(Request) + "ProxyConfig.xml");

                if (this.chkbxListen.Checked)
                {
                    proxyConfig.ProxyInterface = "0.0.0.0";
                }
                else
                {
                    proxyConfig.ProxyInterface = this.cmbInterface.SelectedValue;
                }

                proxyConfig.PortNumber = Convert.ToInt32(this.txtPort.Text);
                proxyConfig.UseWPADService = this.chkbxWpad.Checked;

                // With neither WPAD radio checked (WPAD off), the file's UseProxyAsIP stays as it
                // was.
                if (this.rdbtnWPADIP.Checked)
                {
                    proxyConfig.UseProxyAsIP = true;
                }
                else if (this.rdbtnWPADHost.Checked)
                {
                    proxyConfig.UseProxyAsIP = false;
                }

                proxyConfig.DomainName = this.txtDomainName.Text;

                // The first checked option wins, in the order Basic, Negotiate, None; if none is
                // checked the stored type is kept.
                if (this.rdbtnBasicAuth.Checked)
                {
                    proxyConfig.AuthenticationType = "Basic";
                }
                else if (this.rdbtnIntegratedAuth.Checked)
                {
                    proxyConfig.AuthenticationType = "Negotiate";
                }
                else if (this.chkbxNoAuth.Checked)
                {
                    proxyConfig.AuthenticationType = "None";
                }

                // isLocalMachine is computed only when chained proxying is ticked, so the later
                // local-address error can come from this check only in that case.
                if (this.chkChainedProxy.Checked)
                {
                    proxyConfig.ChainedProxyPort = Convert.ToInt32(this.txtChainedPort.Text);
                    proxyConfig.ChainedProxyName = this.txtChainedAddress.Text;
                    isLocalMachine = CheckIfIPIsLocal(this.txtChainedAddress.Text);
                }
                else
                {
                    // Unticking chained proxying resets the stored name to "" and the port to
                    // 8080. PopulatePage treats the empty name as "no chained proxy".
                    proxyConfig.ChainedProxyPort = 8080;
                    proxyConfig.ChainedProxyName = "";
                }
                // A blank username leaves the stored one in place. For example, ticking "None"
                // clears the box, but the file keeps its old username.
                if (this.txtChainedUsername.Text.Trim() != "")
                {
                    proxyConfig.ChainedProxyUserName = this.txtChainedUsername.Text;
                }
                // wasChanged marks a newly typed password that needs encryption before it is
                // written.
                bool wasChanged = false;
                // Any text other than the ten-space placeholder, including "", counts as a new
                // password. An empty box (as left by chkbxNoAuth_CheckedChanged or
                // chkChainedProxy_CheckedChanged) stores "" and skips encryption.
                if (this.txtChainedPassword.Text != "          ")
                {
                    proxyConfig.ChainedProxyEncryptedPassword = this.txtChainedPassword.Text;
                    wasChanged = true;
                }
                else
                {
                    wasChanged = false;
                    // With the placeholder still in the box, the stored value is kept only while
                    // chained proxying is on; otherwise it is cleared.
                    if (this.chkChainedProxy.Checked)
                    {
                        // Always true here, since the outer branch is reached only when the box
                        // holds the placeholder. The stored encrypted password from the session, or
                        // from the file if the session has expired, is kept as it is and is not
                        // encrypted a second time.
                        if (this.txtChainedPassword.Text == "          ")
                        {
                            proxyConfig.ChainedProxyEncryptedPassword = (Session["EncryptedPass"] as string) ?? proxyConfig.ChainedProxyEncryptedPassword;
                        }
                        else
                        {
                            proxyConfig.ChainedProxyEncryptedPassword = "";
                        }
                    }
                    else
                    {
                        // With chained proxying off and the placeholder untouched, the stored
                        // password is cleared.
                        proxyConfig.ChainedProxyEncryptedPassword = "";
                    }
                }

                // If the session has expired this is null, and the stored exception list is kept.
                proxyConfig.IPsThatWillNotBeAuthenticated = (Session["IPExceptionList"] as List<string>) ?? proxyConfig.IPsThatWillNotBeAuthenticated;

                string encPass = "";

                // Only a non-empty, newly typed password is encrypted; a kept value is already
                // encrypted and passes through unchanged.
                if (!proxyConfig.ChainedProxyEncryptedPassword.Trim().Equals(""))
                {
                    if (wasChanged)
                    {
                        // EncryptionModule.dll is loaded from the site root by path and its static
                        // Encrypter.Encrypt method is invoked with the plain text. The result's
                        // ToString replaces the plain text in the configuration.
                        string rootPath = DBHelper.GetRootPath(Request);
                        rootPath += "\\EncryptionModule.dll";
                        Assembly asm = Assembly.LoadFrom(rootPath);
                        object[] param = new object[1];
                        param[0] = proxyConfig.ChainedProxyEncryptedPassword;
                        proxyConfig.ChainedProxyEncryptedPassword = asm.GetType("EncryptionModule.Encrypter").GetMethod("Encrypt").Invoke(null, param).ToString();
                    }
                }

                encPass = proxyConfig.ChainedProxyEncryptedPassword;

                // The value captured in session by PopulatePage is written back. If the session
                // has expired, this stores null.
                proxyConfig.ExternalInterface = Session["ExternalInterface"] as string;
                
                proxyConfig.IsCacheActive = this.chkCache.Checked;
                // The cache size must parse as an int greater than zero. For example, "1024"
                // stores 1024, while "0", "-5" or "abc" leave the stored size as it was and make
                // the save fail with the cache-size error.
                bool isMaxCacheValid = true;
                int maxCacheSize = 0;
                if (int.TryParse(this.txtCacheSizeLimt.Text.Trim(), out maxCacheSize))
                {
                    if (maxCacheSize > 0)
                    {
                        proxyConfig.MaxCacheSizeKb = maxCacheSize;
                    }
                    else
                        isMaxCacheValid = false;
                }
                else
                    isMaxCacheValid = false;
                // The path is trimmed before it is stored and checked; an empty path skips the
                // check.
                proxyConfig.ProxyCachePath = this.txtCachePath.Text.Trim();

                bool isCachePathValid = true;

                // Only the path's root is checked for existence. For example, "D:\cache\new"
                // passes whenever "D:\" exists, even if the folder itself does not.
                if (proxyConfig.ProxyCachePath != string.Empty)
                {
                    if (!System.IO.Directory.Exists(Path.GetPathRoot(proxyConfig.ProxyCachePath)))
                    {
                        isCachePathValid = false;
                    }
                }
                
                proxyConfig.EnableHTTPSInspection = this.chkbxHTTPSScanning.Checked;
                proxyConfig.CheckForCertificateRevocation = this.chkCertRevocation.Checked;
                proxyConfig.BlockExpiredCertificates = this.chkbxBlockExpCert.Checked;
                proxyConfig.BlockNotYetValidCertificates = this.chkBlockUnvalidCert.Checked;
                // The grace-days box is parsed only when blocking of expired certificates is
                // ticked. It must be a non-negative whole number: "30" stores 30, while "-1" fails
                // the parse and blocks the save. Otherwise the file's value is kept.
                bool days = true;
                if (this.chkbxBlockExpCert.Checked)
                {
                    uint outDays = 0;
                    days = uint.TryParse(this.txtCertExpDays.Text, out outDays);
                    proxyConfig.ExpiredCertExtendedValidityDays = Convert.ToInt32(outDays);
                }                    
                // Without a certificate in ViewState the file's certificate is kept, so a null
                // Cert never erases a stored one.
                if (Cert != null)
                {
                    proxyConfig.RawCACertificate = Cert;
                }

                // check to see that the IP address entered is valid
                if (ValidatorMethods.IPValid(this.txtChainedAddress.Text) || !this.chkChainedProxy.Checked)
                {
                    // The checks below run in a fixed order and only the first failing one is
                    // reported. The file and the database options are written only when all of
                    // them pass and serialisation succeeds.
                    if (isLocalMachine || this.txtChainedAddress.Text.Equals("127.0.0.1"))
                    {
                        ShowErrorNote("Error updating configuration! Chained Proxy Address cannot be set to the Local Proxy Address");
                    }
                    else if (proxyConfig.RawCACertificate == null && this.chkbxHTTPSScanning.Checked)
                    {
                        ShowErrorNote("Error updating configuration! HTTPS Scanning cannot be enabled if a certificate has not been created or imported.");
                    }
                    else if (!isMaxCacheValid)
                    {
                        ShowErrorNote("Error updating configuration! The cache size limit is invalid!");
                    }
                    else if (!days)
                    {
                        ShowErrorNote("Error updating configuration! The number of days after expiration that a certificate will still be accepted is invalid!");
                    }
                    else if (!isCachePathValid)
                    {
                        ShowErrorNote("Error updating configuration! Please ensure that the Cache Storage Path is valid.");
                    }
                    else if (ProxyConfiguration.SerializeConfiguration(DBHelper.GetDBRootPath(Request) + "ProxyConfig.xml", proxyConfig))
                    {
                        // The database options are updated only after the XML write succeeds, so a
                        // failed write leaves both stores as they were.
                        string httpNotificationPage = string.Empty;
                        if (this.chkWarningPage.Checked == true)
                        {
                            httpNotificationPage = "Enabled";
                        }
                        else
                        {
                            httpNotificationPage = "Disabled";
                        }
                        // The warning-page option is written first; the same settings object is
                        // then renamed and reused for the scanning option.
                        ConfigSettings config = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "HTTPS_Warning_Page");
                        config.UpdateOptionValue(httpNotificationPage);

                        // The scanning option mirrors the checkbox as "Enabled" or "Disabled", the
                        // same strings used for the warning page.
                        if (this.chkbxHTTPSScanning.Checked == true)
                        {
                            httpNotificationPage = "Enabled";
                        }
                        else
                        {
                            httpNotificationPage = "Disabled";
                        }
                        config.OptionName = "HTTPS_Scanning";
                        config.UpdateOptionValue(httpNotificationPage);

                        // The native notification comes after both the file and the database
                        // options are written, so it sees the complete new state.
                        int retVal = ConfigChanged("");
                        DebugHelper.LogInfo("SaveConfiguration() - ConfigChanged returned: " + retVal.ToString(), "LANDETRO.WebMonitor.GUI");
                        ShowSaveSuccessfulNote("Settings Saved");

                        // check wpad, and if it is enabled, ensure that only this WPAD server is started
                        if (chkbxWpad.Checked == true)
                        {
                            // When WPAD is on, the duplicate-server check runs again after a
                            // successful save.
                            CheckWpadServices();
                        }
                    }
                    else
                    {
                        ShowErrorNote("Error updating configuration!");
                    }
                }
                else
                {
                    // This error is reached when chained proxying is ticked and the address fails
                    // IP validation. A host name is rejected here.
                    ShowErrorNote("Error updating configuration! Chained Proxy Address is not a valid IP Address.");
                }

                // This runs whether the save succeeded or not, so the session holds this request's
                // password value (newly encrypted if one was typed) for the next save.
                Session["EncryptedPass"] = encPass;

                // The export button is toggled by client script rather than by the server Enabled
                // property, matching the other places that set it.
                if (this.chkbxHTTPSScanning.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = false;");
                }
                else
                {
                    RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = true;");
                }                
            }
            catch (Exception)
            {
                // Conversion failures, such as a non-numeric port in Convert.ToInt32, end up here
                // with a generic message.
                ShowErrorNote("Error updating configuration! Please ensure that all entered values are valid!");
            }
        }

        /// <summary>
        /// Resolves this machine's host name through DNS and compares each returned address with
        /// the given text. The match is exact, so the address must be written the same way.
        /// </summary>
        private bool CheckIfIPIsLocal(string ipAddress)
        {
            bool isLocal = false;
            string hostName = Dns.GetHostName();
            IPAddress[] addresses = Dns.GetHostAddresses(hostName);
            // The loop stops at the first match; if DNS returns no addresses the result is false.
            foreach (IPAddress ad in addresses)
            {
                if (ad.ToString().Equals(ipAddress))
                {
                    isLocal = true;
                    break;
                }
            }
            return isLocal;
        }        

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Redirecting to the same page issues a fresh GET, so unsaved edits, session lists and
            // the ViewState certificate are rebuilt from the file by Page_Load.
            Response.Redirect("proxysettings.aspx");
        }

        /// <summary>
        /// The message is placed inside a single-quoted JavaScript literal, so backslashes and
        /// quotes are escaped and line breaks become spaces. For example, "can't" becomes "can\'t".
        /// A null message becomes an empty one.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            string message = (p_sErrorMessage ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + message + "');");
        }

        /// <summary>
        /// Queues the client call that hides the error banner; the save and load paths call it
        /// first so an old error does not stay on screen.
        /// </summary>
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// Wraps the text in a DisplayMB call unchanged, so the text must not contain a single
        /// quote or a line break.
        /// </summary>
        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        /// <summary>
        /// The variant used for the chaining test's success result; its text goes into the script
        /// unchanged.
        /// </summary>
        private void ShowSaveSuccessfulNotePC(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMBPC('" + p_sMessage + "');");
        }

        /// <summary>
        /// The variant used for the chaining test's failure result; its text goes into the script
        /// unchanged.
        /// </summary>
        private void ShowErrorNotePC(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWBPC('" + p_sErrorMessage + "');");
        }

        /// <summary>
        /// Queues the client call that hides the success banner.
        /// </summary>
        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        /// <summary>
        /// Shows the "unsaved settings" banner from server code, after a certificate is created or
        /// imported; its text goes into the script unchanged.
        /// </summary>
        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        /// <summary>
        /// Queues the client call that hides the attention banner.
        /// </summary>
        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        /// <summary>
        /// Applies the same enabled and colour rules for the interface combo and port box that
        /// PopulatePage uses when loading.
        /// </summary>
        protected void chkbxListen_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkbxListen.Checked)
            {
                this.cmbInterface.Enabled = false;
                this.txtPort.Enabled = false;
                this.txtPort.BackColor = Color.LightGray;
            }
            else
            {
                this.cmbInterface.Enabled = true;
                this.txtPort.Enabled = true;
                this.txtPort.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Ticking WPAD first calls CheckPort80. When that returns false, the box is unticked again
        /// and the port-80 message is shown instead of enabling the WPAD options.
        /// </summary>
        protected void chkbxWpad_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkbxWpad.Checked)
            {

                if (CheckProxySettings.CheckWPADServices.CheckPort80())
                {
                    this.txtWpad.Enabled = true;
                    this.txtWpad.BackColor = Color.White;

                    this.rdbtnWPADHost.Enabled = true;
                    this.rdbtnWPADIP.Enabled = true;
                    // Turning WPAD on defaults to the IP option, which btnSave_Click stores as
                    // UseProxyAsIP true.
                    this.rdbtnWPADIP.Checked = true;
                }
                else
                {
                    this.txtWpad.Enabled = false;
                    this.txtWpad.BackColor = Color.LightGray;
                    // Unticking here means btnSave_Click stores UseWPADService as false unless the
                    // user ticks the box again.
                    this.chkbxWpad.Checked = false;
                    ShowErrorNote("WebMonitor WPAD Server cannot start because the TCP port 80 is already used by another application on this machine (typically a web server). Check your running applications and try to start the WPAD server again when TCP port 80 is available.");
                }
            }
            else
            {
                this.txtWpad.Enabled = false;
                this.txtWpad.BackColor = Color.LightGray;

                this.rdbtnWPADHost.Enabled = false;
                this.rdbtnWPADIP.Enabled = false;
                this.rdbtnWPADHost.Checked = false;
                this.rdbtnWPADIP.Checked = false;
            }
        }

        /// <summary>
        /// Toggles the authentication controls and chained credentials. The force-guest flag comes
        /// from the hidden field PopulatePage filled, parsed from its "True" or "False" text.
        /// </summary>
        protected void chkbxNoAuth_CheckedChanged(object sender, EventArgs e)
        {
            // The hidden field holds the boolean's string form, which Convert.ToBoolean reads
            // back.
            bool isForceGuest = Convert.ToBoolean(this.IsForceGuest.Value);

            if (this.chkbxNoAuth.Checked)
            {
                this.rdbtnBasicAuth.Enabled = false;
                this.rdbtnBasicAuth.Checked = false;
                this.rdbtnIntegratedAuth.Enabled = false;
                this.rdbtnIntegratedAuth.Checked = false;
                this.chkbxDomainAuth.Enabled = false;

                // The integrated-authentication note is hidden because no authentication type is
                // in use under force-guest while "None" is ticked.
                if (isForceGuest)
                {
                    RadAjaxManager.ResponseScripts.Add("document.getElementById('lblIntegAuthNote').style.display = 'none';");
                }

                this.btnExcepts.Attributes.Add("disabled", "true");
                this.txtChainedUsername.Enabled = false;
                this.txtChainedPassword.Enabled = false;
                this.txtChainedPassword.BackColor = Color.LightGray;
                this.txtChainedUsername.BackColor = Color.LightGray;
                // Clearing both boxes means a later save stores an empty chained password, since
                // "" differs from the placeholder. The username is kept from the file because
                // blank usernames are not written.
                this.txtChainedUsername.Text = "";
                this.txtChainedPassword.Text = "";
            }
            else
            {
                this.rdbtnBasicAuth.Enabled = true;
                this.rdbtnIntegratedAuth.Enabled = true;
                // Leaving "None" selects Integrated by default; the force-guest block below may
                // replace that with Basic.
                this.rdbtnIntegratedAuth.Checked = true;
                this.chkbxDomainAuth.Enabled = true;

                this.btnExcepts.Attributes.Remove("disabled");

                // The credential boxes are enabled again only when chained proxying is ticked.
                if (this.chkChainedProxy.Checked)
                {
                    this.txtChainedUsername.Enabled = true;
                    this.txtChainedPassword.Enabled = true;
                    this.txtChainedPassword.BackColor = Color.White;
                    this.txtChainedUsername.BackColor = Color.White;
                }

                // Force-guest limits the choice to Basic, which keeps the same rule PopulatePage
                // applies on load.
                if (isForceGuest)
                {
                    this.rdbtnIntegratedAuth.Enabled = false;
                    this.rdbtnIntegratedAuth.Checked = false;
                    this.rdbtnBasicAuth.Checked = true;
                    RadAjaxManager.ResponseScripts.Add("document.getElementById('lblIntegAuthNote').style.display = 'block';");
                }
            }
        }

        /// <summary>
        /// The domain box is editable only while domain authentication is ticked.
        /// </summary>
        protected void chkbxDomainAuth_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkbxDomainAuth.Checked)
            {
                this.txtDomainName.Enabled = true;
                this.txtDomainName.BackColor = Color.White;
            }
            else
            {
                this.txtDomainName.Enabled = false;
                this.txtDomainName.BackColor = Color.LightGray;
            }
        }

        /// <summary>
        /// Ticking enables the address and port boxes; unticking clears and greys all four chained
        /// fields, so a later save stores no chained proxy.
        /// </summary>
        protected void chkChainedProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkChainedProxy.Checked)
            {
                // enable the IP address and port textboxes, change their background color back to white
                this.txtChainedAddress.Enabled = true;
                // The address and port boxes are re-enabled first, because btnSave_Click reads the
                // port from txtChainedPort when chaining is on.
                this.txtChainedAddress.BackColor = Color.White;
                this.txtChainedPort.Enabled = true;
                this.txtChainedPort.BackColor = Color.White;

                // With "None" authentication the credential boxes are greyed and emptied, and
                // their Enabled state is not changed here.
                if (chkbxNoAuth.Checked)
                {
                    this.txtChainedPassword.BackColor = Color.LightGray;
                    this.txtChainedUsername.BackColor = Color.LightGray;
                    this.txtChainedUsername.Text = "";
                    this.txtChainedPassword.Text = "";
                }
                else
                {
                    this.txtChainedPassword.Enabled = true;
                    this.txtChainedPassword.BackColor = Color.White;
                    this.txtChainedUsername.Enabled = true;
                    this.txtChainedUsername.BackColor = Color.White;
                }
                // The placeholder is added again so that, unless the user types over it,
                // btnSave_Click keeps the stored encrypted password. It is added even when "None"
                // is ticked.
                this.txtChainedPassword.Attributes.Add("value", "          ");
                // enable the test chaining button
                this.btnTestChaining.Enabled = true;

 
            }
            else
            {
                // if unchecked, disable the IP address and port textboxes and change their background to a gray color
                this.txtChainedAddress.BackColor = Color.LightGray;
                // Clearing the password text means it no longer matches the placeholder, so a
                // later save writes an empty password.
                this.txtChainedAddress.Enabled = false;
                this.txtChainedAddress.Text = "";
                this.txtChainedPort.BackColor = Color.LightGray;
                this.txtChainedPort.Enabled = false;
                this.txtChainedPort.Text = "";
                this.txtChainedPassword.Enabled = false;
                this.txtChainedPassword.BackColor = Color.LightGray;
                this.txtChainedPassword.Text = "";
                this.txtChainedUsername.Enabled = false;
                this.txtChainedUsername.BackColor = Color.LightGray;
                this.txtChainedUsername.Text = "";

                this.btnTestChaining.Enabled = false;
            }
        }

        /// <summary>
        /// Tests the upstream proxy using the address and port currently typed, not the saved
        /// values.
        /// </summary>
        protected void btnTestChaining_Click(object sender, EventArgs e)
        {
            try
            {
                HideErrorNote();
                HideSaveSuccessfulNote();

                // A non-numeric or overflowing port makes Convert.ToInt32 throw, which leads to
                // the catch message rather than a failed-test result.
                bool isTestResultOk = CheckProxy.UpstreamProxyTesting(txtChainedAddress.Text, Convert.ToInt32(this.txtChainedPort.Text));

                if (isTestResultOk)
                {
                    ShowSaveSuccessfulNotePC("Proxy Chaining is working correctly!");
                }
                else
                {
                    ShowErrorNotePC("Proxy Chaining test failed.");
                }
            }
            catch (Exception)
            {
                // Errors are reported through the main error banner, while test results use the PC
                // variants.
                ShowErrorNote("Please ensure that you have entered a valid Address and Port");
            }
        }

        /// <summary>
        /// Removes an address from the session exception list and rebinds the grid. The XML file is
        /// changed only by a later Save.
        /// </summary>
        protected void RadGridTempWhitelist_DeleteCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                // If the session list is missing, the Remove call throws; the exception is caught
                // and logged without any message to the user.
                List<string> ExceptionList = Session["IPExceptionList"] as List<string>;
                // The address is read from the row's third cell, so this depends on the grid's
                // column layout in the markup.
                ExceptionList.Remove(((TableRow)(e.Item)).Cells[2].Text.ToString());
                PopulateAuthenticationExceptionList(ExceptionList);

                // The session is updated after rebinding; btnSave_Click writes this list into
                // IPsThatWillNotBeAuthenticated.
                Session["IPExceptionList"] = ExceptionList;
                RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings');");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGridTempWhitelist_ItemCommand(object source, GridCommandEventArgs e)
        {
        }

        protected void RadGridTempWhitelist_ItemEvent(object sender, GridItemEventArgs e)
        {
        }

        protected void RadGridTempWhitelist_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                TableCell val = item["Value"];

                if (val.Text.Trim().ToLower().Equals("127.0.0.1"))
                {
                    ImageButton imgRemove = (ImageButton)item.FindControl("imgRemove");
                    if (imgRemove != null)
                    {
                        imgRemove.Visible = false;
                    }
                    item.BackColor = ColorTranslator.FromHtml("#DFE9F5");
                }
            }
        }

        /// <summary>
        /// Adds a valid, not yet listed IP address to the session exception list. Invalid or
        /// duplicate input only shows the error label and leaves the list unchanged.
        /// </summary>
        protected void btnAddExcept_Click(object sender, EventArgs e)
        {
            List<string> ExceptionList = Session["IPExceptionList"] as List<string>;
            string IP = txtAuthIP.Text;
            bool isValid = false;

            if (ValidatorMethods.IPValid(IP))
            {
                // Duplicates are rejected here, before the grid's primary key would reject them
                // during rebinding.
                if (ExceptionList.Contains(IP))
                {
                    lblExceptListError.Text = "IP already in list!";
                    lblExceptListError.Visible = true;
                }
                else
                {
                    isValid = true;
                    ExceptionList.Add(IP);
                }
            }
            else
            {
                lblExceptListError.Text = "Not a valid IP!";
                lblExceptListError.Visible = true;
            }

            // On success the input box is cleared and the error label hidden; the new entry
            // reaches the file only through Save.
            if (isValid)
            {
                txtAuthIP.Text = "";
                PopulateAuthenticationExceptionList(ExceptionList);

                Session["IPExceptionList"] = ExceptionList;
                lblExceptListError.Visible = false;
            }
        }

        /// <summary>
        /// Sends the certificate in ViewState to the browser as a file download, as a .cer file
        /// when that radio is checked and as a .pfx file otherwise.
        /// </summary>
        protected void btnExportCert_Click(object sender, EventArgs e)
        {
            try
            {
                // PFX is the default, so with neither radio checked the download is a .pfx file.
                X509ContentType type = X509ContentType.Pfx;
                string fileName = "LANDETROWebMonitor.pfx";
                if (this.rdbtnCert.Checked)
                {
                    type = X509ContentType.Cert;
                    fileName = "LANDETROWebMonitor.cer";
                }
                else if (this.rdbtnPfx.Checked)
                {
                    type = X509ContentType.Pfx;
                    fileName = "LANDETROWebMonitor.pfx";
                }

                // The certificate bytes come from ViewState, so a newly created or imported
                // certificate can be exported before it is saved.
                byte[] content = CertificateManager.ExportCACertificate(Cert, type);
                // This string becomes the content-disposition header value and carries the file
                // name chosen above.
                string cnt = string.Format("attchment; filename={0}", fileName);
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ClearHeaders();
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.AddHeader("content-disposition", cnt);
                HttpContext.Current.Response.ContentType = "application/octet-stream";
                HttpContext.Current.Response.AddHeader("Pragma", "public");
                HttpContext.Current.Response.BinaryWrite(content);
                // Response.End stops the page by raising ThreadAbortException. The catch below
                // logs it; the file is already sent and nothing written after it goes out.
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.SuppressContent = true;
                HttpContext.Current.Response.End();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Either creates a new CA certificate or imports one from an uploaded file, depending on
        /// which radio is checked. The result goes only into ViewState and the status labels;
        /// btnSave_Click writes it to the configuration.
        /// </summary>
        protected void btnUploadCert_Click(object sender, EventArgs e)
        {
            if (this.rdbtnCreateCert.Checked)
            {
                try
                {
                    // A blank name and a date that is not in the future are rejected before
                    // anything is generated. A missing date makes .Value throw, which is reported
                    // by the catch below.
                    if (!txtNewCertName.Text.Trim().Equals(""))
                    {
                        // The comparison includes the time of day, so a date earlier today counts
                        // as "today or earlier".
                        if (dtCertExpiration.SelectedDate.Value > DateTime.Now)
                        {
                            // The trimmed name is placed in quotes as the CN. Validity starts one
                            // day before now and ends on the chosen date.
                            Cert = CertificateManager.CreateCACertificate(string.Format("CN=\"{0}\"", txtNewCertName.Text.Trim()), DateTime.Now.AddDays(-1), dtCertExpiration.SelectedDate.Value);
                            SetCurrentCertificateStatus();

                            // Hide the certificate required message.
                            RadAjaxManager.ResponseScripts.Add("document.getElementById('lblCertReqDiv').style.display  = 'none';");

                            // New certificates have been generated, must be saved before sending config to wmlh.
                            ShowAttentionNote("This page has unsaved settings");
                        }
                        else
                        {
                            ShowErrorNote("The expiration date of the certificate cannot be today or earlier");
                        }
                    }
                    else
                    {
                        ShowErrorNote("The certificate name cannot be left empty!");
                    }

                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    ShowErrorNote("An Error has occured during the generation of the certificate.");
                }
            }
            else if (this.rdbtnImportCert.Checked)
            {
                // Nothing is imported unless at least one file was uploaded; only the first
                // uploaded file is used.
                if (radUploadCert.UploadedFiles.Count > 0)
                {
                    try
                    {
                        // A unique name keeps only the client file's extension, so the temporary
                        // copy lands directly in the DB root without replacing any stored file.
                        string savePath = Guid.NewGuid().ToString("N") + Path.GetExtension(radUploadCert.UploadedFiles[0].FileName);
                        savePath = DBHelper.GetDBRootPath(Request) + savePath;
                        // The temporary copy exists only for ImportCACertificate, which reads from
                        // a path, and it is deleted once the import returns.
                        radUploadCert.UploadedFiles[0].SaveAs(savePath);
                        SecureString secPass = null;
                       
                        // The password is trimmed first, and a blank one is passed as null rather
                        // than as an empty SecureString.
                        if (!txtCertPassword.Text.Trim().Equals(""))
                        {
                            secPass = new SecureString();
                            string dummy = txtCertPassword.Text.Trim();
                            for (int n = 0; n < dummy.Length; n++)
                            {
                                char c = dummy[n];
                                secPass.AppendChar(c);
                            }
                        }
                        // If the import throws, the catch reports a possible password problem;
                        // Cert and the status labels keep their previous values.
                        Cert = CertificateManager.ImportCACertificate(savePath, secPass);
                        SetCurrentCertificateStatus();
                        // The file is deleted only after a successful import, when the certificate
                        // bytes are already in ViewState.
                        File.Delete(savePath);
                        // Hide the certificate required message.
                        RadAjaxManager.ResponseScripts.Add("document.getElementById('lblCertReqDiv').style.display  = 'none';");
                        // A new certificate has been imported, must be saved before sending config to wmlh.
                        ShowAttentionNote("This page has unsaved settings");
                    }
                    catch (Exception ex)
                    {
                        ShowErrorNote("An Error has occured during the importing of the certificate. If certificate requires a password, ensure that it was entered correctly.");
                        DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    }
                }
                else
                {
                    ShowErrorNote("A certificate file must be specified in order to perform import.");
                }
            }
        }

        /// <summary>
        /// Switching to import enables the password and upload fields and disables the name and
        /// expiry fields; btnUploadCert_Click checks the same radio buttons.
        /// </summary>
        protected void rdbtnImportCert_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rdbtnImportCert.Checked)
            {
                this.txtNewCertName.Enabled = false;
                this.dtCertExpiration.Enabled = false;
                this.txtCertPassword.Enabled = true;
                this.radUploadCert.Enabled = true;
            }
        }

        /// <summary>
        /// Switching back to create restores the layout Page_Load sets on the first request.
        /// </summary>
        protected void rdbtnCreateCert_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rdbtnCreateCert.Checked)
            {
                this.txtNewCertName.Enabled = true;
                this.dtCertExpiration.Enabled = true;
                this.txtCertPassword.Enabled = false;
                this.radUploadCert.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the issuer and validity labels from the ViewState certificate. Missing or
        /// unreadable bytes produce a red message instead.
        /// </summary>
        private void SetCurrentCertificateStatus()
        {
            try
            {
                if (Cert != null)
                {
                    // Fewer than two bytes is treated the same as no certificate.
                    if (Cert.Length > 1)
                    {
                        X509Certificate2 cert = new X509Certificate2((byte[])Cert);
                        this.lblIssuedby.ForeColor = Color.Black;
                        this.lblValidStart.Visible = true;
                        this.lblExpires.Visible = true;
                        // The first three characters of the issuer name are dropped. For example,
                        // "CN=WebMonitor CA" is shown as "WebMonitor CA". A name shorter than
                        // three characters throws and leads to the catch message.
                        this.lblIssuedby.Text = string.Format("<b>Name:</b> {0}", cert.IssuerName.Name.Substring(3));
                        this.lblValidStart.Text = string.Format("<b>Valid From:</b> {0}", cert.GetEffectiveDateString());
                        this.lblExpires.Text = string.Format("<b>Expires On:</b> {0}", cert.GetExpirationDateString());
                    }
                    else
                    {
                        this.lblIssuedby.ForeColor = Color.Red;
                        this.lblIssuedby.Text = "No Certificate is available, please create or import a certificate.";        
                        this.lblValidStart.Visible = true;
                        this.lblExpires.Visible = true;
                    }
                }
                else
                {
                    this.lblIssuedby.ForeColor = Color.Red;
                    this.lblIssuedby.Text = "No Certificate is available, please create or import a certificate.";        
                    this.lblValidStart.Visible = true;
                    this.lblExpires.Visible = true;
                }
            }
            catch
            {
                // Any failure, including bytes that X509Certificate2 cannot parse, shows this
                // message instead of an exception.
                this.lblIssuedby.ForeColor = Color.Red;
                this.lblIssuedby.Text = "An error occurred and certificate information could not be loaded.";
                this.lblValidStart.Visible = true;
                this.lblExpires.Visible = true;
            }

        }

        /// <summary>
        /// Keeps the same enable/disable set as PopulatePage for the HTTPS-dependent controls;
        /// saving still happens only through btnSave_Click.
        /// </summary>
        protected void chkbxHTTPSScanning_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkbxHTTPSScanning.Checked)
            {
                this.chkBlockUnvalidCert.Enabled = true;
                this.chkbxBlockExpCert.Enabled = true;
                this.chkWarningPage.Enabled = true;
                this.txtCertExpDays.Enabled = true;
                this.chkCertRevocation.Enabled = true;
                this.rdbtnCert.Enabled = true;
                this.rdbtnPfx.Enabled = true;
                this.lblCertExpDays.Enabled = true;
                this.btnCreateImpCert.Enabled = true;
                this.lblCertExpDaysDesc.Enabled = true;
                // The export button is switched by client script, matching how PopulatePage and
                // btnSave_Click toggle it.
                RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = false;");
            }
            else
            {
                this.chkBlockUnvalidCert.Enabled = false;
                this.chkbxBlockExpCert.Enabled = false;
                this.chkWarningPage.Enabled = false;
                this.txtCertExpDays.Enabled = false;
                this.chkCertRevocation.Enabled = false;
                this.rdbtnCert.Enabled = false;
                this.rdbtnPfx.Enabled = false;
                this.lblCertExpDays.Enabled = false;
                this.btnCreateImpCert.Enabled = false;
                this.lblCertExpDaysDesc.Enabled = false;
                RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCert').disabled  = true;");
            }
        }

        /// <summary>
        /// Handles the AJAX save sent by the HTTPS wizard. Any other argument is ignored.
        /// </summary>
        protected void RadAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // Only this exact argument string triggers the save.
            if (e.Argument == "SaveFromWizard")
            {
                try
	                {
                        HideErrorNote();
		                HideSaveSuccessfulNote();
		
		                ProxyConfiguration proxyConfig = ProxyConfiguration.DeserializeConfiguration(DBHelper.GetDBRootPath(Request) + "ProxyConfig.xml");
		
		                // This is the object PopulatePage stored in session. If the session has
		                // expired it is null, and the next line throws into the catch, which asks
		                // the user to run the wizard again.
		                HttpsInspectionObj httpsData = Session["httpssettingswizard"] as HttpsInspectionObj;
		
		                // A wizard save always turns HTTPS inspection on and replaces the
		                // certificate with the one in the wizard data, even when that is null.
		                proxyConfig.EnableHTTPSInspection = true;
		                proxyConfig.CheckForCertificateRevocation = httpsData.RevocationCheck;
		                proxyConfig.BlockExpiredCertificates = httpsData.Expired;
		                proxyConfig.BlockNotYetValidCertificates = httpsData.NonValidated;
		                proxyConfig.ExpiredCertExtendedValidityDays = httpsData.DaysAfterExpiration;
		                proxyConfig.RawCACertificate = httpsData.Certificate;

		                // A failed XML write stops here: no database options, no ConfigChanged and
		                // no "Settings Saved" from the reload below.
		                if (!ProxyConfiguration.SerializeConfiguration(DBHelper.GetDBRootPath(Request) + "ProxyConfig.xml", proxyConfig))
                        {
                            ShowErrorNote("Error updating configuration!");
                            return;
		                }

                        // The warning-page option follows the wizard flag, while the scanning
                        // option is written as "Enabled" to match the forced inspection setting.
                        string httpNotificationPage = string.Empty;
                        if (httpsData.NotificationPageEnabled == true)
                        {
                            httpNotificationPage = "Enabled";
                        }
                        else
                        {
                            httpNotificationPage = "Disabled";
                        }
                        ConfigSettings config = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "HTTPS_Warning_Page");
                        config.UpdateOptionValue(httpNotificationPage);
                        // The settings object is renamed and reused, the same way btnSave_Click
                        // writes the second option.
                        config.OptionName = "HTTPS_Scanning";
                        config.UpdateOptionValue("Enabled");

                        int retVal = ConfigChanged("");
                        DebugHelper.LogInfo("SaveConfiguration() - ConfigChanged returned: " + retVal.ToString(), "LANDETRO.WebMonitor.GUI");

                        // Reloading from the file just written refreshes every control. isCancel
                        // skips the WPAD check, and returnFromWizard shows "Settings Saved".
                        PopulatePage(true, true);


	                }
	                catch (Exception)
	                {
		                // Any exception, including one from the reload, is reported with this
		                // wizard-specific message.
		                ShowErrorNote("Error updating configuration! Please try running the HTTPS Inspection Wizard again."); 
	                }      
            }
        }
    }
}
