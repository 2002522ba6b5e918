/*
 * Gathers diagnostic data about a product installation into a support folder under the product
 * root, and records each step's outcome in an XML report. processProductInfoCollection drives the
 * run. It starts command-line tools through callCommandLine, runs MSInfo32 through
 * generateAndCopyMSINFO32, and copies files through copyFiles and FileCopy. Each helper returns an
 * XML fragment or a success flag, which the driver appends to one string and writes out as
 * pimoduleresults.xml. After each step the shared ProgressBar advances, and the TextBox is redrawn
 * from getProductDetailsToRetrieve.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace productInfo
{
	
	public class MainClass
	{
		/// <summary>
		/// Created for each MSInfo32 run and used only by the waits in generateAndCopyMSINFO32.
		/// </summary>
		private FileSystemWatcher fsw;
		public bool nfoProcessExited =false;
		public Process nfoProcess;
		public String supportFolder;
		public String productRootPath;
		/// <summary>
		/// Null until processProductInfoCollection sets it, so getProductID returns null before a
		/// run.
		/// </summary>
		public String productID;
		
		public ProgressBar pB;
		public TextBox pBT;
		/// <summary>
		/// pB must be assigned before the status text is built, because getProductDetailsToRetrieve
		/// reads pB.Value and sets its Maximum; that call needs neither path field, so they can be
		/// set afterwards.
		/// </summary>
		public MainClass(String supportFolder,String productRootPath, ref ProgressBar pB, ref TextBox pBT)
		{
			this.pB = pB;
			this.pBT = pBT;
			pBT.Text = getProductDetailsToRetrieve();
			this.supportFolder=supportFolder;
			this.productRootPath=productRootPath;
		}
		public String getProductID()
		{
			return productID;
		}
		/// <summary>
		/// Step n, counting from 0, is marked ready when pB.Value exceeds n, so the bar's value is
		/// the number of finished steps. Example: a value of 2 marks the listing and IP lines ready
		/// but not the GAC line.
		/// </summary>
		public String getProductDetailsToRetrieve()
		{
			String lValue="";
			lValue+="> Product directory listing ";
			if(pB.Value>0)
				lValue+=" (ready) ";
			lValue +="\r\n > IP Configuration ";
			if(pB.Value>1)
				lValue+=" (ready) ";
			lValue +="\r\n > Global Assembly Cache Listing ";
			if(pB.Value>2)
				lValue+=" (ready) ";
			lValue +="\r\n > MSInfo32 ( May take a few minutes.)";
			if(pB.Value>3)
				lValue+=" (ready) ";
			lValue +="\r\n > Copying important debug logs ";
			if(pB.Value>4)
				lValue+=" (ready) ";
			lValue +="\r\n > Copying important config files ";
			if(pB.Value>5)
				lValue+=" (ready) ";
			
			pB.Maximum=6;
			return lValue;
		}
		
		public String getProductKey()
		{
			return "key";
		}
		/// <summary>
		/// Returns true once the process has started and, when a filename is given, once its output
		/// is saved; the exit code is not checked. Any exception, such as an unknown command or a
		/// null path, gives false.
		/// </summary>
		public bool callCommandLine(String command, String arguments, String filename, String path)
		{	
			String returnValue="";
			try{
				Process process = new Process();
				process.StartInfo.CreateNoWindow = true;
				if(path.Length >0)
					process.StartInfo.WorkingDirectory = path;
				process.StartInfo.FileName = command;
				process.StartInfo.Arguments = arguments;
				// Redirecting output requires UseShellExecute off. ReadToEnd blocks until the tool
				// closes its output, and the text then replaces filename in the support folder.
				// Without a filename the process keeps running and Close only releases the handle.
				if(filename.Length >0)
				{
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
				
					process.Start();
					returnValue = process.StandardOutput.ReadToEnd();

					using (StreamWriter streamWriter = File.CreateText(productRootPath +"\\" + supportFolder  +"//" + filename))
					{
						streamWriter.Write(returnValue);
					}				
				}
				else
					process.Start();
				process.Close();
			}catch(Exception exc){return false;}
			
			return true;
		}
		/// <summary>
		/// Copies s to d, overwriting when over is true, and reports the result as a file element
		/// naming the source; any exception becomes a Failed entry instead of propagating.
		/// </summary>
		public String FileCopy(String s, String d, bool over)
		{
			String rv="";
			try{
				File.Copy(s,d,over);
				rv = "<file>" +s + " Copied </file>";
			}
			catch(Exception exc)
			{
				rv="<file>" + s +" Failed </file>";
			}
			return rv;
		}
		/// <summary>
		/// Runs msinfo32 with /nfo in the support folder and treats the run as done once the folder
		/// reports a change of any kind, followed by a Changed event.
		/// </summary>
		public String generateAndCopyMSINFO32()
		{
			String returnValue= "";
			
			String buildProcess = Environment.GetEnvironmentVariable("programfiles") + "\\Common Files\\Microsoft Shared\\MSInfo\\msinfo32";
			String buildParams="/nfo torlaren.nfo";
			String buildFinalName=productRootPath +"\\" + supportFolder;
			
			bool success = true;
			int buildExit=0;
			try{
				// The watcher is created before the process starts so the output file's first
				// events are not missed; its constructor throws if the support folder does not
				// exist, which leads to the failure branch.
				fsw = new FileSystemWatcher(buildFinalName);
				fsw.IncludeSubdirectories=true;
			
				nfoProcess = new Process();
				nfoProcess.StartInfo.CreateNoWindow = true;
				nfoProcess.StartInfo.WorkingDirectory = buildFinalName;
				nfoProcess.StartInfo.FileName = buildProcess;
				nfoProcess.StartInfo.Arguments = buildParams;
	
				nfoProcess.Start();
			
				// WaitForChanged without a timeout blocks the calling thread until each event
				// arrives; success does not depend on msinfo32 exiting.
				fsw.WaitForChanged(WatcherChangeTypes.All);
				fsw.WaitForChanged(WatcherChangeTypes.Changed);
			
			}catch(Exception exc){
				success=false;
				buildFinalName=System.Security.SecurityElement.Escape(exc.ToString());
			}
			if(success)
			{
				returnValue+="<item>";
				returnValue+="<name>MSINFO</name>";
				returnValue+="<value>Successfully created in " + buildFinalName + "</value>";
				returnValue+="</item>";
			}
			else
			{
				returnValue+="<item>";
				returnValue+="<name>MSINFO</name>";
				// buildExit is always 0 here, and on failure buildFinalName holds the escaped
				// exception text rather than a path.
				returnValue+="<value>Failed to create in " + buildExit + " " + buildFinalName + "</value>";
				returnValue+="</item>";
			}
			return returnValue;
		}
		/// <summary>
		/// Fills four report sections, each in its own try. A failure, such as a missing DebugLogs
		/// folder, ends only that section with a failure entry, after any files it already copied.
		/// </summary>
		public String copyFiles(ref ProgressBar pB)
		{
			String returnValue="";
			
			returnValue+="<configFiles>";
			try
			{
				// Creating config\ASPNET also creates config, which is where the *.txt files at
				// the top level of the product root are copied.
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\config\\ASPNET");
				string[] configFiles = Directory.GetFiles(productRootPath + "\\", "*.txt");
				
				for(int i=0;i<configFiles.Length;i++)
				{

					int opt = configFiles[i].LastIndexOfAny(new char[] {'\\', '/'});
					// The name starts after the last separator (Mono lists it after a '/'). The substring
					// keeps that separator, so the destination path gets a doubled one, which is accepted.
					String fileonly=configFiles[i].Substring(opt,configFiles[i].Length-opt);
					returnValue+=FileCopy(configFiles[i], productRootPath +"\\" + supportFolder + "\\config\\" + fileonly , true);
				}
			}catch(Exception exception){returnValue+="<file>File copying failed</file>";}
			returnValue+="</configFiles>";
			
			returnValue+="<debugFiles>";
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" +supportFolder + "\\debug");
				// GetFiles lists only the folder's top level, so subfolders are not copied.
				string[] logFiles = Directory.GetFiles(productRootPath + "\\DebugLogs");
				for(int i=0;i<logFiles.Length;i++)
				{
					int opt = logFiles[i].LastIndexOfAny(new char[] {'\\', '/'});
					String fileonly=logFiles[i].Substring(opt,logFiles[i].Length-opt);
					returnValue+=FileCopy(logFiles[i], productRootPath +"\\" + supportFolder + "\\debug\\" + fileonly , true);
				}
			}catch(Exception exception){returnValue+="<file>File copying failed</file>";}			
			returnValue+="</debugFiles>";

			returnValue+="<settingsFiles>";
			try
			{
				Directory.CreateDirectory(productRootPath +"\\" + supportFolder + "\\settings");
				string[] settingsFiles = Directory.GetFiles(productRootPath + "\\Settings");
				for(int i=0;i<settingsFiles.Length;i++)
				{
					int opt = settingsFiles[i].LastIndexOfAny(new char[] {'\\', '/'});
					String fileonly=settingsFiles[i].Substring(opt,settingsFiles[i].Length-opt);
					returnValue+=FileCopy(settingsFiles[i], productRootPath +"\\" + supportFolder + "\\settings\\" + fileonly , true);
				}
			}catch(Exception exception){returnValue+="<file>File copying failed</file>";}			
			returnValue+="</settingsFiles>";
			
			returnValue+="<InstallationFiles>";
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\installation");
				// A missing ma2.log yields a Failed entry from FileCopy rather than reaching the
				// catch below.
				returnValue+=FileCopy(Environment.GetEnvironmentVariable("temp") + "\\ma2.log", productRootPath +"\\" + supportFolder + "\\installation\\ma2.log" , true);
			}catch(Exception exception){returnValue+="<file>Copying " + Environment.GetEnvironmentVariable("temp") +"\\ma2.log"  +" failed</file>";}	
			returnValue+="</InstallationFiles>";
			
			
			return returnValue;
		}
		
		/// <summary>
		/// Runs the steps in a fixed order, each followed by a progress update. Step failures are
		/// recorded in the report, and false is returned only when the report cannot be written.
		/// </summary>
		public bool processProductInfoCollection()
		{
			productID = "MailSecurity";
			
			pB.Minimum=0;
			pB.Value=0;
			
			String returnValue = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" + "  <productInfo>";

			returnValue +="<information>";
			String key=getProductKey();
			returnValue +="<item>";
			returnValue +="<name>Product</name>";
			returnValue +="<value>" + productID + "</value>";
			returnValue +="</item>";
			// No filename is passed, so callCommandLine does not redirect; cmd's own > writes
			// dirlist.txt, and true means only that cmd started, possibly before the listing
			// finished.
			if(callCommandLine("cmd","/s /c dir \"" + productRootPath +"\" /s > \"" + productRootPath + "\\" + supportFolder + "\\dirlist.txt\"","",""))
			{
				returnValue +="<item>";
				returnValue +="<name>Product Root Directory Listing</name>";
				returnValue +="<value>" + productRootPath +"</value>";
				returnValue +="</item>";
			}
			else
			{	
				returnValue +="<item>";
				returnValue +="<name>Product Root Directory Listing</name>";
				returnValue +="<value>FAILED</value>";
				returnValue +="</item>";
			}
			pB.Value+=1;
			pBT.Text = getProductDetailsToRetrieve();
			
			if(callCommandLine("ipconfig","/all","ipconfig.txt",""))
			{
				returnValue +="<item>";
				returnValue +="<name>IPConfig check</name>";
				returnValue +="<value>Successful</value>";
				returnValue +="</item>";
			}
			else
			{
				returnValue +="<item>";
				returnValue +="<name>IPConfig check</name>";
				returnValue +="<value>Failed</value>";
				returnValue +="</item>";
			}
			pB.Value+=1;
			pBT.Text = getProductDetailsToRetrieve();
			
			if(callCommandLine("gacutil","/l","gacutil.txt",""))
			{
				returnValue +="<item>";
				returnValue +="<name>Global Assembly Cache Contents</name>";
				returnValue +="<value>Successful</value>";
				returnValue +="</item>";
			}
			else
			{
				returnValue +="<item>";
				returnValue +="<name>Global Assembly Cache Contents</name>";
				returnValue +="<value>Failed</value>";
				returnValue +="</item>";
			}
			pB.Value+=1;
			pBT.Text = getProductDetailsToRetrieve();
			
			returnValue+=generateAndCopyMSINFO32();
			pB.Value+=1;
			pBT.Text = getProductDetailsToRetrieve();
			returnValue +="</information>";
			returnValue +="<files>";
			returnValue+=copyFiles(ref pB);
			returnValue +="</files>";
		
			// The copy step covers the last two status lines, so the value goes from 4 to 6,
			// reaching the Maximum of 6 and marking every line ready.
			pB.Value+=1;
			pB.Value+=1;
			pBT.Text = getProductDetailsToRetrieve();
			returnValue +="</productInfo>";
			try{
				// CreateText overwrites any earlier report and writes UTF-8, matching the declared
				// encoding.
				using (StreamWriter streamWriter = File.CreateText(productRootPath +"\\" + supportFolder +"//pimoduleresults.xml"))
				{
					streamWriter.Write(returnValue);
				}
			}catch(Exception e){returnValue=e.ToString();return false;}
				
			return true;
		}
		
		/// <summary>
		/// Matches the FileSystemEventHandler signature and, when called, only sets
		/// nfoProcessExited.
		/// </summary>
		private void fsw_Changed(object sender, FileSystemEventArgs e)
		{
			nfoProcessExited=true;
		}
	}
}
