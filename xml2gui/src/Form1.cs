/*
 * Builds a multi-page wizard at run time from an XML layout file and writes the user's answers to
 * a results XML file. The constructor lays out fixed Back, Next and Cancel buttons around a tab
 * control. initFromXML then turns each page element into a tab holding text boxes, labels, check
 * boxes and radio-button panels. selectedIndex and numPages are shared by the click handlers and
 * the tab-change handler, and a forward move is allowed only when checkPaneContents finds every
 * required text box on the current tab filled. On the last tab Next calls submit, which serialises
 * every tab and raises ProcessReady or ProcessFailed; Back on the first tab raises ProcessBack and
 * Cancel raises ProcessCancelled.
 */
namespace xml2gui
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;

	/// <summary>
	/// Is a Panel, so a host places it in its own window and follows the flow through the four
	/// Process events.
	/// </summary>
	public class Form1 : System.Windows.Forms.Panel {
			
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Folder name joined between productRootPath and uimoduleresults to form the path of the
		/// results file in submit.
		/// </summary>
		public string supportFolder;
		public System.Windows.Forms.Button nextButton;
		public System.Windows.Forms.Button prevButton;
		public System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Holds one TabPage per page element, in the order the page elements appear in the layout
		/// file.
		/// </summary>
		public System.Windows.Forms.TabControl myTab;
		/// <summary>
		/// Index of the tab the wizard treats as current; the handlers keep it in step with
		/// myTab.SelectedIndex, and checkPaneContents validates the tab at this index.
		/// </summary>
		public int selectedIndex = 0;
		/// <summary>
		/// Count of page elements loaded; Next submits instead of advancing when selectedIndex
		/// equals numPages - 1.
		/// </summary>
		public int numPages = 0;
		/// <summary>
		/// Path of the XML layout file read by initFromXML.
		/// </summary>
		public string uiconfig;
		/// <summary>
		/// File name of the results document that submit writes.
		/// </summary>
		public string uimoduleresults;
		public string productRootPath;		
		
		/// <summary>
		/// Raised after submit has written the results file.
		/// </summary>
		public event EventHandler ProcessReady ;		
		/// <summary>
		/// Raised when the layout file cannot be loaded or the results file cannot be written.
		/// </summary>
		public event EventHandler ProcessFailed ;
		public event EventHandler ProcessCancelled ;
		public event EventHandler ProcessBack ;


		/// <summary>
		/// Each On method raises its event only when at least one handler is attached, so raising
		/// with no subscribers does nothing.
		/// </summary>
		protected virtual void OnProcessReady( EventArgs e ) {
			if( ProcessReady != null ) {
					ProcessReady( this, e );
			}
		}

		protected virtual void OnProcessFailed( EventArgs e ) {
			if( ProcessFailed != null ) {
					ProcessFailed( this, e );
			}
		}

		protected virtual void OnProcessCancelled( EventArgs e ) {
			if( ProcessCancelled != null ) {
					ProcessCancelled( this, e );
			}
		}		

		protected virtual void OnProcessBack( EventArgs e ) {
			if( ProcessBack != null ) {
					ProcessBack( this, e );
			}
		}			

		/// <summary>
		/// w and h size the panel and place the buttons. hr receives 0 when the layout loaded and
		/// -1 when it did not, so callers must check it because a failed load does not throw.
		/// </summary>
		public Form1(
			int w, 
			int h, 
			string uiconfig, 
			string uimoduleresults,
			string supportFolder,
			out int hr, 
			string productRootPath
		) {
			this.productRootPath = productRootPath;
			this.supportFolder = supportFolder;
			this.uiconfig = uiconfig;
			this.uimoduleresults = uimoduleresults;
			// The buttons and the tab control must exist before initFromXML runs, because it adds
			// tabs to myTab and may disable prevButton.
			InitializeComponent(w, h);  
			hr = 0;
			hr = initFromXML();		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing )	{
				if(components != null)
					{
						components.Dispose();
					}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Returns 0 on success and -1 on any failure. A failure while parsing a single control
		/// returns -1 without raising ProcessFailed and leaves the tabs already added in place.
		/// Only a failure outside those inner blocks, such as an unreadable file, raises
		/// ProcessFailed.
		/// </summary>
		public int initFromXML() {
			try{
				XmlTextReader reader = new XmlTextReader(uiconfig);
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched; ValidationType.None parses the file without checking it against a
				// schema.
				reader.XmlResolver = null;
				XmlValidatingReader valReader = new XmlValidatingReader(reader);
				valReader.XmlResolver = null;
				valReader.ValidationType = ValidationType.None;
				valReader.EntityHandling = EntityHandling.ExpandEntities;
				XmlDocument doc = new XmlDocument();
				doc.Load(valReader);			
				numPages = 0;
				// Matches page elements at any depth. Every child of a page and of each control is
				// read by position, so element order in the file is the layout contract; the first
				// child of a page is its tab caption.
				foreach (XmlNode nodePage in doc.SelectNodes("//page")) {
						numPages++;
						string tabName = nodePage.ChildNodes[0].InnerText.ToString();
						TabPage tp = new TabPage(tabName);
						tp.AutoScroll = true;
						// textfield children in order are: name, label text, x, y, label width,
						// label height, box width, box height, required flag and multiline flag. A
						// missing child or a non-integer value throws and ends the whole load with
						// -1.
						foreach (XmlNode nodeTextField in nodePage.SelectNodes("textfield")) {
							try{
								string tbName = nodeTextField.ChildNodes[0].InnerText.ToString();
								string lbText = nodeTextField.ChildNodes[1].InnerText.ToString();
								int textLeftX = int.Parse(nodeTextField.ChildNodes[2].InnerText.ToString());
								int textLeftY = int.Parse(nodeTextField.ChildNodes[3].InnerText.ToString());							
								int labelWidth = int.Parse(nodeTextField.ChildNodes[4].InnerText.ToString());		
								int labelHeight = int.Parse(nodeTextField.ChildNodes[5].InnerText.ToString());		
								int tbWidth = int.Parse(nodeTextField.ChildNodes[6].InnerText.ToString());	
								int tbHeight = int.Parse(nodeTextField.ChildNodes[7].InnerText.ToString());	
								int isRequired = int.Parse(nodeTextField.ChildNodes[8].InnerText.ToString());	
								int isMultiLine = int.Parse(nodeTextField.ChildNodes[9].InnerText.ToString());			
								TextBox tb = new TextBox();						
								Label tlbl = new Label();
								Label reqStars = new Label();
								tlbl.Text = lbText;
								tlbl.Width = labelWidth;
								tlbl.Height = labelHeight;
								tlbl.Location = new Point(textLeftX, textLeftY);
								tb.Name = tbName;
								tb.Text = "";
								tb.Width = tbWidth;
								tb.Height = tbHeight;
								// Single-line boxes sit to the right of the label: a label at (10,
								// 20) with width 100 puts the box at (112, 20). Any nonzero flag
								// instead places a multiline box 2 pixels below the label.
								if(isMultiLine==0){
									tb.Location = new Point(textLeftX+labelWidth + 2, textLeftY);
									tb.ScrollBars = ScrollBars.None;
								} else {
									tb.Location = new Point(textLeftX, textLeftY+tlbl.Size.Height + 2);
									tb.Multiline = true;
									tb.ScrollBars = ScrollBars.Vertical;
								}
								// Only the value 1 marks a field required. The Tag text is what
								// checkPaneContents looks for, and the red star sits 2 pixels to
								// the right of the box.
								if(isRequired==1){
									reqStars.Visible=false;
									reqStars.ForeColor = Color.Red;
									reqStars.Text = "*";
									reqStars.Width = 10;
									reqStars.Height = 10;
									reqStars.Location = new Point(tb.Location.X + tb.Size.Width + 2,tb.Location.Y); 
									tb.Tag = "required item";	
									reqStars.Visible = true;
									tp.Controls.Add(reqStars);
								} else {
									// Every text box gets a non-null Tag, which checkPaneContents
									// relies on when it calls Tag.Equals.
									tb.Tag = "";
								}						
								tp.Controls.Add(tlbl);
								tp.Controls.Add(tb);
							} catch(Exception ){
								return -1;
							}								
						}

						// label children are text, x, y, width, height and a sixth child; a label
						// with fewer than six children fails the load.
						foreach (XmlNode nodeLabel in nodePage.SelectNodes("label")) {
							try{
								string lbText = nodeLabel.ChildNodes[0].InnerText.ToString();
								int textLeftX = int.Parse(nodeLabel.ChildNodes[1].InnerText.ToString());
								int textLeftY = int.Parse(nodeLabel.ChildNodes[2].InnerText.ToString());							
								int labelWidth = int.Parse(nodeLabel.ChildNodes[3].InnerText.ToString());		
								int labelHeight = int.Parse(nodeLabel.ChildNodes[4].InnerText.ToString());					
								string storeResult = nodeLabel.ChildNodes[5].InnerText.ToString();					
								Label tlbl = new Label();
								tlbl.Text = lbText;					
								// The caption also serves as the control name.
								tlbl.Name = lbText;					
								tlbl.Width = labelWidth;
								tlbl.Height = labelHeight;
								tlbl.Visible = true;
								tlbl.Location = new Point(textLeftX, textLeftY);
								tp.Controls.Add(tlbl);																								
							} catch(Exception){
								return -1;
							}								
						}
						// checkbox children are name, caption, x, y, width, height and a checked
						// flag, where only 1 starts the box checked.
						foreach (XmlNode nodeCheckBoxes in nodePage.SelectNodes("checkbox")) {
							try{
								string tbName = nodeCheckBoxes.ChildNodes[0].InnerText.ToString();
								string lbText = nodeCheckBoxes.ChildNodes[1].InnerText.ToString();
								int textLeftX = int.Parse(nodeCheckBoxes.ChildNodes[2].InnerText.ToString());
								int textLeftY = int.Parse(nodeCheckBoxes.ChildNodes[3].InnerText.ToString());							
								int tbWidth = int.Parse(nodeCheckBoxes.ChildNodes[4].InnerText.ToString());		
								int tbHeight = int.Parse(nodeCheckBoxes.ChildNodes[5].InnerText.ToString());			
								int isChecked = int.Parse(nodeCheckBoxes.ChildNodes[6].InnerText.ToString());			
								CheckBox cb = new CheckBox();						
								cb.Name = tbName;	
								cb.Text = lbText;
								cb.Width = tbWidth;
								cb.Height = tbHeight;
								cb.Location = new Point(textLeftX, textLeftY);
								if(isChecked==1)
									cb.Checked = true;
								else cb.Checked = false;
								tp.Controls.Add(cb);
							} catch (Exception ){
								return -1;
							}								
						}	

						// radiobuttons children are group name, two further values, caption, x, y,
						// label width, label height, panel width, row height and one more value,
						// followed by one child per option from index 10 onwards.
						foreach (XmlNode nodeRadio in nodePage.SelectNodes("radiobuttons")) {
							try{
								string tbName = nodeRadio.ChildNodes[0].InnerText.ToString();
								string lbTag = nodeRadio.ChildNodes[1].InnerText.ToString();
								string lbText = nodeRadio.ChildNodes[2].InnerText.ToString();
								int textLeftX = int.Parse(nodeRadio.ChildNodes[3].InnerText.ToString());
								int textLeftY = int.Parse(nodeRadio.ChildNodes[4].InnerText.ToString());
								int labelWidth = int.Parse(nodeRadio.ChildNodes[5].InnerText.ToString());
								int labelHeight = int.Parse(nodeRadio.ChildNodes[6].InnerText.ToString());
								int panelWidth = int.Parse(nodeRadio.ChildNodes[7].InnerText.ToString());							
								int panelCellHeight = int.Parse(nodeRadio.ChildNodes[8].InnerText.ToString());					
								int panelOption = int.Parse(nodeRadio.ChildNodes[9].InnerText.ToString());
								
								Label tlbl = new Label();

								tlbl.Text = lbText;
								tlbl.Location = new Point(textLeftX,textLeftY);
								tlbl.Size = new Size(labelWidth,labelHeight);
								tlbl.Visible = true;
								

								// The panel Tag holds the group name that submit writes as the
								// item name.
								Panel tp1 = new Panel();
								tp1.Tag = tbName;
								// The panel has one row per option: three options with a row
								// height of 20 give a panel 60 high, with buttons at y 0, 20 and
								// 40.
								tp1.Size = new Size(panelWidth,panelCellHeight * (nodeRadio.ChildNodes.Count - 10));
								tp1.Location = new Point(textLeftX,textLeftY + labelHeight + 2);
								tp1.BackColor = Color.White;
								int i = 0;
								for(i = 10;i<nodeRadio.ChildNodes.Count;i++)
								{
									RadioButton rdo = new RadioButton();
									rdo.Text = nodeRadio.ChildNodes[i].InnerText.ToString();
									rdo.Location = new Point(0,(i-10)*panelCellHeight);
									rdo.Size = new Size(panelWidth,panelCellHeight);
									rdo.Visible = true;	
									tp1.Controls.Add(rdo);
								}
								tp.Controls.Add(tp1);		
								tp.Controls.Add(tlbl);																							
							} catch(Exception ){
								return -1;
							}								
						}			
						// A page is added only after all its controls have parsed, so a page that
						// fails never appears as a tab.
						myTab.TabPages.Add(tp);
				}
				// With a single page there is no page to go back to; Next stays enabled and submits it.
				if (numPages == 1){
					prevButton.Enabled = false;
				}
			}
			catch (Exception) {
				OnProcessFailed( EventArgs.Empty );	
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Buttons are anchored to the bottom-right corner: for w 500 and h 400, Cancel sits at x
		/// 420, Next at 342 and Back at 262, all at y 376, and the tab control is 498 by 370.
		/// </summary>
		private void InitializeComponent(int w, int h)
		{
			this.Name = "Form2";
			this.Text = "Form2";
			this.Size = new Size(w, h);
			this.Height = h;
			this.Width = w;	
			
			nextButton = new Button();		
			nextButton.TabStop = false;
			nextButton.Text = "&Next >";
			nextButton.Width = 80;
			nextButton.Height = 24;
			nextButton.Size = new Size(80,24);			
			nextButton.Location = new Point(base.Width-158,base.Height-24);
			nextButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			nextButton.Click += new System.EventHandler(this.nextButton_Click);
			
			
			prevButton = new Button();			
			prevButton.TabStop = false;
			prevButton.Text = "< &Back";
			prevButton.Width = 80;
			prevButton.Height = 24;
			prevButton.Size = new Size(80,24);			
			prevButton.Location = new Point(base.Width-238,base.Height-24);
			prevButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			prevButton.Click += new System.EventHandler(this.prevButton_Click);

			
			cancelButton = new Button();			
			cancelButton.TabStop = false;
			cancelButton.Text = "&Cancel";
			cancelButton.Width = 80;
			cancelButton.Height = 24;
			cancelButton.Size = new Size(80,24);			
			cancelButton.Location = new Point(base.Width-(80),base.Height-24);
			cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;			
			cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			
			myTab = new TabControl();
			myTab.Location = new Point(1,1);
			myTab.Size = new Size(base.Width-2,base.Height-30);
			myTab.SelectedIndexChanged += new System.EventHandler(this.myTab_selectedIndexChanged);
			this.Controls.Add(nextButton);
			this.Controls.Add(prevButton);
			this.Controls.Add(cancelButton);
			this.Controls.Add(myTab);
		}

		/// <summary>
		/// On the first tab, Back leaves the wizard by raising ProcessBack. On later tabs it steps
		/// back one tab without validating the current one.
		/// </summary>
		private void prevButton_Click(object sender, System.EventArgs e) {
			if(this.selectedIndex>0){
				this.selectedIndex--;
				this.nextButton.Text="&Next >";
				// selectedIndex is updated first, so the tab-change handler sees equal indexes and
				// does not validate again.
				myTab.SelectedIndex = selectedIndex;
			} else if(this.selectedIndex==0){
				OnProcessBack(EventArgs.Empty);				
			}
		}

		/// <summary>
		/// Validation runs before any move. A valid page before the last advances one tab, a valid
		/// last page submits, and an invalid page stays put with a warning.
		/// </summary>
		private void nextButton_Click(object sender, System.EventArgs e) {
			bool checkStatus = this.checkPaneContents();
			if(this.selectedIndex<(this.numPages-1)  && checkStatus != false){
				this.selectedIndex++;
				if(this.selectedIndex==(this.numPages-1))
					this.nextButton.Text="&Next >";
				myTab.SelectedIndex = selectedIndex;
			} else if(this.selectedIndex==(this.numPages-1) && checkStatus != false) {
				this.submit();
			} else if(!(checkStatus)) {
				MessageBox.Show("Please Fill in all marked (*) items.", "Troubleshooter", MessageBoxButtons.OK, MessageBoxIcon.Warning);		
			} 
		}

		/// <summary>
		/// Checks only the tab at selectedIndex and returns false at the first required text box
		/// with empty text; a page with no required boxes always passes. The type is compared by
		/// its full name, so only plain TextBox controls are checked.
		/// </summary>
		public bool checkPaneContents(){
			bool returnVal = true;
			TabPage tp = (TabPage)myTab.TabPages[selectedIndex];
			foreach(Control ctrl in tp.Controls){
				Type ctrlType = ctrl.GetType();
				if(ctrlType.ToString().Equals("System.Windows.Forms.TextBox")){
						TextBox txt = (TextBox)ctrl;
						if (txt.Tag.Equals("required item") && txt.Text.Length==0){
							return false;
						}
				} 
			}
			return returnVal;
		}

		/// <summary>
		/// Also runs when the user clicks a tab header. A forward jump is allowed only if the
		/// current tab passes checkPaneContents; otherwise the selection is set back. Setting it
		/// back fires this handler again, and that second call takes the else branch and leaves
		/// selectedIndex unchanged. Backward moves are never checked.
		/// </summary>
		private void myTab_selectedIndexChanged(object sender, System.EventArgs e) {
			if(selectedIndex < myTab.SelectedIndex){
				if(checkPaneContents()){
					this.selectedIndex=myTab.SelectedIndex;
					if(this.selectedIndex==(this.numPages-1)){
						this.nextButton.Text="&Next >";
					}else
						this.nextButton.Text = "&Next >";
				} else { 
					myTab.SelectedIndex=this.selectedIndex;
					MessageBox.Show("Please Fill in all marked (*) items.", "Troubleshooter", MessageBoxButtons.OK, MessageBoxIcon.Warning);		
				}
			} else {			
				this.selectedIndex=myTab.SelectedIndex;
				if(this.selectedIndex==(this.numPages-1)){
					this.nextButton.Text="&Next >";
				}else
					this.nextButton.Text = "&Next >";
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			OnProcessCancelled(EventArgs.Empty);
		}

		/// <summary>
		/// Builds the results document by string concatenation: one page element per tab with its
		/// caption, then one item per text box, check box or radio panel, giving its name and
		/// value. Text box values and the checked option are escaped with SecurityElement.Escape; a
		/// radio group with nothing checked gets an item with no value.
		/// </summary>
		public void submit() {
			int tabIdx = 0;
			int numItems = 0;
			string toWrite = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <?xml-stylesheet type=\"text/xsl\" href=\"uimoduleresults.xsl\"?> <pages>";
			for(tabIdx=0;tabIdx<myTab.TabCount;tabIdx++){
				// Selecting each tab in turn fires myTab_selectedIndexChanged, just as a user
				// click does.
				myTab.SelectedIndex = tabIdx;
				TabPage tp = (TabPage)myTab.SelectedTab;
				toWrite = toWrite + "<page>" +" <pagename> " + tp.Text + "</pagename>";
				
				numItems = tp.Controls.Count;
				foreach(Control ctrl in tp.Controls){
					Type ctrlType = ctrl.GetType();
					switch(ctrlType.ToString()){
							case "System.Windows.Forms.TextBox":
								TextBox txt = (TextBox)ctrl;
								toWrite = toWrite + "<item>";								
									toWrite = toWrite+"<name>"+txt.Name+"</name>";
									toWrite = toWrite+"<value>"+System.Security.SecurityElement.Escape(txt.Text)+"</value>";
								toWrite = toWrite + "</item>";								
									break;
							case "System.Windows.Forms.CheckBox":
								CheckBox cb = (CheckBox)ctrl;
								toWrite = toWrite + "<item>";								
									toWrite = toWrite+"<name>"+cb.Name+"</name>";
									if(cb.Checked)
										toWrite = toWrite+"<value>true</value>";
									else
										toWrite = toWrite+"<value>false</value>";
								toWrite = toWrite + "</item>";															
									break;
							// Radio groups are the only Panel controls added to pages, so every
							// child here is a RadioButton.
							case "System.Windows.Forms.Panel":
								Panel rdop = (Panel)ctrl;
								toWrite = toWrite + "<item>";								
								toWrite = toWrite+"<name>"+rdop.Tag.ToString()+"</name>";								
								foreach(Control ctr in rdop.Controls){
									RadioButton rdo = (RadioButton)ctr;
									if(rdo.Checked)
										toWrite = toWrite+"<value>"+System.Security.SecurityElement.Escape(rdo.Text)+"</value>";
								}								
								toWrite = toWrite + "</item>";
							break;
						} 
					}
					toWrite = toWrite + "</page>";
				}
				toWrite = toWrite + "</pages>";
			try{
				// File.CreateText creates or overwrites the file at productRootPath, supportFolder
				// and uimoduleresults joined with double slashes.
				using (StreamWriter writer = File.CreateText(productRootPath+"//"+supportFolder+"//"+uimoduleresults)) {
					writer.Write(toWrite);
				}
			} 
			catch (Exception) {
				// A write error raises ProcessFailed and not ProcessReady.
				OnProcessFailed( EventArgs.Empty );	
				return;
			}		
			// Reached only after the using block has closed the writer.
			OnProcessReady(EventArgs.Empty);
		}
	}
}
