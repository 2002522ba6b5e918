/*
 * Drives the troubleshooter panel as a user would. Each test gets a new temporary root with a
 * Support folder, shows the panel in a form, fills fields and clicks its buttons. It then checks
 * the page the panel stays on, the events it raises, and the XML answers and copied files it
 * leaves under Support. Warnings from failed page checks are modal boxes, closed by a timer while
 * the click runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TroubleshooterHost;
using Xunit;
using xml2gui;

namespace Troubleshooter.Tests
{
    [Collection("display")]
    public class TroubleshooterTests : IDisposable
    {
        private static readonly string Layout = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uiconfig.xml");
        /// <summary>
        /// A new instance, and so a new folder, for every test; Dispose deletes the folder with all
        /// it holds.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid().ToString("N"));

        public TroubleshooterTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Support"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Single throws unless exactly one control of that name lies anywhere below the
            // parent, so a renamed or doubled field fails the test.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Shows the panel in a form, as a host does, so that its buttons can be clicked.</summary>
        private Form1 ShowPanel(string layout, out Form host)
        {
            int hr;
            Form1 panel = new Form1(500, 400, layout, "uimoduleresults.xml", "Support", out hr, root);
            // 0 means the layout loaded; a broken or missing one gives -1, as the last test
            // checks.
            Assert.Equal(0, hr);
            host = new Form();
            host.ClientSize = new System.Drawing.Size(500, 400);
            host.Controls.Add(panel);
            host.Show();
            return panel;
        }

        /// <summary>Runs the action, closing the warning box that a failed page check shows; asserts it showed.</summary>
        private static void DismissingWarning(Action action)
        {
            bool warned = false;
            // A WinForms timer ticks on the UI thread, and the modal box's own message loop keeps
            // those ticks running, so the box is found and closed while action still waits on it.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // ToList copies the open forms first, since closing one changes
                // Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name == "MessageBoxForm") { warned = true; f.Close(); }
            };
            timer.Start();
            action();
            timer.Stop();
            Assert.True(warned);
        }

        [Fact]
        public void HostSavesTheAnswersThenCollectsProductInfo()
        {
            // Three files in three folders; the end of the test expects each one copied into
            // config, debug and settings under Support and listed as Copied.
            Directory.CreateDirectory(Path.Combine(root, "DebugLogs"));
            Directory.CreateDirectory(Path.Combine(root, "Settings"));
            File.WriteAllText(Path.Combine(root, "readme.txt"), "r");
            File.WriteAllText(Path.Combine(root, "DebugLogs", "service.log"), "l");
            File.WriteAllText(Path.Combine(root, "Settings", "proxy.xml"), "s");

            HostForm host = new HostForm(root, "Support", Layout);
            host.Show();
            Find<TextBox>(host.panel, "ContactName").Text = "Jörg Müller";
            host.panel.nextButton.PerformClick();
            Assert.Equal(1, host.panel.myTab.SelectedIndex);
            // The second page's choices are radio buttons inside one Panel; checking the one
            // labelled Reports gives ProblemArea its value.
            host.panel.myTab.TabPages[1].Controls.OfType<Panel>().Single().Controls.Cast<RadioButton>().Single(r => r.Text == "Reports").Checked = true;
            // The <, > and & check that the text survives being written to XML and read back.
            Find<TextBox>(host.panel, "Description").Text = "Straße <blocked> & slow";
            host.panel.nextButton.PerformClick();

            Assert.Equal(0, host.result);
            // After the last page the host form records 0 and closes itself.
            Assert.True(host.IsDisposed);
            string support = Path.Combine(root, "Support");
            XmlDocument answers = new XmlDocument();
            answers.Load(Path.Combine(support, "uimoduleresults.xml"));
            // Null when no item of that name exists, so a missing answer fails the equality checks
            // below instead of throwing.
            Func<string, string> value = name => answers.SelectSingleNode("//item[name='" + name + "']/value")?.InnerText;
            Assert.Equal("Jörg Müller", value("ContactName"));
            // These are fields the test never touched: an empty e-mail, and AttachLogs saved as
            // true.
            Assert.Equal("", value("ContactEmail"));
            Assert.Equal("true", value("AttachLogs"));
            Assert.Equal("Reports", value("ProblemArea"));
            Assert.Equal("Straße <blocked> & slow", value("Description"));

            XmlDocument info = new XmlDocument();
            info.Load(Path.Combine(support, "pimoduleresults.xml"));
            Assert.Equal("MailSecurity", info.SelectSingleNode("//item[name='Product']/value").InnerText);
            // The product info step is expected to report these two checks as failed here.
            Assert.StartsWith("Failed", info.SelectSingleNode("//item[name='MSINFO']/value").InnerText);
            Assert.Equal("Failed", info.SelectSingleNode("//item[name='IPConfig check']/value").InnerText);
            Assert.Equal(3, info.SelectNodes("//files//file[contains(., 'Copied')]").Count);
            Assert.Equal("r", File.ReadAllText(Path.Combine(support, "config", "readme.txt")));
            Assert.Equal("l", File.ReadAllText(Path.Combine(support, "debug", "service.log")));
            Assert.Equal("s", File.ReadAllText(Path.Combine(support, "settings", "proxy.xml")));
        }

        [Fact]
        public void AnEmptyRequiredFieldKeepsThePage()
        {
            Form host;
            Form1 panel = ShowPanel(Layout, out host);
            bool ready = false;
            // ready stays false unless the answers are accepted and saved.
            panel.ProcessReady += delegate { ready = true; };

            DismissingWarning(() => panel.nextButton.PerformClick());
            // The empty required ContactName keeps the panel on page 0.
            Assert.Equal(0, panel.selectedIndex);

            // A click on the next tab is turned back the same way.
            DismissingWarning(() => panel.myTab.SelectedIndex = 1);
            Assert.Equal(0, panel.myTab.SelectedIndex);

            // The last page's required box is checked before the answers are saved.
            Find<TextBox>(panel, "ContactName").Text = "x";
            panel.nextButton.PerformClick();
            DismissingWarning(() => panel.nextButton.PerformClick());
            // The warning on the last page stops the save: no ProcessReady and no answers file.
            Assert.False(ready);
            Assert.False(File.Exists(Path.Combine(root, "Support", "uimoduleresults.xml")));
            host.Close();
        }

        [Fact]
        public void BackOnTheFirstPageAndCancelRaiseTheirEvents()
        {
            Form host;
            Form1 panel = ShowPanel(Layout, out host);
            int back = 0, cancelled = 0;
            panel.ProcessBack += delegate { back++; };
            panel.ProcessCancelled += delegate { cancelled++; };
            Find<TextBox>(panel, "ContactName").Text = "x";
            panel.nextButton.PerformClick();

            // Back from page 1 goes to page 0 without ProcessBack; the next Back, on page 0,
            // raises it once.
            panel.prevButton.PerformClick();
            Assert.Equal(0, panel.selectedIndex);
            Assert.Equal(0, back);
            panel.prevButton.PerformClick();
            Assert.Equal(1, back);
            panel.cancelButton.PerformClick();
            Assert.Equal(1, cancelled);
            host.Close();
        }

        [Fact]
        public void AOnePageLayoutCanBeSubmitted()
        {
            string layout = Path.Combine(root, "one.xml");
            File.WriteAllText(layout, "<pages><page><caption>Only</caption><checkbox><name>Agree</name><text>Agree</text>"
                + "<x>1</x><y>1</y><w>100</w><h>20</h><checked>0</checked></checkbox></page></pages>");
            Form host;
            Form1 panel = ShowPanel(layout, out host);
            int ready = 0;
            panel.ProcessReady += delegate { ready++; };
            // With one page, Next submits at once: ProcessReady is raised once and the unchecked
            // box is saved as false.
            panel.nextButton.PerformClick();
            Assert.Equal(1, ready);
            XmlDocument answers = new XmlDocument();
            answers.Load(Path.Combine(root, "Support", "uimoduleresults.xml"));
            Assert.Equal("false", answers.SelectSingleNode("//item[name='Agree']/value").InnerText);
            host.Close();
        }

        [Fact]
        public void AWriteFailureRaisesOnlyProcessFailed()
        {
            Form host;
            Form1 panel = ShowPanel(Layout, out host);
            int ready = 0, failed = 0;
            panel.ProcessReady += delegate { ready++; };
            panel.ProcessFailed += delegate { failed++; };
            // The empty Support folder is removed so that writing the answers fails when the last
            // page is submitted.
            Directory.Delete(Path.Combine(root, "Support"));
            Find<TextBox>(panel, "ContactName").Text = "x";
            panel.nextButton.PerformClick();
            Find<TextBox>(panel, "Description").Text = "y";
            panel.nextButton.PerformClick();
            Assert.Equal(1, failed);
            Assert.Equal(0, ready);
            host.Close();
        }

        [Fact]
        public void ABrokenOrMissingLayoutGivesMinusOne()
        {
            string layout = Path.Combine(root, "bad.xml");
            // An x of ten is not a number; a missing layout file below fails the same way.
            File.WriteAllText(layout, "<pages><page><caption>P</caption><textfield><name>A</name><text>A</text>"
                + "<x>ten</x></textfield></page></pages>");
            int hr;
            new Form1(500, 400, layout, "r.xml", "Support", out hr, root);
            Assert.Equal(-1, hr);
            new Form1(500, 400, Path.Combine(root, "none.xml"), "r.xml", "Support", out hr, root);
            Assert.Equal(-1, hr);
        }
    }
}
