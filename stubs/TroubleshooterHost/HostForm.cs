// Example host for the troubleshooter modules (015 xml2gui, 008 productInfo). It stands in for the
// product's troubleshooter program, which is not in the repository, and does that host's part only:
// it shows xml2gui.Form1 built from the layout file, answers its Process* events and, once the
// answers are saved, runs productInfo's collection with a progress bar and a text box, then closes.
namespace TroubleshooterHost
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using productInfo;
	using xml2gui;

	public class HostForm : Form {
		public Form1 panel;
		public ProgressBar pB;
		public TextBox pBT;
		public string productRootPath;
		public string supportFolder;
		// Exit code: 0 collected, 1 failed, 2 cancelled, 3 back from the first page.
		public int result = 1;

		public HostForm(string productRootPath, string supportFolder, string uiconfig) {
			this.productRootPath = productRootPath;
			this.supportFolder = supportFolder;
			this.Text = "Troubleshooter";
			this.ClientSize = new Size(520, 400);
			Directory.CreateDirectory(Path.Combine(productRootPath, supportFolder));
			int hr;
			panel = new Form1(ClientSize.Width, ClientSize.Height, uiconfig, "uimoduleresults.xml", supportFolder, out hr, productRootPath);
			if (hr != 0) {
				Console.Error.WriteLine("Layout file could not be loaded: " + uiconfig);
				this.Load += delegate { Close(); };
				return;
			}
			panel.ProcessReady += new EventHandler(panel_ProcessReady);
			panel.ProcessFailed += delegate { Finish(1); };
			panel.ProcessCancelled += delegate { Finish(2); };
			panel.ProcessBack += delegate { Finish(3); };
			this.Controls.Add(panel);
		}

		private void Finish(int code) {
			result = code;
			Close();
		}

		private void panel_ProcessReady(object sender, EventArgs e) {
			this.Controls.Remove(panel);
			pB = new ProgressBar();
			pB.Location = new Point(10, 10);
			pB.Size = new Size(ClientSize.Width - 20, 20);
			pBT = new TextBox();
			pBT.Multiline = true;
			pBT.ReadOnly = true;
			pBT.Location = new Point(10, 40);
			pBT.Size = new Size(ClientSize.Width - 20, ClientSize.Height - 50);
			this.Controls.Add(pB);
			this.Controls.Add(pBT);
			MainClass mc = new MainClass(supportFolder, productRootPath, ref pB, ref pBT);
			this.Refresh();
			Finish(mc.processProductInfoCollection() ? 0 : 1);
		}

		/// <summary>
		/// TroubleshooterHost.exe [productRootPath [supportFolder [layout file]]]: the product root
		/// defaults to the current folder, the support folder to "Support", the layout to the
		/// uiconfig.xml beside the exe.
		/// </summary>
		[STAThread]
		public static int Main(string[] args) {
			string root = args.Length > 0 ? Path.GetFullPath(args[0]) : Environment.CurrentDirectory;
			string support = args.Length > 1 ? args[1] : "Support";
			string layout = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uiconfig.xml");
			HostForm form = new HostForm(root, support, layout);
			Application.Run(form);
			Console.WriteLine("Troubleshooter finished: " + form.result);
			return form.result;
		}
	}
}
