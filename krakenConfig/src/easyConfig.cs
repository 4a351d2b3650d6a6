/*
 * A setup wizard window that collects proxy settings over six pages and then turns them into rows
 * of the caller's DataSet, a squid.conf file and an installed Windows service. The constructor
 * requires the Administrator role, pre-fills the fields from DNS and the user name, and picks a
 * service name no existing service shows. Next and Back move between pages and keep the progress
 * bar level with the page. Reaching page 1 backs up any squid.conf and can show the download
 * dialog. Commit starts commitSetup on a worker thread, which edits the UI only through Invoke and
 * sets finished only after all rows are added.
 */
namespace Kraken_Config
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.Security.Principal;
using System.Threading;


	/// <summary>
	/// Wizard for a basic proxy server setup.
	/// </summary>
	public class easyConfig : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdNext;
		private System.Windows.Forms.Button cmdBack;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtEmail;
		private System.Windows.Forms.TextBox txtHostName;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.RichTextBox richTextBox3;
        private System.Windows.Forms.RichTextBox richTextBox4;
        private System.Windows.Forms.RichTextBox richTextBox5;
        /// <summary>
        /// Candidate networks in CIDR form. commitSetup turns each checked entry into an ACL named
        /// "localnetwork" plus the entry's list index.
        /// </summary>
        private System.Windows.Forms.CheckedListBox lbxIPs;
		private System.Windows.Forms.TabPage tabIntroduction;
		private System.Windows.Forms.TabPage tabBasicSetup;
		private System.Windows.Forms.TabPage tabAllowedNetworks;
		private System.Windows.Forms.TabPage tabCacheOptions;
		private System.Windows.Forms.TabPage tabServiceOptions;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtServiceName;
		private System.Windows.Forms.CheckBox chbxStartNow;
		private System.Windows.Forms.TabPage tabCommit;
		/// <summary>
		/// Commit checklist. commitSetup adds its steps in order and ticks them by position 0 to 3,
		/// so the order of Items.Add calls and the SetItemChecked indexes must stay matched.
		/// </summary>
		private System.Windows.Forms.CheckedListBox clbxCommit;
		private System.Windows.Forms.RichTextBox richTextBox6;
		/// <summary>
		/// Cache memory in MB, written out as the cache_mem line. The designer range is 32 to 3200
		/// in steps of 32.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numMem;
		/// <summary>
		/// Disk cache size, stored as the size column of the squidConfCaches row. The range is 128
		/// to 128000 in steps of 128.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numSpace;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		/// <summary>
		/// Shows the current page. It runs from 1 to 6, one step for each of the six pages, and the
		/// Next and Back handlers move it together with the page.
		/// </summary>
		private System.Windows.Forms.ProgressBar pb1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		public string rString;
		/// <summary>
		/// Free service name found by the constructor and shown in txtServiceName. commitSetup
		/// reads the text box instead, so a name the user edits there is the one that gets used.
		/// </summary>
		public string serviceName;
		/// <summary>
		/// Caller's DataSet. commitSetup appends to its tables squidConfAccess, squidConfLines,
		/// squidConfCaches, squidConfACLs and squidConfConfig, so those tables and the columns
		/// written must already exist.
		/// </summary>
		public DataSet conf;
		/// <summary>
		/// Becomes true only when every configuration row was added without an exception. Callers
		/// can test it after the form closes.
		/// </summary>
		public Boolean finished;
		public easyConfig(DataSet conf)
		{
			InitializeComponent();
			this.conf = conf;
			//check for admin rights..

			WindowsIdentity identity = WindowsIdentity.GetCurrent();
						

			//now get access to principal permissions on the current WI
			WindowsPrincipal principal = new WindowsPrincipal(identity);

			// A non-administrator gets an error and Close is called, but nothing returns here, so
			// the rest of the constructor still fills in the fields.
			if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
			{
				finished = false;
				MessageBox.Show("You must be an Administrator to complete Setup.","Kraken Config Alert",MessageBoxButtons.OK,MessageBoxIcon.Error);
				this.Close();
			}

			//lets fill in some blanks for the person running setup..

			string hostName = Dns.GetHostName();
			txtHostName.Text = hostName;
			// The host's own addresses are resolved so that their subnets can be offered as
			// allowed networks.
			IPHostEntry myHost = Dns.GetHostByName(hostName);

			// Default email is user@host. For example, user "user" on host "proxy1" gives
			// "user@proxy1".
			txtEmail.Text = Environment.UserName + "@" + hostName;

			// common network settings..

			lbxIPs.Items.Add("127.0.0.0/8",true);
			
			string[] s;
			foreach (IPAddress ip in myHost.AddressList)
			{
				string v = ip.ToString();
				s = v.Split('.');
				
				lbxIPs.Items.Add(s[0] + "." + s[1] + "." + s[2] + ".0/24");
			}

			// The first page has nowhere to go back to, and cmdBack_Click disables Back again on
			// return to index 0.
			cmdBack.Enabled = false;

			chbxStartNow.Checked = true;

			// The next lines search for a name that no installed service uses as its DisplayName.
			// The comparison is exact and case-sensitive.
			ServiceController[] scServices;
 
			scServices = ServiceController.GetServices();
			
			Boolean exists = false;

            //find a free service name..

            serviceName = "";

			int suffix = 0;

			for (int i = 0; i < scServices.Length; i++)
			{
				if (scServices[i].DisplayName == "squidNT") {exists = true;}
			}

			if (exists == false) {serviceName = "squidNT";}

			// Tries squidNT1, squidNT2 and so on until one is unused. For example, if squidNT and
			// squidNT1 exist, the loop stops at suffix 2 and picks squidNT2.
			while (exists == true)
			{
				exists = false;
				suffix = suffix + 1;

				for (int i = 0; i < scServices.Length; i++)
				{
					if (scServices[i].DisplayName == "squidNT" + suffix.ToString()) { exists = true; }
				}

				if (exists == false) { serviceName = "squidNT" + suffix.ToString(); }
			}


			txtServiceName.Text = serviceName;

			numMem.Value = 64;
			numSpace.Value = 512;

			rString = "";

			// With the fixed size mode set in the designer, a one-pixel item height hides the tab
			// headers, so pages change only through the Next and Back buttons.
			tabControl.ItemSize = new System.Drawing.Size(0, 1);
			// Six pages map to values 1 to 6. Next calls Increment and Back subtracts one, so the
			// bar follows SelectedIndex plus 1.
			pb1.Minimum = 1;
			pb1.Maximum = 6;
			pb1.Value = 1;

			finished = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(easyConfig));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabIntroduction = new System.Windows.Forms.TabPage();
			this.richTextBox2 = new System.Windows.Forms.RichTextBox();
			this.tabBasicSetup = new System.Windows.Forms.TabPage();
			this.txtHostName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.tabCacheOptions = new System.Windows.Forms.TabPage();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.numMem = new System.Windows.Forms.NumericUpDown();
			this.numSpace = new System.Windows.Forms.NumericUpDown();
			this.richTextBox4 = new System.Windows.Forms.RichTextBox();
			this.tabAllowedNetworks = new System.Windows.Forms.TabPage();
			this.lbxIPs = new System.Windows.Forms.CheckedListBox();
			this.richTextBox3 = new System.Windows.Forms.RichTextBox();
			this.tabServiceOptions = new System.Windows.Forms.TabPage();
			this.chbxStartNow = new System.Windows.Forms.CheckBox();
			this.txtServiceName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.richTextBox5 = new System.Windows.Forms.RichTextBox();
			this.tabCommit = new System.Windows.Forms.TabPage();
			this.richTextBox6 = new System.Windows.Forms.RichTextBox();
			this.clbxCommit = new System.Windows.Forms.CheckedListBox();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdNext = new System.Windows.Forms.Button();
			this.cmdBack = new System.Windows.Forms.Button();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.pb1 = new System.Windows.Forms.ProgressBar();
			this.tabControl.SuspendLayout();
			this.tabIntroduction.SuspendLayout();
			this.tabBasicSetup.SuspendLayout();
			this.tabCacheOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numMem)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numSpace)).BeginInit();
			this.tabAllowedNetworks.SuspendLayout();
			this.tabServiceOptions.SuspendLayout();
			this.tabCommit.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl.Controls.Add(this.tabIntroduction);
			this.tabControl.Controls.Add(this.tabBasicSetup);
			this.tabControl.Controls.Add(this.tabCacheOptions);
			this.tabControl.Controls.Add(this.tabAllowedNetworks);
			this.tabControl.Controls.Add(this.tabServiceOptions);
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
			this.richTextBox2.Text = "Introduction\n\nThis wizard will do a basic installation of squid. If Squid has not already been downloaded and extracted to c:\\squid, Kraken Config will do this for you.";
			// 
			// tabBasicSetup
			// 
			this.tabBasicSetup.Controls.Add(this.txtHostName);
			this.tabBasicSetup.Controls.Add(this.label2);
			this.tabBasicSetup.Controls.Add(this.txtEmail);
			this.tabBasicSetup.Controls.Add(this.label1);
			this.tabBasicSetup.Controls.Add(this.richTextBox1);
			this.tabBasicSetup.Location = new System.Drawing.Point(4, 25);
			this.tabBasicSetup.Name = "tabBasicSetup";
			this.tabBasicSetup.Size = new System.Drawing.Size(504, 283);
			this.tabBasicSetup.TabIndex = 1;
			// 
			// txtHostName
			// 
			this.txtHostName.Location = new System.Drawing.Point(280, 112);
			this.txtHostName.Name = "txtHostName";
			this.txtHostName.Size = new System.Drawing.Size(216, 20);
			this.txtHostName.TabIndex = 4;
			this.txtHostName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(200, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Host Name";
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(280, 40);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(216, 20);
			this.txtEmail.TabIndex = 2;
			this.txtEmail.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(200, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Email Address";
			// 
			// richTextBox1
			// 
			this.richTextBox1.Location = new System.Drawing.Point(8, 8);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(184, 264);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "Basic Setup\n\nEmail Address:\nPlease enter your email address to be shown on Squid for Windows error pages and for admnistrator alerts.\n\nHost Name:\nPlease enter a host name to be shown on Squid for Windows error pages.";
			// 
			// tabCacheOptions
			// 
			this.tabCacheOptions.Controls.Add(this.label4);
			this.tabCacheOptions.Controls.Add(this.label3);
			this.tabCacheOptions.Controls.Add(this.numMem);
			this.tabCacheOptions.Controls.Add(this.numSpace);
			this.tabCacheOptions.Controls.Add(this.richTextBox4);
			this.tabCacheOptions.Location = new System.Drawing.Point(4, 25);
			this.tabCacheOptions.Name = "tabCacheOptions";
			this.tabCacheOptions.Size = new System.Drawing.Size(504, 283);
			this.tabCacheOptions.TabIndex = 3;
		
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(272, 96);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Memory (MB)";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(272, 40);
			this.label3.Name = "label3";
			this.label3.TabIndex = 5;
			this.label3.Text = "Disk Space";
			// 
			// numMem
			// 
			this.numMem.Increment = new System.Decimal(new int[] {
																	 32,
																	 0,
																	 0,
																	 0});
			this.numMem.Location = new System.Drawing.Point(208, 96);
			this.numMem.Maximum = new System.Decimal(new int[] {
																   3200,
																   0,
																   0,
																   0});
			this.numMem.Minimum = new System.Decimal(new int[] {
																   32,
																   0,
																   0,
																   0});
			this.numMem.Name = "numMem";
			this.numMem.Size = new System.Drawing.Size(56, 20);
			this.numMem.TabIndex = 4;
			this.numMem.Value = new System.Decimal(new int[] {
																 64,
																 0,
																 0,
																 0});
			// 
			// numSpace
			// 
			this.numSpace.Increment = new System.Decimal(new int[] {
																	   128,
																	   0,
																	   0,
																	   0});
			this.numSpace.Location = new System.Drawing.Point(208, 40);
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
			this.richTextBox4.Text = "Cache Options\n\nPlease select how much disk space you would like Squid for Windows to use.\n\nPlease select how much memory you would like squid to use for it\'s cache. Selecting a higher value will decrease response times, but use more resources. If this value is set too high, it will cause your computer to run very slowly.";
		
			// 
			// tabAllowedNetworks
			// 
			this.tabAllowedNetworks.Controls.Add(this.lbxIPs);
			this.tabAllowedNetworks.Controls.Add(this.richTextBox3);
			this.tabAllowedNetworks.Location = new System.Drawing.Point(4, 25);
			this.tabAllowedNetworks.Name = "tabAllowedNetworks";
			this.tabAllowedNetworks.Size = new System.Drawing.Size(504, 283);
			this.tabAllowedNetworks.TabIndex = 2;
		
			// 
			// lbxIPs
			// 
			this.lbxIPs.CheckOnClick = true;
			this.lbxIPs.Location = new System.Drawing.Point(208, 40);
			this.lbxIPs.Name = "lbxIPs";
			this.lbxIPs.Size = new System.Drawing.Size(288, 79);
			this.lbxIPs.TabIndex = 2;
			// 
			// richTextBox3
			// 
			this.richTextBox3.Location = new System.Drawing.Point(8, 8);
			this.richTextBox3.Name = "richTextBox3";
			this.richTextBox3.ReadOnly = true;
			this.richTextBox3.Size = new System.Drawing.Size(184, 264);
			this.richTextBox3.TabIndex = 1;
			this.richTextBox3.Text = "Allowed Networks\n\nPlease select the networks you wish to allow access to your proxy server.";
		
			// 
			// tabServiceOptions
			// 
			this.tabServiceOptions.Controls.Add(this.chbxStartNow);
			this.tabServiceOptions.Controls.Add(this.txtServiceName);
			this.tabServiceOptions.Controls.Add(this.label5);
			this.tabServiceOptions.Controls.Add(this.richTextBox5);
			this.tabServiceOptions.Location = new System.Drawing.Point(4, 25);
			this.tabServiceOptions.Name = "tabServiceOptions";
			this.tabServiceOptions.Size = new System.Drawing.Size(504, 283);
			this.tabServiceOptions.TabIndex = 4;
			// 
			// chbxStartNow
			// 
			this.chbxStartNow.Location = new System.Drawing.Point(208, 72);
			this.chbxStartNow.Name = "chbxStartNow";
			this.chbxStartNow.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chbxStartNow.Size = new System.Drawing.Size(128, 24);
			this.chbxStartNow.TabIndex = 5;
			this.chbxStartNow.Text = "Start Service Now";
			this.chbxStartNow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtServiceName
			// 
			this.txtServiceName.Location = new System.Drawing.Point(320, 40);
			this.txtServiceName.Name = "txtServiceName";
			this.txtServiceName.Size = new System.Drawing.Size(160, 20);
			this.txtServiceName.TabIndex = 4;
			this.txtServiceName.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(208, 40);
			this.label5.Name = "label5";
			this.label5.TabIndex = 3;
			this.label5.Text = "Service Name";
			// 
			// richTextBox5
			// 
			this.richTextBox5.Location = new System.Drawing.Point(8, 8);
			this.richTextBox5.Name = "richTextBox5";
			this.richTextBox5.ReadOnly = true;
			this.richTextBox5.Size = new System.Drawing.Size(184, 264);
			this.richTextBox5.TabIndex = 2;
			this.richTextBox5.Text = "Service Options\n\nPlease select a  Windows service name for Squid for Windows to run as.\n\nWould you like Squid for Windows to start once setup completes, or after the next reboot?";
		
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
			// easyConfig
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
			this.MaximumSize = new System.Drawing.Size(532, 388);
			this.MinimumSize = new System.Drawing.Size(532, 388);
			this.Name = "easyConfig";
			this.Text = "Kraken Config | Basic Proxy Server Setup";
			this.tabControl.ResumeLayout(false);
			this.tabIntroduction.ResumeLayout(false);
			this.tabBasicSetup.ResumeLayout(false);
			this.tabCacheOptions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numMem)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numSpace)).EndInit();
			this.tabAllowedNetworks.ResumeLayout(false);
			this.tabServiceOptions.ResumeLayout(false);
			this.tabCommit.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// During a commit this button is disabled, so the form cannot be closed through it while
		/// commitSetup runs.
		/// </summary>
		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Advances one page. Arriving on the second-to-last page relabels Next as Commit, and
		/// clicking Commit there moves to the last page and starts the commit thread. Arriving on
		/// page 1 runs the squid.conf backup and the download check.
		/// </summary>
		private void cmdNext_Click(object sender, System.EventArgs e)
		{
			if (tabControl.SelectedIndex < tabControl.TabCount)
			{

				// The page and the progress bar move together, mirroring cmdBack_Click.
				tabControl.SelectedIndex = tabControl.SelectedIndex + 1;
				pb1.Increment(1);

				// Last page. With six pages this is index 5, reached from index 4, where the
				// button was relabelled Commit.
				if (tabControl.SelectedIndex == tabControl.TabCount - 1) 
				{
                    // the final tab..

					if (cmdNext.Text == "Commit")
					{
					// Back, Cancel and the checklist are locked before the thread starts, so the
					// user cannot leave the page or tick items while commitSetup ticks them
					// itself.
					cmdBack.Enabled = false;
					cmdCancel.Enabled = false;
					clbxCommit.Enabled = false;
				    // The commit runs off the UI thread, so the window keeps painting while
				    // squid.exe runs and the service is polled.
				    Thread t = new Thread(new ThreadStart(commitSetup));
				        t.Start();
                    }
					else
					{
					this.Close();
					}
				}
				else
				{
					// Index 4 of 0 to 5 here. The next click lands on the last page with the label
					// Commit and starts the commit.
					if (tabControl.SelectedIndex ==  tabControl.TabCount - 2 )
					{
						// second to last tab..

						cmdNext.Text = "Commit";
					}
                    else
                    {
                        // normal tabs..

                        if (tabControl.SelectedIndex == 1)
                        {
                            // Moving onto the basic setup page is where the squid files are
                            // fetched when c:\squid is absent. If the download fails, setup stops
                            // and the form closes.
                            // An existing installation's squid.conf is kept as squid.conf.bak.
                            if (File.Exists("c:\\squid\\etc\\squid.conf"))
                            {
                                // File.Copy without overwrite throws if squid.conf.bak already
                                // exists. That case only shows the message, and the wizard goes
                                // on.
                                try
                                {
                                    File.Copy("c:\\squid\\etc\\squid.conf", "c:\\squid\\etc\\squid.conf.bak");
                                }
                                catch
                                {
                                    MessageBox.Show("Unable to backup squid.conf", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            // The download dialog is shown only when the whole c:\squid directory
                            // is absent. An existing directory is used as it is.
                            if (!Directory.Exists("c:\\squid"))
                            {
                                frmDownload d = new frmDownload();
                                d.ShowDialog();

                                if (d.fail)
                                {
                                    MessageBox.Show("Squid can not be downloaded, \nplease check this computer has access to the Internet.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.Close();
                                    return;
                                }

                            }
                        }
                        else
                        {
                            // Reached on pages other than 1. Back is still disabled when page 1 is
                            // reached from page 0, so it first becomes usable on page 2.
                            cmdBack.Enabled = true;
                            cmdCancel.Enabled = true;
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Two phases. All DataSet rows are built inside a single synchronous Invoke, then the
		/// worker writes the files and runs squid.exe twice to install the service and create the
		/// cache. It optionally starts the service by display name and finally changes Next to
		/// Close. Each phase ticks its checklist item by index.
		/// </summary>
		void commitSetup()
		{
			// commit the setup. this is the meat of kraken config setup...
			// It runs on a thread of its own, and the form's controls are used only on the form's
			// thread: the configuration is built there, and each step's tick is sent there.
			string serviceName = "";
			// These locals are set inside the Invoke delegate. Invoke waits for it to finish, so
			// the worker reads the final values afterwards.
			bool startNow = false;
			this.Invoke((MethodInvoker)delegate {
			serviceName = this.txtServiceName.Text;
			startNow = chbxStartNow.Checked;

			// An exception while building rows shows its details and leaves finished false. The
			// file writing and service steps after the Invoke still run.
			try
			{
                cmdNext.Enabled = false;
                clbxCommit.Items.Add("Creating Configuration");

				DataRow tmpRow;

				// One counter orders every squidConfAccess row across all types and starts at -1,
				// so the first row gets 0. For example, six base rows take 0 to 5, two checked
				// networks take 6 and 7, and no_cache takes 8.
				int order = -1;

                // ACL definitions are gathered first and turned into squidConfACLs rows by
                // classes.AddACL after all access rows exist.
                ArrayList al = new ArrayList();

				// define base acls..

				al.Add(new ACLObject("Query","urlpath_regex",@"cgi-bin \?","",""));
				al.Add(new ACLObject("all","src","0.0.0.0/0.0.0.0","",""));
                al.Add(new ACLObject("manager", "proto", "cache_object", "", ""));
				al.Add(new ACLObject("localhost","src","127.0.0.1/255.255.255.255","",""));
				al.Add(new ACLObject("PURGE","method","PURGE","",""));
				al.Add(new ACLObject("to_localhost","dst","127.0.0.1/8","",""));
				al.Add(new ACLObject("SSL_ports","port","443 563","",""));
				al.Add(new ACLObject("Safe_ports","port","80 21 443 563 70 210 210 1025-65535 280 488 591 777","",""));
				al.Add(new ACLObject("CONNECT","method","CONNECT","",""));				

                // define base access checks..

                tmpRow = conf.Tables["squidConfAccess"].NewRow();

                    // Squid applies http_access rules in order and stops at the first match.
                    // Allowing "manager localhost" must therefore come before the plain "deny
                    // manager" row.
                    order = order + 1;
                    tmpRow["type"] = "http_access";
                    tmpRow["order"] = order;
                    tmpRow["allow"] = "allow";
                    tmpRow["values"] = "manager localhost";
                    tmpRow["base"] = "true";
                    this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                order = order + 1;
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                    tmpRow["type"] = "http_access";
                    tmpRow["order"] = order;
                    tmpRow["allow"] = "deny";
                    tmpRow["values"] = "manager";
                    tmpRow["base"] = "true";
                    this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);
				
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                order = order + 1;
                tmpRow["type"] = "http_access";
                tmpRow["order"] = order;
                tmpRow["allow"] = "deny";
                tmpRow["values"] = "!Safe_ports";
                tmpRow["base"] = "true";
                this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);
			
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                order = order + 1;
                tmpRow["type"] = "http_access";
                tmpRow["order"] = order;
                tmpRow["allow"] = "deny";
                tmpRow["values"] = "CONNECT !SSL_ports";
                tmpRow["base"] = "true";
                this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                order = order + 1;
                tmpRow["type"] = "http_access";
                tmpRow["order"] = order;
                tmpRow["allow"] = "allow";
                tmpRow["values"] = "PURGE localhost";
                tmpRow["base"] = "true";
                this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                order = order + 1;
                tmpRow["type"] = "http_access";
                tmpRow["order"] = order;
                tmpRow["allow"] = "deny";
                tmpRow["values"] = "PURGE";
                tmpRow["base"] = "true";
                this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

				for (int ll = 0; ll < lbxIPs.Items.Count; ll++)
				{
					if (lbxIPs.CheckedIndices.Contains(ll))
					{
                        al.Add(new ACLObject("localnetwork" + ll.ToString(), "src", lbxIPs.Items[ll].ToString(), "", ""));

                        // we're going to allow the local networks..

                        order = order + 1;
                        tmpRow = conf.Tables["squidConfAccess"].NewRow();
                        tmpRow["type"] = "http_access";
                        tmpRow["order"] = order;
                        tmpRow["allow"] = "allow";
                        tmpRow["values"] = "localnetwork" + ll.ToString();
                        // The network rules are marked base "false", unlike the fixed rules around
                        // them.
                        tmpRow["base"] = "false";
                        this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

					}
					
				}

                // squidConfLines rows hold whole configuration lines in the single line column.
                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "hierarchy_stoplist cgi-bin ?";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                order = order + 1;
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                    tmpRow["type"] = "no_cache";
                    tmpRow["order"] = order;
                    tmpRow["allow"] = "deny";
                    tmpRow["values"] = "QUERY";
                    tmpRow["base"] = "true";
                    this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "refresh_pattern ^ftp:		1440	20%	10080";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "refresh_pattern ^gopher:	1440	0%	1440";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "refresh_pattern .		0	20%	4320";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                // The catch-all deny comes after every network allow, so any request not matched
                // above is refused.
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                order = order + 1;
                    tmpRow["type"] = "http_access";
                    tmpRow["order"] = order;
                    tmpRow["allow"] = "deny";
                    tmpRow["values"] = "all";
                    tmpRow["base"] = "true";
                    this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                order = order + 1;
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                    tmpRow["type"] = "http_reply_access";
                    tmpRow["order"] = order;
                    tmpRow["allow"] = "allow";
                    tmpRow["values"] = "all";
                    tmpRow["base"] = "true";
                    this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                order = order + 1;
                tmpRow = conf.Tables["squidConfAccess"].NewRow();
                tmpRow["type"] = "icp_access";
                tmpRow["order"] = order;
                tmpRow["allow"] = "deny";
                tmpRow["values"] = "all";
                tmpRow["base"] = "true";
                this.conf.Tables["squidConfAccess"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "coredump_dir c:/squid/var/cache";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                // Adds a row whose line column is never set.
                tmpRow = conf.Tables["squidConfLines"].NewRow();
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                // A single ufs cache directory. Its size comes from numSpace, with 16 first-level
                // and 256 second-level subdirectories.
                tmpRow = conf.Tables["squidConfCaches"].NewRow();
                tmpRow["type"] = "ufs";
                tmpRow["dir"] = "c:/squid/var/cache";
                tmpRow["size"] = this.numSpace.Value.ToString();
                tmpRow["l1"] = "16";
                tmpRow["l2"] = "256";
                this.conf.Tables["squidConfCaches"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                // For example, numMem at 64 gives "cache_mem 64 MB".
                tmpRow["line"] = "cache_mem " + this.numMem.Value.ToString() + " MB";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

                tmpRow = conf.Tables["squidConfLines"].NewRow();
                tmpRow["line"] = "dns_testnames localhost";
                this.conf.Tables["squidConfLines"].Rows.Add(tmpRow);

				foreach(ACLObject a in al)
				{
                    this.conf.Tables["squidConfACLs"].Rows.Add(classes.AddACL(a, this.conf.Tables["squidConfACLs"].NewRow()));
				}

                tmpRow = conf.Tables["squidConfConfig"].NewRow();
					// These text boxes can be read here because the whole block runs on the UI
					// thread through Invoke.
					tmpRow["serviceName"] = txtServiceName.Text;
					tmpRow["emailAddress"] = txtEmail.Text;
					tmpRow["hostname"] = txtHostName.Text;

                    // enterprise level technology for finding your dns servers...

					Process p = new Process();
					p.StartInfo.CreateNoWindow=true;
					p.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
					p.StartInfo.FileName="ipconfig";
					p.StartInfo.Arguments="/all";
					p.StartInfo.RedirectStandardOutput=true;
					// Output can be redirected only when UseShellExecute is false.
					p.StartInfo.UseShellExecute=false;
					p.Start();

					// The output is read before the wait, so a long one cannot fill the pipe and
					// stall ipconfig.
					StringReader output = new StringReader(p.StandardOutput.ReadToEnd());
					p.WaitForExit();
					
					ArrayList servers = new ArrayList();
					string strLine;
					while ((strLine = output.ReadLine()) != null) 
					{
						if (strLine.Trim().StartsWith("DNS Servers"))
						{
							string[] temp;
							string srv = strLine.Trim();

							temp = srv.Split(' ');
							servers.Add(temp[temp.Length -1]);
						}
					}

					string dnsSrvs = "";
					foreach(string server in servers)
					{
						dnsSrvs = dnsSrvs + " " + server ;
					}

					tmpRow["dns_nameservers"] = dnsSrvs;
					
					 
                    this.conf.Tables["squidConfConfig"].Rows.Add(tmpRow);

				

				// Reached only if every row above was added without an exception.
				finished = true;

			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message + "\r\n" + x.Source + "\r\n" + x.StackTrace + "\r\n" + x.TargetSite,"Kraken Config Alert",MessageBoxButtons.OK,MessageBoxIcon.Error );	
			}
			});

            // write a config to disc..

            try
            {
                // The mime copy and the squid.conf write share one try, and any failure is
                // silenced. A mime.conf of an earlier setup is replaced.
                File.Copy("c:\\squid\\etc\\mime.conf.default", "c:\\squid\\etc\\mime.conf", true);
                StreamWriter sw = new StreamWriter("c:\\squid\\etc\\squid.conf");
                // conf is passed by reference, and StreamWriter replaces any existing squid.conf
                // with the generated text.
                sw.Write(classes.generateConfigForDisplay(ref conf));
                sw.Close();
            }
            catch { }

            // Item 0 is "Creating Configuration". It is ticked whether or not the file steps
            // succeeded.
            this.Invoke((MethodInvoker)delegate { clbxCommit.SetItemChecked(0, true); });

            // install a service using squid -i -n service

            this.Invoke((MethodInvoker)delegate { this.clbxCommit.Items.Add("Installing Service"); });

            Process p2 = new Process();
            p2.StartInfo.CreateNoWindow = true;
            p2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p2.StartInfo.FileName = "squid.exe";
            p2.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
            
            // Double quotes are removed from the name so it can sit inside quotes. For example,
            // squidNT2 gives: -i -n "squidNT2". The exit code is not read, and item 1 is ticked
            // once the process exits.
            p2.StartInfo.Arguments = "-i -n \"" + serviceName.Replace("\"", "") + "\"";
            p2.Start();
            p2.WaitForExit();

            this.Invoke((MethodInvoker)delegate { this.clbxCommit.SetItemChecked(1, true); });
            // create the cache dirs using squid -z

            this.Invoke((MethodInvoker)delegate { this.clbxCommit.Items.Add("Creating Cache Directories"); });
            p2 = new Process();
            p2.StartInfo.CreateNoWindow = true;
            p2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p2.StartInfo.FileName = "squid.exe";
            p2.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
            // The same quoting applies to the -z run. Item 2 is ticked once it exits.
            p2.StartInfo.Arguments = "-z \"" + serviceName.Replace("\"", "") + "\"";
            p2.Start();
            p2.WaitForExit();

            this.Invoke((MethodInvoker)delegate { this.clbxCommit.SetItemChecked(2, true); });

			// service all installed..

			if (startNow)
			{
			// start the service if we need to.

    		ServiceController [] scServices;
            scServices = ServiceController.GetServices();
			
			// The installed service is found by DisplayName equal to serviceName. If no service
			// matches, no "Starting Service" item is added and item 3 is never ticked.
			foreach (ServiceController scTemp in scServices)
			{
                // Declared inside the loop, so each matching service gets its own poll count.
                int tCounter = 0;
				if (scTemp.DisplayName ==  serviceName)
					{
						
                    this.Invoke((MethodInvoker)delegate { this.clbxCommit.Items.Add("Starting Service"); });

					// One second after Start, then up to three more one-second polls, about four
					// seconds in all. Refresh is needed before each read because ServiceController
					// caches Status.
					scTemp.Start();
                    Thread.Sleep(1000);
                    scTemp.Refresh();

					while (scTemp.Status  != ServiceControllerStatus.Running  &&  tCounter < 3)
						{
							tCounter = tCounter + 1;

							Thread.Sleep(1000);
							scTemp.Refresh();
						}


					if (scTemp.Status  != ServiceControllerStatus.Running)
					{
						MessageBox.Show("Unable to start service, please consult cache.log and email support","Kraken Config Alert",MessageBoxButtons.OK,MessageBoxIcon.Error );	
					}
					else
						{
                            // Item 3 is ticked only when the service reports Running.
                            this.Invoke((MethodInvoker)delegate { this.clbxCommit.SetItemChecked(3, true); });
						}
					}


            }
			}

            // Shown whether or not each step succeeded. Next then reads Close, so a further click
            // does not start another commit thread.
            MessageBox.Show("Setup Complete");
            this.Invoke((MethodInvoker)delegate {
            cmdNext.Text = "Close";
             cmdNext.Enabled = true;
            });
            

		}

		/// <summary>
		/// Steps back one page and lowers the bar by one. It disables Back at index 0, and on any
		/// other page it restores the Next label. For example, going back from index 4, which shows
		/// Commit, to index 3 shows Next again.
		/// </summary>
		private void cmdBack_Click(object sender, System.EventArgs e)
		{
			if (tabControl.SelectedIndex != 0)
			{
				tabControl.SelectedIndex = tabControl.SelectedIndex - 1;
				pb1.Value = pb1.Value - 1;

				if (tabControl.SelectedIndex == 0)
				{
					cmdBack.Enabled = false;
				}
				else
				{
					cmdNext.Text = "Next";
				}
			}
		}
	}
}
