/*
 * Exercises the Proxy Settings page, which writes App_Data/proxyconfig.xml, and the certificate
 * wizard that hands its result back to that page. The constructor rewrites the XML from the
 * fixture's fresh copy so every test starts from the same file. Setting reads one root child back,
 * and Listener builds the first-tab fields every post carries. Several tests post a control change
 * first (authentication, chained proxy, tab) because the fields they fill appear only after that
 * post-back. A save is checked by the DisplayMB message, the XML and, where the engine is told,
 * growth of the config-changed log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Web.Tests;
using Xunit;

namespace Settings.Tests
{
    /// <summary>Proxy Settings on App_Data ProxyConfig.xml and the HTTPS inspection wizard.</summary>
    [Collection("Settings")]
    public class ProxyTests
    {
        private readonly SettingsFixture _web;

        public ProxyTests(SettingsFixture web)
        {
            _web = web;
            // each test starts from the configuration of a fresh install
            File.WriteAllText(_web.ProxyConfigXml, _web.FreshProxyConfig);
        }

        /// <summary>
        /// Loads the file anew on each call so it sees the page's latest write, and returns the
        /// value of the root's first child with that name, or null when there is none.
        /// </summary>
        private string Setting(string name)
        {
            XElement element = XDocument.Load(_web.ProxyConfigXml).Root.Element(name);
            return element == null ? null : element.Value;
        }

        /// <summary>The first tab as the fresh configuration shows it (all interfaces, WPAD by IP) plus the given fields.</summary>
        private static Dictionary<string, string> Listener(params string[] fields)
        {
            // Starts from the fresh configuration's first tab, then each name/value pair adds or
            // overwrites a key: Listener("chkbxNoAuth", "on") gives the three defaults plus one.
            // fields must hold pairs, since an odd count reads past the end and throws
            // IndexOutOfRangeException.
            Dictionary<string, string> form = new Dictionary<string, string> { { "chkbxListen", "on" }, { "chkbxWpad", "on" }, { "WPAD", "rdbtnWPADIP" } };
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            return form;
        }

        [Fact]
        public void ChainedProxyPasswordIsStoredEncryptedAndKeptOnTheNextSave()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("ProxySettings.aspx");
            // authentication on (the chained proxy's credentials need it), then the chained proxy
            browser.Post(Listener(), "chkbxNoAuth");
            browser.Post(Listener("Authentication", "rdbtnBasicAuth", "chkChainedProxy", "on"), "chkChainedProxy");
            int changes = _web.ConfigChangedLog().Length;

            WebResult saved = browser.Post(Listener("Authentication", "rdbtnBasicAuth", "chkChainedProxy", "on", "txtChainedAddress", "10.20.30.40",
                "txtChainedPort", "3128", "txtChainedUsername", "bob", "txtChainedPassword", "secret", "btnSave", "Save"));

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Equal("10.20.30.40", Setting("ChainedProxyName"));
            Assert.Equal("bob", Setting("ChainedProxyUserName"));
            Assert.Equal("Basic", Setting("AuthenticationType"));
            string encrypted = Setting("ChainedProxyEncryptedPassword");
            // Together these show the stored password is non-empty, differs from the plain text
            // and is valid Base64, since Convert.FromBase64String throws on anything else and so
            // fails the test.
            Assert.False(string.IsNullOrEmpty(encrypted));
            Assert.NotEqual("secret", encrypted);
            Convert.FromBase64String(encrypted);
            Assert.True(_web.ConfigChangedLog().Length > changes);

            // the box shows the "unchanged" placeholder: the stored password is kept, not encrypted again
            WebResult again = browser.Post(Listener("Authentication", "rdbtnBasicAuth", "chkChainedProxy", "on", "txtChainedAddress", "10.20.30.40",
                "txtChainedPort", "3128", "txtChainedUsername", "bob", "txtChainedPassword", "          ", "btnSave", "Save"));

            Assert.Contains("DisplayMB('Settings Saved');", again.Body);
            Assert.Equal(encrypted, Setting("ChainedProxyEncryptedPassword"));
        }

        [Fact]
        public void AuthenticationExceptionsAreAddedAndRemoved()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("ProxySettings.aspx");
            // This page is kept because Regex.Match takes the first remove button, which here
            // belongs to the first address, the only entry listed at that point.
            WebResult added = browser.Post(Listener("chkbxNoAuth", "on", "txtAuthIP", "10.0.0.7", "btnAddExcept", "Add"));
            browser.Post(Listener("chkbxNoAuth", "on", "txtAuthIP", "10.0.0.8", "btnAddExcept", "Add"));
            // A second Add of the same address is refused with a message rather than making a
            // duplicate entry.
            WebResult twice = browser.Post(Listener("chkbxNoAuth", "on", "txtAuthIP", "10.0.0.8", "btnAddExcept", "Add"));
            Assert.Contains("IP already in list!", twice.Body);
            Match remove = Regex.Match(added.Body, "name=\"([^\"]*imgRemove)\"");
            Assert.True(remove.Success);

            // An image button posts its click as name.x and name.y coordinates, so sending both
            // fields imitates a click; the value 1 is only a coordinate.
            browser.Post(Listener("chkbxNoAuth", "on", remove.Groups[1].Value + ".x", "1", remove.Groups[1].Value + ".y", "1"));
            WebResult saved = browser.Post(Listener("chkbxNoAuth", "on", "btnSave", "Save"));

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            XElement list = XDocument.Load(_web.ProxyConfigXml).Root.Element("IPsThatWillNotBeAuthenticated");
            // Only the second address remains, so the removal hit the first row and the refused
            // duplicate added nothing.
            Assert.Equal(new[] { "10.0.0.8" }, list.Elements().Select(e => e.Value).ToArray());
        }

        /// <summary>The chained proxy's Test button asks the proxy at the typed address (here a listener answering 200).</summary>
        [Fact]
        public void ChainedProxyTestAsksTheTypedProxy()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint for the form.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Task answered = Task.Run(() =>
            {
                using (TcpClient client = proxy.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Reads only the request line, not the headers, then answers 200 with no body
                    // and closes by disposing the client.
                    new StreamReader(stream).ReadLine();
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                }
            });
            Browser browser = new Browser(_web.Host);
            browser.Open("ProxySettings.aspx");
            browser.Post(Listener("chkbxNoAuth", "on", "chkChainedProxy", "on"), "chkChainedProxy");

            WebResult tested = browser.Post(Listener("chkbxNoAuth", "on", "chkChainedProxy", "on", "txtChainedAddress", "127.0.0.1",
                "txtChainedPort", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString(), "btnTestChaining", "Test"));

            // The accept task finishing within ten seconds proves the page connected to the typed
            // address and port.
            Assert.True(answered.Wait(10000));
            proxy.Stop();
            Assert.Contains("DisplayMBPC('Proxy Chaining is working correctly!');", tested.Body);
        }

        [Fact]
        public void ChainedProxyOnThisMachineIsRefused()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("ProxySettings.aspx");
            browser.Post(Listener("chkbxNoAuth", "on", "chkChainedProxy", "on"), "chkChainedProxy");
            string before = File.ReadAllText(_web.ProxyConfigXml);

            // Loopback on port 8080 is refused as the local proxy's own address; comparing the
            // whole file afterwards shows no part of the save was written.
            WebResult refused = browser.Post(Listener("chkbxNoAuth", "on", "chkChainedProxy", "on", "txtChainedAddress", "127.0.0.1", "txtChainedPort", "8080", "btnSave", "Save"));

            Assert.Contains("Chained Proxy Address cannot be set to the Local Proxy Address", refused.Body);
            Assert.Equal(before, File.ReadAllText(_web.ProxyConfigXml));
        }

        [Fact]
        public void CertificateIsCreatedAndExported()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("ProxySettings.aspx");
            // Moves to the tab with the HTTPS scanning fields that the next posts fill.
            browser.Post(Listener("chkbxNoAuth", "on"), "tabMain", "2");
            // Expiry is one year from today in ISO date form; the exported certificate's NotAfter
            // date is checked against the same day.
            string expires = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");

            WebResult created = browser.Post(new Dictionary<string, string>
            {
                { "chkbxHTTPSScanning", "on" }, { "CertSource", "rdbtnCreateCert" }, { "txtNewCertName", "Settings Test CA" },
                { "dtCertExpiration", expires }, { "btnUploadCert", "OK" },
            });

            Assert.Contains("<b>Name:</b> Settings Test CA", created.Body);
            Assert.Contains("DisplayAB('This page has unsaved settings');", created.Body);

            WebResult exported = browser.Post(new Dictionary<string, string>
            {
                { "chkbxHTTPSScanning", "on" }, { "ExportType", "rdbtnCert" }, { "CertSource", "rdbtnCreateCert" }, { "btnExportCert", "Export" },
            });

            // With ExportType rdbtnCert the response bytes are the certificate alone, so it loads
            // without a password and carries no private key.
            X509Certificate2 certificate = new X509Certificate2(exported.Bytes);
            Assert.Contains("Settings Test CA", certificate.Subject);
            Assert.False(certificate.HasPrivateKey);
            Assert.Equal(DateTime.Today.AddYears(1), certificate.NotAfter.Date);
        }

        private static string Button(WebResult page, string text)
        {
            // Finds the submit input by its exact value and returns its name, so each wizard post
            // uses the name from the page it answers. text goes into the pattern unescaped, so it
            // must hold no regex metacharacters; "Next" and "Finish" hold none.
            Match m = Regex.Match(page.Body, "<input type=\"submit\" name=\"([^\"]*)\" value=\"" + text + "\"");
            Assert.True(m.Success, "no " + text + " button");
            return m.Groups[1].Value;
        }

        /// <summary>
        /// The wizard creates a certificate in the session; its last step has Proxy Settings save it (the page's
        /// AJAX request "SaveFromWizard"). A failed XML write then reports the error and saves nothing else.
        /// </summary>
        [Fact]
        public void WizardCertificateIsSavedByProxySettings()
        {
            Browser settings = new Browser(_web.Host);
            settings.Open("ProxySettings.aspx");
            // The wizard browser reuses the settings browser's cookie, so both share one session;
            // that is how the certificate made in the wizard reaches the later Proxy Settings
            // save.
            Browser wizard = new Browser(_web.Host, settings.Cookie);
            WebResult step = wizard.Open("CertificateWizard.aspx");
            step = wizard.Post(new Dictionary<string, string> { { Button(step, "Next"), "Next" } });
            step = wizard.Post(new Dictionary<string, string> { { "Wizard1$Step2Ctrl$chkShowScanningWarning", "on" }, { Button(step, "Next"), "Next" } });
            Assert.Contains("Wizard1$Step3Ctrl$txtNewCertName", step.Body);
            WebResult empty = wizard.Post(new Dictionary<string, string> { { "Wizard1$Step3Ctrl$CertSource", "rdbtnCreateCert" }, { "Wizard1$Step3Ctrl$txtNewCertName", "" }, { Button(step, "Next"), "Next" } });
            Assert.Contains("Error: The certificate name cannot be left empty!", empty.Body);
            // The refused empty name re-rendered step 3, so this post takes its Next button name
            // from that page rather than from the earlier one.
            step = wizard.Post(new Dictionary<string, string>
            {
                { "Wizard1$Step3Ctrl$CertSource", "rdbtnCreateCert" }, { "Wizard1$Step3Ctrl$txtNewCertName", "Wizard CA" },
                { "Wizard1$Step3Ctrl$dtCertExpiration", DateTime.Today.AddYears(2).ToString("yyyy-MM-dd") }, { Button(empty, "Next"), "Next" },
            });
            step = wizard.Post(new Dictionary<string, string> { { "Wizard1$Step4Ctrl$chkRevocationCheck", "on" }, { Button(step, "Next"), "Next" } });
            WebResult done = wizard.Post(new Dictionary<string, string> { { Button(step, "Finish"), "Finish" } });
            Assert.Contains("window.parent['RadAjaxManager'].ajaxRequest('SaveFromWizard');", done.Body);
            int changes = _web.ConfigChangedLog().Length;

            // Posts what the finished wizard asks the parent page to send: the "SaveFromWizard"
            // request to RadAjaxManager.
            WebResult saved = settings.Post(Listener("chkbxNoAuth", "on"), "RadAjaxManager", "SaveFromWizard");

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Equal("true", Setting("EnableHTTPSInspection"));
            Assert.Equal("true", Setting("CheckForCertificateRevocation"));
            Assert.Contains("Wizard CA", new X509Certificate2(Convert.FromBase64String(Setting("RawCACertificate"))).Subject);
            Assert.Equal("Enabled", _web.Option("HTTPS_Scanning"));
            Assert.True(_web.ConfigChangedLog().Length > changes);

            // the same save while the XML file cannot be written
            changes = _web.ConfigChangedLog().Length;
            WebResult failed;
            // The stream is held open with FileShare.Read, which admits readers but no writer, so
            // the page's XML write fails for the length of this one post.
            using (new FileStream(_web.ProxyConfigXml, FileMode.Open, FileAccess.Read, FileShare.Read))
                failed = settings.Post(Listener("chkbxNoAuth", "on"), "RadAjaxManager", "SaveFromWizard");

            Assert.Contains("DisplayWB('Error updating configuration!');", failed.Body);
            Assert.DoesNotContain("Settings Saved", failed.Body);
            // An unchanged log length shows the engine was not told when the write failed.
            Assert.Equal(changes, _web.ConfigChangedLog().Length);
        }
    }
}
