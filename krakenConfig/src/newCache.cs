/*
 * A three-page wizard form lets the user pick a folder and a disk size, then creates a "cache"
 * subfolder there and adds a cache entry through the config object passed in. Next and Back move
 * through the hidden tab pages and keep the progress bar on the matching step. On the last page
 * Next checks the folder, then starts commitSetup on a background thread. That thread reads the
 * chosen values through Invoke, creates the directory, calls conf.createCache and sets finished,
 * which is public so the caller can check it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.IO;
using System.Threading;

namespace Kraken_Config {
	/// <summary>
	/// Summary description for newCache.
	/// </summary>
	public class newCache : System.Windows.Forms.Form{
		#region Variables and Constructors
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdNext;
		private System.Windows.Forms.Button cmdBack;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.RichTextBox richTextBox2;
		private System.Windows.Forms.RichTextBox richTextBox4;
		private System.Windows.Forms.TabPage tabIntroduction;
		private System.Windows.Forms.TabPage tabCacheOptions;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TabPage tabCommit;
		private System.Windows.Forms.CheckedListBox clbxCommit;
		private System.Windows.Forms.RichTextBox richTextBox6;
		private System.Windows.Forms.NumericUpDown numSpace;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ProgressBar pb1;
		private System.Windows.Forms.TextBox txtCacheDir;
		private System.Windows.Forms.Button cmdShowDirSelector;
		private System.Windows.Forms.FolderBrowserDialog fb1;
		private System.ComponentModel.IContainer components;
		public string rString;
		public string serviceName;
		public config conf;
		public bool finished;
		
		public newCache(ref config conf){
			InitializeComponent();
			
			this.conf = conf;
			// The wizard opens on the first page, so there is nothing to go back to.
			cmdBack.Enabled = false;
			rString = "";
			
			// Zero-width, one-pixel tab headers with fixed sizing hide the tabs, so pages change
			// only through Next and Back.
			this.tabControl.ItemSize = new Size(0, 1);
			// The bar runs 1 to 3, one step per page, so its value is the page index plus one.
			this.pb1.Minimum = 1;
			this.pb1.Maximum = 3;
			this.pb1.Value = 1;
			finished = false;
		}
		protected override void Dispose( bool disposing ){
			if( disposing ){
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region designer gnerated code
		private void InitializeComponent(){
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(newCache));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabIntroduction = new System.Windows.Forms.TabPage();
			this.richTextBox2 = new System.Windows.Forms.RichTextBox();
			this.tabCacheOptions = new System.Windows.Forms.TabPage();
			this.cmdShowDirSelector = new System.Windows.Forms.Button();
			this.txtCacheDir = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numSpace = new System.Windows.Forms.NumericUpDown();
			this.richTextBox4 = new System.Windows.Forms.RichTextBox();
			this.tabCommit = new System.Windows.Forms.TabPage();
			this.richTextBox6 = new System.Windows.Forms.RichTextBox();
			this.clbxCommit = new System.Windows.Forms.CheckedListBox();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdNext = new System.Windows.Forms.Button();
			this.cmdBack = new System.Windows.Forms.Button();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.pb1 = new System.Windows.Forms.ProgressBar();
			this.fb1 = new System.Windows.Forms.FolderBrowserDialog();
			this.tabControl.SuspendLayout();
			this.tabIntroduction.SuspendLayout();
			this.tabCacheOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numSpace)).BeginInit();
			this.tabCommit.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl.Controls.Add(this.tabIntroduction);
			this.tabControl.Controls.Add(this.tabCacheOptions);
			this.tabControl.Controls.Add(this.tabCommit);
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(512, 312);
			this.tabControl.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// tabIntroduction
			// 
			this.tabIntroduction.Controls.Add(this.richTextBox2);
			this.tabIntroduction.Location = new System.Drawing.Point(4, 25);
			this.tabIntroduction.Name = "tabIntroduction";
			this.tabIntroduction.Size = new System.Drawing.Size(504, 283);
			this.tabIntroduction.TabIndex = 0;
			// 
			// richTextBox2
			// 
			this.richTextBox2.Location = new System.Drawing.Point(8, 8);
			this.richTextBox2.Name = "richTextBox2";
			this.richTextBox2.ReadOnly = true;
			this.richTextBox2.Size = new System.Drawing.Size(488, 264);
			this.richTextBox2.TabIndex = 0;
			this.richTextBox2.Text = "Introduction\n\nThis wizard will help you create a new cache directory.";
			// 
			// tabCacheOptions
			// 
			this.tabCacheOptions.Controls.Add(this.cmdShowDirSelector);
			this.tabCacheOptions.Controls.Add(this.txtCacheDir);
			this.tabCacheOptions.Controls.Add(this.label3);
			this.tabCacheOptions.Controls.Add(this.numSpace);
			this.tabCacheOptions.Controls.Add(this.richTextBox4);
			this.tabCacheOptions.Location = new System.Drawing.Point(4, 25);
			this.tabCacheOptions.Name = "tabCacheOptions";
			this.tabCacheOptions.Size = new System.Drawing.Size(504, 283);
			this.tabCacheOptions.TabIndex = 3;
			// 
			// cmdShowDirSelector
			// 
			this.cmdShowDirSelector.Location = new System.Drawing.Point(472, 32);
			this.cmdShowDirSelector.Name = "cmdShowDirSelector";
			this.cmdShowDirSelector.Size = new System.Drawing.Size(24, 23);
			this.cmdShowDirSelector.TabIndex = 7;
			this.cmdShowDirSelector.Text = "...";
			this.cmdShowDirSelector.Click += new System.EventHandler(this.cmdShowDirSelector_Click);
			// 
			// txtCacheDir
			// 
			this.txtCacheDir.Location = new System.Drawing.Point(208, 32);
			this.txtCacheDir.Name = "txtCacheDir";
			this.txtCacheDir.ReadOnly = true;
			this.txtCacheDir.Size = new System.Drawing.Size(256, 20);
			this.txtCacheDir.TabIndex = 6;
			this.txtCacheDir.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(272, 72);
			this.label3.Name = "label3";
			this.label3.TabIndex = 5;
			this.label3.Text = "Disk Space (MB)";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// numSpace
			// 
			this.numSpace.Increment = new System.Decimal(new int[] {
																	   128,
																	   0,
																	   0,
																	   0});
			this.numSpace.Location = new System.Drawing.Point(208, 72);
			this.numSpace.Maximum = new System.Decimal(new int[] {
																	 128000,
																	 0,
																	 0,
																	 0});
			this.numSpace.Minimum = new System.Decimal(new int[] {
																	 128,
																	 0,
																	 0,
																	 0});
			this.numSpace.Name = "numSpace";
			this.numSpace.Size = new System.Drawing.Size(56, 20);
			this.numSpace.TabIndex = 3;
			this.numSpace.Value = new System.Decimal(new int[] {
																   512,
																   0,
																   0,
																   0});
			// 
			// richTextBox4
			// 
			this.richTextBox4.Location = new System.Drawing.Point(8, 8);
			this.richTextBox4.Name = "richTextBox4";
			this.richTextBox4.ReadOnly = true;
			this.richTextBox4.Size = new System.Drawing.Size(184, 264);
			this.richTextBox4.TabIndex = 2;
			this.richTextBox4.Text = "Cache Options\n\nPlease select a directory.\n\nPlease select how much disk space you" +
				" would like this cache to use.";
			// 
			// tabCommit
			// 
			this.tabCommit.Controls.Add(this.richTextBox6);
			this.tabCommit.Controls.Add(this.clbxCommit);
			this.tabCommit.Location = new System.Drawing.Point(4, 25);
			this.tabCommit.Name = "tabCommit";
			this.tabCommit.Size = new System.Drawing.Size(504, 283);
			this.tabCommit.TabIndex = 5;
			// 
			// richTextBox6
			// 
			this.richTextBox6.Location = new System.Drawing.Point(16, 16);
			this.richTextBox6.Name = "richTextBox6";
			this.richTextBox6.ReadOnly = true;
			this.richTextBox6.Size = new System.Drawing.Size(216, 256);
			this.richTextBox6.TabIndex = 1;
			this.richTextBox6.Text = "Commit Setup\n\nPlease wait while your setup is commited";
			// 
			// clbxCommit
			// 
			this.clbxCommit.Location = new System.Drawing.Point(248, 16);
			this.clbxCommit.Name = "clbxCommit";
			this.clbxCommit.Size = new System.Drawing.Size(240, 259);
			this.clbxCommit.TabIndex = 0;
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(440, 328);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// cmdNext
			// 
			this.cmdNext.Location = new System.Drawing.Point(352, 328);
			this.cmdNext.Name = "cmdNext";
			this.cmdNext.TabIndex = 5;
			this.cmdNext.Text = "Next";
			this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
			// 
			// cmdBack
			// 
			this.cmdBack.Location = new System.Drawing.Point(264, 328);
			this.cmdBack.Name = "cmdBack";
			this.cmdBack.TabIndex = 4;
			this.cmdBack.Text = "Back";
			this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Text = "notifyIcon1";
			this.notifyIcon1.Visible = true;
			// 
			// pb1
			// 
			this.pb1.Location = new System.Drawing.Point(32, 328);
			this.pb1.Name = "pb1";
			this.pb1.Size = new System.Drawing.Size(208, 23);
			this.pb1.TabIndex = 7;
			// 
			// newCache
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(526, 356);
			this.Controls.Add(this.pb1);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdNext);
			this.Controls.Add(this.cmdBack);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "newCache";
			this.Text = "Kraken Config | Create New Cache";
			this.tabControl.ResumeLayout(false);
			this.tabIntroduction.ResumeLayout(false);
			this.tabCacheOptions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numSpace)).EndInit();
			this.tabCommit.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		#region events and functions
		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e){
		}
		#endregion
		private void cmdCancel_Click(object sender, System.EventArgs e){
			this.Close();
		}

		private void cmdNext_Click(object sender, System.EventArgs e){
			if(tabControl.SelectedIndex < tabControl.TabCount){
				tabControl.SelectedIndex++;
				pb1.Increment(1);
				if(tabControl.SelectedIndex == tabControl.TabCount-1){ // last page
					// A path is rejected if it is empty, does not exist, or contains a space. For
					// example, "C:\my cache" fails the last test.
					if(txtCacheDir.Text == "" || !Directory.Exists(txtCacheDir.Text) || cacheDirHasSpace(txtCacheDir.Text)){
						// Stepping back also undoes the progress increment, keeping the bar in
						// step with the page.
						tabControl.SelectedIndex--;
						pb1.Increment(-1);
						MessageBox.Show("Please select in a valid cache directory.\nA cache directory must contain no spaces.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else{
						// The label already reads "Commit" on the options page, so one click both
						// moves to the last page and starts the commit.
						if(cmdNext.Text == "Commit"){
							// All buttons and the list stay locked while the commit thread runs.
							// When the thread ends it re-enables only Next, relabelled Close.
							cmdNext.Enabled = false;
							cmdBack.Enabled = false;
							cmdCancel.Enabled = false;
							clbxCommit.Enabled = false;
							// The commit runs on its own thread so the form keeps responding while
							// the folder is created.
							Thread commit = new Thread(new ThreadStart(commitSetup));
							// The handler returns at once and does not wait for the thread to
							// finish.
							commit.Start();
						}
						else
							this.Close();
					}
				}
				else{ // not last page
					// On any page before the last, both Back and Cancel become usable again.
					cmdBack.Enabled = true;
					cmdCancel.Enabled = true;
				}
				// With three pages TabCount-3 is 0, so every page after the introduction labels
				// the button "Commit".
				if(tabControl.SelectedIndex > tabControl.TabCount-3)
					cmdNext.Text = "Commit";
				else
					cmdNext.Text = "Next";
			}
		}
		//-----------------------------------------------------------------------------------------------------------------
		// Function: This function is called in a seperate thread to start the setup
		// Arguments: none
		// Return: none 
		//-----------------------------------------------------------------------------------------------------------------
		private void commitSetup(){
			try{
				// error makes the config step below run only after the folder was created.
				bool error = false;
				
				// This runs on a thread of its own: the form's controls are used on the form's thread.
				string cDir = "";
				decimal space = 0;
				this.Invoke((MethodInvoker)delegate { cDir = txtCacheDir.Text; space = numSpace.Value; });
				// This keeps exactly one separator before "cache": "C:\" gives "C:\cache",
				// "D:\proxy" gives "D:\proxy\cache".
				if(!cDir.EndsWith("\\"))
					cDir = cDir + "\\cache";
				else
					cDir = cDir + "cache";
				// This is the only list item added, so it sits at index 0.
				this.Invoke((MethodInvoker)delegate { this.clbxCommit.Items.Add("Creating cache directory: "+cDir); });
				try{
					Directory.CreateDirectory(cDir);
					// Checking item 0 marks the create step as done in the list.
					this.Invoke((MethodInvoker)delegate { this.clbxCommit.SetItemChecked(0, true); });
				}
				catch{
					// This box is shown from the worker thread, and it leaves finished false.
					MessageBox.Show("Error creating directory", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
					error=true;
				}
				if(!error){
					// Separators become forward slashes, so "D:\proxy\cache" is passed as
					// "D:/proxy/cache". The size goes in as the text of the MB value, such as
					// "512".
					conf.createCache("ufs", 
						cDir.Replace("\\", "/"), 
						space.ToString(), 
						"16", 
						"256");
					// This is set only when the folder was created and the cache entry was added.
					finished = true;
				}
			}
			catch(Exception Err){
				// Any other exception also leaves finished false and still reaches the code below,
				// so the button is re-enabled in this case too.
				MessageBox.Show(Err.Message+"\r\n"+Err.Source+"\r\n"+Err.StackTrace+"\r\n"+Err.TargetSite , "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if(finished)
				MessageBox.Show("Setup Complete", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
			// Only Next is restored, and Back and Cancel stay disabled after a commit.
			this.Invoke((MethodInvoker)delegate {
			this.cmdNext.Text = "Close";
			cmdNext.Enabled = true;
			});
		}
		
		private void cmdBack_Click(object sender, System.EventArgs e) {
			if(tabControl.SelectedIndex != 0){
				tabControl.SelectedIndex--;
				// Decrementing Value mirrors the Increment(-1) used on the Next path, keeping the
				// bar on the page index plus one.
				pb1.Value--;
				if(tabControl.SelectedIndex == 0)
					cmdBack.Enabled = false;
				else
					cmdNext.Text = "Next";
			}
			// The label is recomputed from the new page: index 0 gives "Next", and index 1 or 2
			// gives "Commit".
			if(tabControl.SelectedIndex > tabControl.TabCount-3)
				cmdNext.Text = "Commit";
			else
				cmdNext.Text = "Next";
		}

		private void cmdShowDirSelector_Click(object sender, System.EventArgs e) {
			fb1.ShowDialog();
			// SelectedPath is copied whichever way the dialog was closed. An empty path is later
			// turned away by the check in cmdNext_Click.
			txtCacheDir.Text = fb1.SelectedPath;
		}

		/// <summary>
		/// Returns true when the path contains a space.
		/// </summary>
		private bool cacheDirHasSpace(string path) {
			Regex regex = new Regex(" ");  // matches a space character.
			// Only the space character matches, so tabs or other whitespace do not.
			return regex.IsMatch(path);
		}
	}
}
