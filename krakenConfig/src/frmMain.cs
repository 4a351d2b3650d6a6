/*
 * Main builds one config object and, unless its quit flag is set, opens this window around it.
 * Every tab reads its controls from that shared object through fillAll and the smaller fill
 * methods, and each button or change handler calls one config or classes method, then refills the
 * lists it touched. The loading flag keeps change handlers from writing back while fillAll sets
 * controls. A ten-second timer refreshes the monitor tab only while that tab is selected and
 * enabled.
 */
using System;
using System.Windows.Forms;

namespace Kraken_Config {
	/// <summary>
	/// The main window: a tab for each area of the configuration, each control calling the config
	/// method it names. Apply Settings saves every tab's edits through ApplyConfig.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form {
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabService;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblMem;
		private System.Windows.Forms.Button cmdStart;
		private System.Windows.Forms.Button cmdStop;
		private System.Windows.Forms.Button cmdRestart;
		private System.Windows.Forms.Button cmdInstall;
		private System.Windows.Forms.Button cmdRemove;
		private System.Windows.Forms.TabPage tabConfiguration;
		private System.Windows.Forms.TextBox txtConfig;
		private System.Windows.Forms.Button cmdApplyConfig;
		private System.Windows.Forms.TabPage tabAccess;
		private System.Windows.Forms.ListBox lbxRules;
		private System.Windows.Forms.Button cmdUp;
		private System.Windows.Forms.Button cmdDown;
		private System.Windows.Forms.Button cmdDelete;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cboType;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtValues;
		private System.Windows.Forms.CheckBox chbxAllow;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox txtComment;
		private System.Windows.Forms.Button cmdAdd;
		private System.Windows.Forms.Button cmdSave;
		private System.Windows.Forms.TabPage tabCaches;
		private System.Windows.Forms.ListBox lbxCaches;
		private System.Windows.Forms.Button cmdNewCache;
		private System.Windows.Forms.Button cmdRemoveCache;
		private System.Windows.Forms.Button cmdClearCache;
		private System.Windows.Forms.TabPage tabMonitor;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblHTTPRequests;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label lblRequestsMin;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label lblUptime;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label lblClients;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label lblCacheInMemory;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label lblCacheUsage;
		private System.Windows.Forms.DataGrid dgActiveRequests;
		private System.Windows.Forms.TextBox txtPurge;
		private System.Windows.Forms.Button cmdPurge;
		private System.Windows.Forms.Button cmdRefreshMonitor;
		private System.Windows.Forms.TabPage tabBlockedSites;
		private System.Windows.Forms.CheckBox chbxBlock;
		private System.Windows.Forms.ListBox lbxBlocked;
		private System.Windows.Forms.TextBox txtBlocked;
		private System.Windows.Forms.Button cmdAddBlocked;
		private System.Windows.Forms.Button cmdRemoveBlocked;
		private System.Windows.Forms.Button cmdRemoveAllBlocked;
		private System.Windows.Forms.Button cmdDownloadBlocked;
		private System.Windows.Forms.TabPage tabNetwork;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox txtHostName;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.ListBox lbxDNS;
		private System.Windows.Forms.TextBox txtDNS;
		private System.Windows.Forms.Button cmdAddDNS;
		private System.Windows.Forms.Button cmdRemoveDNS;
		private System.Windows.Forms.CheckBox chbxWindowsUpdate;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox txtAlertEmail;
		private System.Windows.Forms.CheckBox chbxRealTimeEmail;
		private System.Windows.Forms.ListBox lbxLog;
		private System.Windows.Forms.Button cmdViewLog;
		private System.Windows.Forms.Button cmdClearLog;
		private System.Windows.Forms.Button cmdRotateLogs;
		private System.Windows.Forms.TabPage tabAuthentication;
		private System.Windows.Forms.RadioButton rbNone;
		private System.Windows.Forms.RadioButton rbNCSA;
		private System.Windows.Forms.RadioButton rbNTLM;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox txtAuthGroup;
		private System.Windows.Forms.ListBox lbxUsers;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button cmdAddUser;
		private System.Windows.Forms.Button cmdChangePassword;
		private System.Windows.Forms.Button cmdDeleteUser;
		private System.Windows.Forms.Button cmdDownloadHelper;
		private System.Windows.Forms.Button cmdApply;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuLicense;
		private System.Windows.Forms.Timer tmrMonitor;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The licence and cache dialogs receive this same object, so their edits land in the state
		/// this window reads.
		/// </summary>
		private config conf;
		// Set while the controls are filled from conf, so their change events do not write back.
		private bool loading;

		public frmMain(config conf) {
			InitializeComponent();
			this.conf = conf;
			// These are the rule types offered for new rules; the DropDownList style set in
			// InitializeComponent stops free text, and index 0 makes src the default.
			cboType.Items.AddRange(new object[] { "src", "dst", "srcdomain", "dstdomain", "url_regex", "urlpath_regex", "port", "proto", "method", "browser", "time", "proxy_auth" });
			cboType.SelectedIndex = 0;
			// Without a licence key, an expired trial disables the monitoring features.
			if (conf.getLicenseStatus() == "" && conf.getLicenseDaysRemaining() > 0) {
				// This runs when the licence status is blank and more than zero days remain; the
				// timer tick also checks tabMonitor.Enabled, so the monitor is not polled while
				// the tab is disabled.
				tabMonitor.Enabled = false;
				tabLog.Enabled = false;
			}
			// This runs after InitializeComponent has wired the change handlers, which is why
			// fillAll must raise loading around its assignments.
			fillAll();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabService = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblMem = new System.Windows.Forms.Label();
			this.cmdStart = new System.Windows.Forms.Button();
			this.cmdStop = new System.Windows.Forms.Button();
			this.cmdRestart = new System.Windows.Forms.Button();
			this.cmdInstall = new System.Windows.Forms.Button();
			this.cmdRemove = new System.Windows.Forms.Button();
			this.tabConfiguration = new System.Windows.Forms.TabPage();
			this.txtConfig = new System.Windows.Forms.TextBox();
			this.cmdApplyConfig = new System.Windows.Forms.Button();
			this.tabAccess = new System.Windows.Forms.TabPage();
			this.lbxRules = new System.Windows.Forms.ListBox();
			this.cmdUp = new System.Windows.Forms.Button();
			this.cmdDown = new System.Windows.Forms.Button();
			this.cmdDelete = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cboType = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtValues = new System.Windows.Forms.TextBox();
			this.chbxAllow = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtComment = new System.Windows.Forms.TextBox();
			this.cmdAdd = new System.Windows.Forms.Button();
			this.cmdSave = new System.Windows.Forms.Button();
			this.tabCaches = new System.Windows.Forms.TabPage();
			this.lbxCaches = new System.Windows.Forms.ListBox();
			this.cmdNewCache = new System.Windows.Forms.Button();
			this.cmdRemoveCache = new System.Windows.Forms.Button();
			this.cmdClearCache = new System.Windows.Forms.Button();
			this.tabMonitor = new System.Windows.Forms.TabPage();
			this.label7 = new System.Windows.Forms.Label();
			this.lblHTTPRequests = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.lblRequestsMin = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.lblUptime = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.lblClients = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.lblCacheInMemory = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.lblCacheUsage = new System.Windows.Forms.Label();
			this.dgActiveRequests = new System.Windows.Forms.DataGrid();
			this.txtPurge = new System.Windows.Forms.TextBox();
			this.cmdPurge = new System.Windows.Forms.Button();
			this.cmdRefreshMonitor = new System.Windows.Forms.Button();
			this.tabBlockedSites = new System.Windows.Forms.TabPage();
			this.chbxBlock = new System.Windows.Forms.CheckBox();
			this.lbxBlocked = new System.Windows.Forms.ListBox();
			this.txtBlocked = new System.Windows.Forms.TextBox();
			this.cmdAddBlocked = new System.Windows.Forms.Button();
			this.cmdRemoveBlocked = new System.Windows.Forms.Button();
			this.cmdRemoveAllBlocked = new System.Windows.Forms.Button();
			this.cmdDownloadBlocked = new System.Windows.Forms.Button();
			this.tabNetwork = new System.Windows.Forms.TabPage();
			this.label13 = new System.Windows.Forms.Label();
			this.txtHostName = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.lbxDNS = new System.Windows.Forms.ListBox();
			this.txtDNS = new System.Windows.Forms.TextBox();
			this.cmdAddDNS = new System.Windows.Forms.Button();
			this.cmdRemoveDNS = new System.Windows.Forms.Button();
			this.chbxWindowsUpdate = new System.Windows.Forms.CheckBox();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.label15 = new System.Windows.Forms.Label();
			this.txtAlertEmail = new System.Windows.Forms.TextBox();
			this.chbxRealTimeEmail = new System.Windows.Forms.CheckBox();
			this.lbxLog = new System.Windows.Forms.ListBox();
			this.cmdViewLog = new System.Windows.Forms.Button();
			this.cmdClearLog = new System.Windows.Forms.Button();
			this.cmdRotateLogs = new System.Windows.Forms.Button();
			this.tabAuthentication = new System.Windows.Forms.TabPage();
			this.rbNone = new System.Windows.Forms.RadioButton();
			this.rbNCSA = new System.Windows.Forms.RadioButton();
			this.rbNTLM = new System.Windows.Forms.RadioButton();
			this.label16 = new System.Windows.Forms.Label();
			this.txtAuthGroup = new System.Windows.Forms.TextBox();
			this.lbxUsers = new System.Windows.Forms.ListBox();
			this.label17 = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.cmdAddUser = new System.Windows.Forms.Button();
			this.cmdChangePassword = new System.Windows.Forms.Button();
			this.cmdDeleteUser = new System.Windows.Forms.Button();
			this.cmdDownloadHelper = new System.Windows.Forms.Button();
			this.cmdApply = new System.Windows.Forms.Button();
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuLicense = new System.Windows.Forms.MenuItem();
			this.tmrMonitor = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabService);
			this.tabControl.Controls.Add(this.tabConfiguration);
			this.tabControl.Controls.Add(this.tabAccess);
			this.tabControl.Controls.Add(this.tabCaches);
			this.tabControl.Controls.Add(this.tabMonitor);
			this.tabControl.Controls.Add(this.tabBlockedSites);
			this.tabControl.Controls.Add(this.tabNetwork);
			this.tabControl.Controls.Add(this.tabLog);
			this.tabControl.Controls.Add(this.tabAuthentication);
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(544, 344);
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// tabService
			// 
			this.tabService.Controls.Add(this.label1);
			this.tabService.Controls.Add(this.lblState);
			this.tabService.Controls.Add(this.label2);
			this.tabService.Controls.Add(this.lblMem);
			this.tabService.Controls.Add(this.cmdStart);
			this.tabService.Controls.Add(this.cmdStop);
			this.tabService.Controls.Add(this.cmdRestart);
			this.tabService.Controls.Add(this.cmdInstall);
			this.tabService.Controls.Add(this.cmdRemove);
			this.tabService.Name = "tabService";
			this.tabService.Text = "Service";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 23);
			this.label1.Text = "Service State";
			// 
			// lblState
			// 
			this.lblState.Location = new System.Drawing.Point(120, 16);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(200, 23);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 23);
			this.label2.Text = "Memory Used";
			// 
			// lblMem
			// 
			this.lblMem.Location = new System.Drawing.Point(120, 40);
			this.lblMem.Name = "lblMem";
			this.lblMem.Size = new System.Drawing.Size(200, 23);
			// 
			// cmdStart
			// 
			this.cmdStart.Location = new System.Drawing.Point(16, 80);
			this.cmdStart.Name = "cmdStart";
			this.cmdStart.Size = new System.Drawing.Size(96, 23);
			this.cmdStart.Text = "Start";
			this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
			// 
			// cmdStop
			// 
			this.cmdStop.Location = new System.Drawing.Point(120, 80);
			this.cmdStop.Name = "cmdStop";
			this.cmdStop.Size = new System.Drawing.Size(96, 23);
			this.cmdStop.Text = "Stop";
			this.cmdStop.Click += new System.EventHandler(this.cmdStop_Click);
			// 
			// cmdRestart
			// 
			this.cmdRestart.Location = new System.Drawing.Point(224, 80);
			this.cmdRestart.Name = "cmdRestart";
			this.cmdRestart.Size = new System.Drawing.Size(96, 23);
			this.cmdRestart.Text = "Restart";
			this.cmdRestart.Click += new System.EventHandler(this.cmdRestart_Click);
			// 
			// cmdInstall
			// 
			this.cmdInstall.Location = new System.Drawing.Point(16, 112);
			this.cmdInstall.Name = "cmdInstall";
			this.cmdInstall.Size = new System.Drawing.Size(96, 23);
			this.cmdInstall.Text = "Install Service";
			this.cmdInstall.Click += new System.EventHandler(this.cmdInstall_Click);
			// 
			// cmdRemove
			// 
			this.cmdRemove.Location = new System.Drawing.Point(120, 112);
			this.cmdRemove.Name = "cmdRemove";
			this.cmdRemove.Size = new System.Drawing.Size(96, 23);
			this.cmdRemove.Text = "Remove Service";
			this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
			// 
			// tabConfiguration
			// 
			this.tabConfiguration.Controls.Add(this.txtConfig);
			this.tabConfiguration.Controls.Add(this.cmdApplyConfig);
			this.tabConfiguration.Name = "tabConfiguration";
			this.tabConfiguration.Text = "Configuration";
			// 
			// txtConfig
			// 
			this.txtConfig.Location = new System.Drawing.Point(8, 8);
			this.txtConfig.Name = "txtConfig";
			this.txtConfig.Size = new System.Drawing.Size(520, 272);
			// 
			// cmdApplyConfig
			// 
			this.cmdApplyConfig.Location = new System.Drawing.Point(440, 288);
			this.cmdApplyConfig.Name = "cmdApplyConfig";
			this.cmdApplyConfig.Size = new System.Drawing.Size(88, 23);
			this.cmdApplyConfig.Text = "Apply";
			this.cmdApplyConfig.Click += new System.EventHandler(this.cmdApplyConfig_Click);
			// 
			// tabAccess
			// 
			this.tabAccess.Controls.Add(this.lbxRules);
			this.tabAccess.Controls.Add(this.cmdUp);
			this.tabAccess.Controls.Add(this.cmdDown);
			this.tabAccess.Controls.Add(this.cmdDelete);
			this.tabAccess.Controls.Add(this.label3);
			this.tabAccess.Controls.Add(this.txtName);
			this.tabAccess.Controls.Add(this.label4);
			this.tabAccess.Controls.Add(this.cboType);
			this.tabAccess.Controls.Add(this.label5);
			this.tabAccess.Controls.Add(this.txtValues);
			this.tabAccess.Controls.Add(this.chbxAllow);
			this.tabAccess.Controls.Add(this.label6);
			this.tabAccess.Controls.Add(this.txtComment);
			this.tabAccess.Controls.Add(this.cmdAdd);
			this.tabAccess.Controls.Add(this.cmdSave);
			this.tabAccess.Name = "tabAccess";
			this.tabAccess.Text = "Access";
			// 
			// lbxRules
			// 
			this.lbxRules.Location = new System.Drawing.Point(8, 8);
			this.lbxRules.Name = "lbxRules";
			this.lbxRules.Size = new System.Drawing.Size(256, 264);
			this.lbxRules.SelectedIndexChanged += new System.EventHandler(this.lbxRules_SelectedIndexChanged);
			// 
			// cmdUp
			// 
			this.cmdUp.Location = new System.Drawing.Point(8, 280);
			this.cmdUp.Name = "cmdUp";
			this.cmdUp.Size = new System.Drawing.Size(56, 23);
			this.cmdUp.Text = "Up";
			this.cmdUp.Click += new System.EventHandler(this.cmdUp_Click);
			// 
			// cmdDown
			// 
			this.cmdDown.Location = new System.Drawing.Point(72, 280);
			this.cmdDown.Name = "cmdDown";
			this.cmdDown.Size = new System.Drawing.Size(56, 23);
			this.cmdDown.Text = "Down";
			this.cmdDown.Click += new System.EventHandler(this.cmdDown_Click);
			// 
			// cmdDelete
			// 
			this.cmdDelete.Location = new System.Drawing.Point(136, 280);
			this.cmdDelete.Name = "cmdDelete";
			this.cmdDelete.Size = new System.Drawing.Size(56, 23);
			this.cmdDelete.Text = "Delete";
			this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(280, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 23);
			this.label3.Text = "Name";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(352, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(176, 20);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(280, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 23);
			this.label4.Text = "Type";
			// 
			// cboType
			// 
			this.cboType.Location = new System.Drawing.Point(352, 40);
			this.cboType.Name = "cboType";
			this.cboType.Size = new System.Drawing.Size(176, 21);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(280, 72);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 23);
			this.label5.Text = "Values";
			// 
			// txtValues
			// 
			this.txtValues.Location = new System.Drawing.Point(352, 72);
			this.txtValues.Name = "txtValues";
			this.txtValues.Size = new System.Drawing.Size(176, 20);
			// 
			// chbxAllow
			// 
			this.chbxAllow.Location = new System.Drawing.Point(352, 104);
			this.chbxAllow.Name = "chbxAllow";
			this.chbxAllow.Size = new System.Drawing.Size(176, 24);
			this.chbxAllow.Text = "Allow";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(280, 136);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 23);
			this.label6.Text = "Comment";
			// 
			// txtComment
			// 
			this.txtComment.Location = new System.Drawing.Point(352, 136);
			this.txtComment.Name = "txtComment";
			this.txtComment.Size = new System.Drawing.Size(176, 20);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Location = new System.Drawing.Point(352, 168);
			this.cmdAdd.Name = "cmdAdd";
			this.cmdAdd.Size = new System.Drawing.Size(80, 23);
			this.cmdAdd.Text = "Add";
			this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
			// 
			// cmdSave
			// 
			this.cmdSave.Location = new System.Drawing.Point(448, 168);
			this.cmdSave.Name = "cmdSave";
			this.cmdSave.Size = new System.Drawing.Size(80, 23);
			this.cmdSave.Text = "Save";
			this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
			// 
			// tabCaches
			// 
			this.tabCaches.Controls.Add(this.lbxCaches);
			this.tabCaches.Controls.Add(this.cmdNewCache);
			this.tabCaches.Controls.Add(this.cmdRemoveCache);
			this.tabCaches.Controls.Add(this.cmdClearCache);
			this.tabCaches.Name = "tabCaches";
			this.tabCaches.Text = "Caches";
			// 
			// lbxCaches
			// 
			this.lbxCaches.Location = new System.Drawing.Point(8, 8);
			this.lbxCaches.Name = "lbxCaches";
			this.lbxCaches.Size = new System.Drawing.Size(400, 264);
			// 
			// cmdNewCache
			// 
			this.cmdNewCache.Location = new System.Drawing.Point(424, 8);
			this.cmdNewCache.Name = "cmdNewCache";
			this.cmdNewCache.Size = new System.Drawing.Size(104, 23);
			this.cmdNewCache.Text = "New";
			this.cmdNewCache.Click += new System.EventHandler(this.cmdNewCache_Click);
			// 
			// cmdRemoveCache
			// 
			this.cmdRemoveCache.Location = new System.Drawing.Point(424, 40);
			this.cmdRemoveCache.Name = "cmdRemoveCache";
			this.cmdRemoveCache.Size = new System.Drawing.Size(104, 23);
			this.cmdRemoveCache.Text = "Remove";
			this.cmdRemoveCache.Click += new System.EventHandler(this.cmdRemoveCache_Click);
			// 
			// cmdClearCache
			// 
			this.cmdClearCache.Location = new System.Drawing.Point(424, 72);
			this.cmdClearCache.Name = "cmdClearCache";
			this.cmdClearCache.Size = new System.Drawing.Size(104, 23);
			this.cmdClearCache.Text = "Clear Cache";
			this.cmdClearCache.Click += new System.EventHandler(this.cmdClearCache_Click);
			// 
			// tabMonitor
			// 
			this.tabMonitor.Controls.Add(this.label7);
			this.tabMonitor.Controls.Add(this.lblHTTPRequests);
			this.tabMonitor.Controls.Add(this.label8);
			this.tabMonitor.Controls.Add(this.lblRequestsMin);
			this.tabMonitor.Controls.Add(this.label9);
			this.tabMonitor.Controls.Add(this.lblUptime);
			this.tabMonitor.Controls.Add(this.label10);
			this.tabMonitor.Controls.Add(this.lblClients);
			this.tabMonitor.Controls.Add(this.label11);
			this.tabMonitor.Controls.Add(this.lblCacheInMemory);
			this.tabMonitor.Controls.Add(this.label12);
			this.tabMonitor.Controls.Add(this.lblCacheUsage);
			this.tabMonitor.Controls.Add(this.dgActiveRequests);
			this.tabMonitor.Controls.Add(this.txtPurge);
			this.tabMonitor.Controls.Add(this.cmdPurge);
			this.tabMonitor.Controls.Add(this.cmdRefreshMonitor);
			this.tabMonitor.Name = "tabMonitor";
			this.tabMonitor.Text = "Monitor";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(160, 20);
			this.label7.Text = "HTTP Requests";
			// 
			// lblHTTPRequests
			// 
			this.lblHTTPRequests.Location = new System.Drawing.Point(168, 8);
			this.lblHTTPRequests.Name = "lblHTTPRequests";
			this.lblHTTPRequests.Size = new System.Drawing.Size(96, 20);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 28);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(160, 20);
			this.label8.Text = "Requests per Minute";
			// 
			// lblRequestsMin
			// 
			this.lblRequestsMin.Location = new System.Drawing.Point(168, 28);
			this.lblRequestsMin.Name = "lblRequestsMin";
			this.lblRequestsMin.Size = new System.Drawing.Size(96, 20);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 48);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(160, 20);
			this.label9.Text = "Up Time";
			// 
			// lblUptime
			// 
			this.lblUptime.Location = new System.Drawing.Point(168, 48);
			this.lblUptime.Name = "lblUptime";
			this.lblUptime.Size = new System.Drawing.Size(96, 20);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(272, 8);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(160, 20);
			this.label10.Text = "Clients";
			// 
			// lblClients
			// 
			this.lblClients.Location = new System.Drawing.Point(432, 8);
			this.lblClients.Name = "lblClients";
			this.lblClients.Size = new System.Drawing.Size(96, 20);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(272, 28);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(160, 20);
			this.label11.Text = "Cache in Memory";
			// 
			// lblCacheInMemory
			// 
			this.lblCacheInMemory.Location = new System.Drawing.Point(432, 28);
			this.lblCacheInMemory.Name = "lblCacheInMemory";
			this.lblCacheInMemory.Size = new System.Drawing.Size(96, 20);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(272, 48);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(160, 20);
			this.label12.Text = "Cache on Disk";
			// 
			// lblCacheUsage
			// 
			this.lblCacheUsage.Location = new System.Drawing.Point(432, 48);
			this.lblCacheUsage.Name = "lblCacheUsage";
			this.lblCacheUsage.Size = new System.Drawing.Size(96, 20);
			// 
			// dgActiveRequests
			// 
			this.dgActiveRequests.Location = new System.Drawing.Point(8, 76);
			this.dgActiveRequests.Name = "dgActiveRequests";
			this.dgActiveRequests.Size = new System.Drawing.Size(520, 172);
			// 
			// txtPurge
			// 
			this.txtPurge.Location = new System.Drawing.Point(8, 256);
			this.txtPurge.Name = "txtPurge";
			this.txtPurge.Size = new System.Drawing.Size(320, 20);
			// 
			// cmdPurge
			// 
			this.cmdPurge.Location = new System.Drawing.Point(336, 256);
			this.cmdPurge.Name = "cmdPurge";
			this.cmdPurge.Size = new System.Drawing.Size(88, 23);
			this.cmdPurge.Text = "Purge";
			this.cmdPurge.Click += new System.EventHandler(this.cmdPurge_Click);
			// 
			// cmdRefreshMonitor
			// 
			this.cmdRefreshMonitor.Location = new System.Drawing.Point(440, 256);
			this.cmdRefreshMonitor.Name = "cmdRefreshMonitor";
			this.cmdRefreshMonitor.Size = new System.Drawing.Size(88, 23);
			this.cmdRefreshMonitor.Text = "Refresh";
			this.cmdRefreshMonitor.Click += new System.EventHandler(this.cmdRefreshMonitor_Click);
			// 
			// tabBlockedSites
			// 
			this.tabBlockedSites.Controls.Add(this.chbxBlock);
			this.tabBlockedSites.Controls.Add(this.lbxBlocked);
			this.tabBlockedSites.Controls.Add(this.txtBlocked);
			this.tabBlockedSites.Controls.Add(this.cmdAddBlocked);
			this.tabBlockedSites.Controls.Add(this.cmdRemoveBlocked);
			this.tabBlockedSites.Controls.Add(this.cmdRemoveAllBlocked);
			this.tabBlockedSites.Controls.Add(this.cmdDownloadBlocked);
			this.tabBlockedSites.Name = "tabBlockedSites";
			this.tabBlockedSites.Text = "Blocked Sites";
			// 
			// chbxBlock
			// 
			this.chbxBlock.Location = new System.Drawing.Point(8, 8);
			this.chbxBlock.Name = "chbxBlock";
			this.chbxBlock.Size = new System.Drawing.Size(200, 24);
			this.chbxBlock.Text = "Block these sites";
			this.chbxBlock.CheckedChanged += new System.EventHandler(this.chbxBlock_CheckedChanged);
			// 
			// lbxBlocked
			// 
			this.lbxBlocked.Location = new System.Drawing.Point(8, 40);
			this.lbxBlocked.Name = "lbxBlocked";
			this.lbxBlocked.Size = new System.Drawing.Size(320, 264);
			// 
			// txtBlocked
			// 
			this.txtBlocked.Location = new System.Drawing.Point(336, 40);
			this.txtBlocked.Name = "txtBlocked";
			this.txtBlocked.Size = new System.Drawing.Size(192, 20);
			// 
			// cmdAddBlocked
			// 
			this.cmdAddBlocked.Location = new System.Drawing.Point(336, 72);
			this.cmdAddBlocked.Name = "cmdAddBlocked";
			this.cmdAddBlocked.Size = new System.Drawing.Size(192, 23);
			this.cmdAddBlocked.Text = "Add";
			this.cmdAddBlocked.Click += new System.EventHandler(this.cmdAddBlocked_Click);
			// 
			// cmdRemoveBlocked
			// 
			this.cmdRemoveBlocked.Location = new System.Drawing.Point(336, 104);
			this.cmdRemoveBlocked.Name = "cmdRemoveBlocked";
			this.cmdRemoveBlocked.Size = new System.Drawing.Size(192, 23);
			this.cmdRemoveBlocked.Text = "Remove";
			this.cmdRemoveBlocked.Click += new System.EventHandler(this.cmdRemoveBlocked_Click);
			// 
			// cmdRemoveAllBlocked
			// 
			this.cmdRemoveAllBlocked.Location = new System.Drawing.Point(336, 136);
			this.cmdRemoveAllBlocked.Name = "cmdRemoveAllBlocked";
			this.cmdRemoveAllBlocked.Size = new System.Drawing.Size(192, 23);
			this.cmdRemoveAllBlocked.Text = "Remove All";
			this.cmdRemoveAllBlocked.Click += new System.EventHandler(this.cmdRemoveAllBlocked_Click);
			// 
			// cmdDownloadBlocked
			// 
			this.cmdDownloadBlocked.Location = new System.Drawing.Point(336, 168);
			this.cmdDownloadBlocked.Name = "cmdDownloadBlocked";
			this.cmdDownloadBlocked.Size = new System.Drawing.Size(192, 23);
			this.cmdDownloadBlocked.Text = "Download List";
			this.cmdDownloadBlocked.Click += new System.EventHandler(this.cmdDownloadBlocked_Click);
			// 
			// tabNetwork
			// 
			this.tabNetwork.Controls.Add(this.label13);
			this.tabNetwork.Controls.Add(this.txtHostName);
			this.tabNetwork.Controls.Add(this.label14);
			this.tabNetwork.Controls.Add(this.lbxDNS);
			this.tabNetwork.Controls.Add(this.txtDNS);
			this.tabNetwork.Controls.Add(this.cmdAddDNS);
			this.tabNetwork.Controls.Add(this.cmdRemoveDNS);
			this.tabNetwork.Controls.Add(this.chbxWindowsUpdate);
			this.tabNetwork.Name = "tabNetwork";
			this.tabNetwork.Text = "Network";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(8, 8);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(96, 23);
			this.label13.Text = "Host Name";
			// 
			// txtHostName
			// 
			this.txtHostName.Location = new System.Drawing.Point(112, 8);
			this.txtHostName.Name = "txtHostName";
			this.txtHostName.Size = new System.Drawing.Size(216, 20);
			this.txtHostName.TextChanged += new System.EventHandler(this.txtHostName_TextChanged);
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(8, 40);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(96, 23);
			this.label14.Text = "DNS Servers";
			// 
			// lbxDNS
			// 
			this.lbxDNS.Location = new System.Drawing.Point(112, 40);
			this.lbxDNS.Name = "lbxDNS";
			this.lbxDNS.Size = new System.Drawing.Size(216, 160);
			// 
			// txtDNS
			// 
			this.txtDNS.Location = new System.Drawing.Point(336, 40);
			this.txtDNS.Name = "txtDNS";
			this.txtDNS.Size = new System.Drawing.Size(192, 20);
			// 
			// cmdAddDNS
			// 
			this.cmdAddDNS.Location = new System.Drawing.Point(336, 72);
			this.cmdAddDNS.Name = "cmdAddDNS";
			this.cmdAddDNS.Size = new System.Drawing.Size(192, 23);
			this.cmdAddDNS.Text = "Add";
			this.cmdAddDNS.Click += new System.EventHandler(this.cmdAddDNS_Click);
			// 
			// cmdRemoveDNS
			// 
			this.cmdRemoveDNS.Location = new System.Drawing.Point(336, 104);
			this.cmdRemoveDNS.Name = "cmdRemoveDNS";
			this.cmdRemoveDNS.Size = new System.Drawing.Size(192, 23);
			this.cmdRemoveDNS.Text = "Remove";
			this.cmdRemoveDNS.Click += new System.EventHandler(this.cmdRemoveDNS_Click);
			// 
			// chbxWindowsUpdate
			// 
			this.chbxWindowsUpdate.Location = new System.Drawing.Point(112, 208);
			this.chbxWindowsUpdate.Name = "chbxWindowsUpdate";
			this.chbxWindowsUpdate.Size = new System.Drawing.Size(320, 24);
			this.chbxWindowsUpdate.Text = "Cache Windows Updates";
			this.chbxWindowsUpdate.CheckedChanged += new System.EventHandler(this.chbxWindowsUpdate_CheckedChanged);
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.label15);
			this.tabLog.Controls.Add(this.txtAlertEmail);
			this.tabLog.Controls.Add(this.chbxRealTimeEmail);
			this.tabLog.Controls.Add(this.lbxLog);
			this.tabLog.Controls.Add(this.cmdViewLog);
			this.tabLog.Controls.Add(this.cmdClearLog);
			this.tabLog.Controls.Add(this.cmdRotateLogs);
			this.tabLog.Name = "tabLog";
			this.tabLog.Text = "Log";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(8, 8);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(96, 23);
			this.label15.Text = "Alert Email";
			// 
			// txtAlertEmail
			// 
			this.txtAlertEmail.Location = new System.Drawing.Point(112, 8);
			this.txtAlertEmail.Name = "txtAlertEmail";
			this.txtAlertEmail.Size = new System.Drawing.Size(216, 20);
			this.txtAlertEmail.TextChanged += new System.EventHandler(this.txtAlertEmail_TextChanged);
			// 
			// chbxRealTimeEmail
			// 
			this.chbxRealTimeEmail.Location = new System.Drawing.Point(336, 8);
			this.chbxRealTimeEmail.Name = "chbxRealTimeEmail";
			this.chbxRealTimeEmail.Size = new System.Drawing.Size(192, 24);
			this.chbxRealTimeEmail.Text = "Real Time Email";
			this.chbxRealTimeEmail.CheckedChanged += new System.EventHandler(this.chbxRealTimeEmail_CheckedChanged);
			// 
			// lbxLog
			// 
			this.lbxLog.Location = new System.Drawing.Point(8, 40);
			this.lbxLog.Name = "lbxLog";
			this.lbxLog.Size = new System.Drawing.Size(416, 264);
			// 
			// cmdViewLog
			// 
			this.cmdViewLog.Location = new System.Drawing.Point(432, 40);
			this.cmdViewLog.Name = "cmdViewLog";
			this.cmdViewLog.Size = new System.Drawing.Size(96, 23);
			this.cmdViewLog.Text = "View";
			this.cmdViewLog.Click += new System.EventHandler(this.cmdViewLog_Click);
			// 
			// cmdClearLog
			// 
			this.cmdClearLog.Location = new System.Drawing.Point(432, 72);
			this.cmdClearLog.Name = "cmdClearLog";
			this.cmdClearLog.Size = new System.Drawing.Size(96, 23);
			this.cmdClearLog.Text = "Clear Log";
			this.cmdClearLog.Click += new System.EventHandler(this.cmdClearLog_Click);
			// 
			// cmdRotateLogs
			// 
			this.cmdRotateLogs.Location = new System.Drawing.Point(432, 104);
			this.cmdRotateLogs.Name = "cmdRotateLogs";
			this.cmdRotateLogs.Size = new System.Drawing.Size(96, 23);
			this.cmdRotateLogs.Text = "Rotate Logs";
			this.cmdRotateLogs.Click += new System.EventHandler(this.cmdRotateLogs_Click);
			// 
			// tabAuthentication
			// 
			this.tabAuthentication.Controls.Add(this.rbNone);
			this.tabAuthentication.Controls.Add(this.rbNCSA);
			this.tabAuthentication.Controls.Add(this.rbNTLM);
			this.tabAuthentication.Controls.Add(this.label16);
			this.tabAuthentication.Controls.Add(this.txtAuthGroup);
			this.tabAuthentication.Controls.Add(this.lbxUsers);
			this.tabAuthentication.Controls.Add(this.label17);
			this.tabAuthentication.Controls.Add(this.txtUser);
			this.tabAuthentication.Controls.Add(this.label18);
			this.tabAuthentication.Controls.Add(this.txtPassword);
			this.tabAuthentication.Controls.Add(this.cmdAddUser);
			this.tabAuthentication.Controls.Add(this.cmdChangePassword);
			this.tabAuthentication.Controls.Add(this.cmdDeleteUser);
			this.tabAuthentication.Controls.Add(this.cmdDownloadHelper);
			this.tabAuthentication.Name = "tabAuthentication";
			this.tabAuthentication.Text = "Authentication";
			// 
			// rbNone
			// 
			this.rbNone.Location = new System.Drawing.Point(8, 8);
			this.rbNone.Name = "rbNone";
			this.rbNone.Size = new System.Drawing.Size(96, 24);
			this.rbNone.Text = "None";
			this.rbNone.CheckedChanged += new System.EventHandler(this.rbAuth_CheckedChanged);
			// 
			// rbNCSA
			// 
			this.rbNCSA.Location = new System.Drawing.Point(112, 8);
			this.rbNCSA.Name = "rbNCSA";
			this.rbNCSA.Size = new System.Drawing.Size(96, 24);
			this.rbNCSA.Text = "NCSA";
			this.rbNCSA.CheckedChanged += new System.EventHandler(this.rbAuth_CheckedChanged);
			// 
			// rbNTLM
			// 
			this.rbNTLM.Location = new System.Drawing.Point(216, 8);
			this.rbNTLM.Name = "rbNTLM";
			this.rbNTLM.Size = new System.Drawing.Size(96, 24);
			this.rbNTLM.Text = "NTLM";
			this.rbNTLM.CheckedChanged += new System.EventHandler(this.rbAuth_CheckedChanged);
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(8, 40);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(96, 23);
			this.label16.Text = "NTLM Group";
			// 
			// txtAuthGroup
			// 
			this.txtAuthGroup.Location = new System.Drawing.Point(112, 40);
			this.txtAuthGroup.Name = "txtAuthGroup";
			this.txtAuthGroup.Size = new System.Drawing.Size(216, 20);
			this.txtAuthGroup.TextChanged += new System.EventHandler(this.txtAuthGroup_TextChanged);
			// 
			// lbxUsers
			// 
			this.lbxUsers.Location = new System.Drawing.Point(8, 72);
			this.lbxUsers.Name = "lbxUsers";
			this.lbxUsers.Size = new System.Drawing.Size(208, 232);
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(224, 72);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(96, 23);
			this.label17.Text = "User";
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(328, 72);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(200, 20);
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(224, 104);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(96, 23);
			this.label18.Text = "Password";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(328, 104);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(200, 20);
			// 
			// cmdAddUser
			// 
			this.cmdAddUser.Location = new System.Drawing.Point(328, 136);
			this.cmdAddUser.Name = "cmdAddUser";
			this.cmdAddUser.Size = new System.Drawing.Size(200, 23);
			this.cmdAddUser.Text = "Add User";
			this.cmdAddUser.Click += new System.EventHandler(this.cmdAddUser_Click);
			// 
			// cmdChangePassword
			// 
			this.cmdChangePassword.Location = new System.Drawing.Point(328, 168);
			this.cmdChangePassword.Name = "cmdChangePassword";
			this.cmdChangePassword.Size = new System.Drawing.Size(200, 23);
			this.cmdChangePassword.Text = "Change Password";
			this.cmdChangePassword.Click += new System.EventHandler(this.cmdChangePassword_Click);
			// 
			// cmdDeleteUser
			// 
			this.cmdDeleteUser.Location = new System.Drawing.Point(328, 200);
			this.cmdDeleteUser.Name = "cmdDeleteUser";
			this.cmdDeleteUser.Size = new System.Drawing.Size(200, 23);
			this.cmdDeleteUser.Text = "Delete User";
			this.cmdDeleteUser.Click += new System.EventHandler(this.cmdDeleteUser_Click);
			// 
			// cmdDownloadHelper
			// 
			this.cmdDownloadHelper.Location = new System.Drawing.Point(328, 248);
			this.cmdDownloadHelper.Name = "cmdDownloadHelper";
			this.cmdDownloadHelper.Size = new System.Drawing.Size(200, 23);
			this.cmdDownloadHelper.Text = "Download NCSA Helper";
			this.cmdDownloadHelper.Click += new System.EventHandler(this.cmdDownloadHelper_Click);
			this.txtConfig.Multiline = true;
			this.txtConfig.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtConfig.WordWrap = false;
			this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.txtPassword.PasswordChar = '*';
			this.dgActiveRequests.ReadOnly = true;
			// 
			// cmdApply
			// 
			this.cmdApply.Location = new System.Drawing.Point(440, 360);
			this.cmdApply.Name = "cmdApply";
			this.cmdApply.Size = new System.Drawing.Size(112, 23);
			this.cmdApply.Text = "Apply Settings";
			this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.mnuHelp });
			this.mnuHelp.Index = 0;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.mnuLicense });
			this.mnuHelp.Text = "Help";
			this.mnuLicense.Index = 0;
			this.mnuLicense.Text = "License";
			this.mnuLicense.Click += new System.EventHandler(this.mnuLicense_Click);
			// 
			// tmrMonitor
			// 
			this.tmrMonitor.Enabled = true;
			this.tmrMonitor.Interval = 10000;
			this.tmrMonitor.Tick += new System.EventHandler(this.tmrMonitor_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 392);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.cmdApply);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Menu = this.mnuMain;
			this.Name = "frmMain";
			this.Text = "Kraken Config";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			// Building config may set quit, in which case the window never opens and Main returns.
			config conf = new config();
			if (!conf.quit) {
				Application.Run(new frmMain(conf));
			}
		}

		private void fillAll() {
			// Each assignment below fires the matching CheckedChanged or TextChanged handler; with
			// loading true those handlers skip their conf calls, so a refill never writes back the
			// values it has just read.
			loading = true;
			fillService();
			txtConfig.Text = conf.generateConfigForDisplay();
			fillAccess();
			fillCaches();
			chbxBlock.Checked = conf.getBlockedSitesRedirector();
			fillBlocked();
			txtHostName.Text = conf.getHostName();
			fillDNS();
			chbxWindowsUpdate.Checked = conf.getWindowsUpdateCacheStatus();
			txtAlertEmail.Text = conf.getAlertEmail();
			// The real-time alert setting comes back as text, and only the exact string True
			// checks the box.
			chbxRealTimeEmail.Checked = conf.getAlertEmailStatus() == "True";
			fillLog();
			// One radio button ends up checked for an empty, ncsa or ntlm result; any other value
			// leaves all three unchecked.
			string auth = conf.checkAuthType();
			rbNone.Checked = auth == "";
			rbNCSA.Checked = auth == "ncsa";
			rbNTLM.Checked = auth == "ntlm";
			txtAuthGroup.Text = conf.getAuthGroup();
			fillUsers();
			loading = false;
		}

		private void fillService() {
			lblState.Text = conf.checkSquidServiceState();
			lblMem.Text = conf.checkSquidServiceMem();
		}

		private void fillAccess() {
			lbxRules.Items.Clear();
			lbxRules.Items.AddRange(conf.getNonBaseACLList());
		}

		private void fillCaches() {
			lbxCaches.Items.Clear();
			lbxCaches.Items.AddRange(conf.getCaches());
		}

		private void fillBlocked() {
			lbxBlocked.Items.Clear();
			lbxBlocked.Items.AddRange(conf.getBlockedList());
		}

		private void fillDNS() {
			lbxDNS.Items.Clear();
			// Empty strings from the server list are not shown.
			foreach (string s in conf.getDNSServers()) {
				if (s != "") {
					lbxDNS.Items.Add(s);
				}
			}
		}

		private void fillLog() {
			lbxLog.Items.Clear();
			if (conf.logAvailable()) {
				lbxLog.Items.AddRange(conf.getLogTitles());
			}
		}

		private void fillUsers() {
			lbxUsers.Items.Clear();
			// Users come from classes rather than conf; the returned list is turned into an array
			// for AddRange.
			lbxUsers.Items.AddRange(classes.getNCSAUsers().ToArray());
		}

		private void fillMonitor() {
			// getCacheManagerInfo refreshes the conf fields read below, so it must run first; the
			// grid binds directly to conf.active_requests.
			conf.getCacheManagerInfo();
			lblHTTPRequests.Text = conf.HTTPRequests;
			lblRequestsMin.Text = conf.requestsMin;
			lblUptime.Text = conf.uptime;
			lblClients.Text = conf.noCacheClients;
			lblCacheInMemory.Text = conf.cacheInMemory;
			lblCacheUsage.Text = conf.cacheUsage;
			dgActiveRequests.DataSource = conf.active_requests;
		}

		// The web service's monitor adds to the log while the window is open.
		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Rereads the log titles each time the Log tab is selected, so the list is current
			// when it is shown.
			if (tabControl.SelectedTab == tabLog) {
				fillLog();
			}
		}

		private void cmdApply_Click(object sender, System.EventArgs e) {
			// After applying, every tab is refilled from conf so the controls show what was saved.
			conf.ApplyConfig();
			fillAll();
		}

		private void mnuLicense_Click(object sender, System.EventArgs e) {
			// The dialog is modal and writes straight into conf; nothing on this window is
			// refilled afterwards.
			new frmLicense(conf).ShowDialog();
		}

		private void cmdStart_Click(object sender, System.EventArgs e) {
			// Each service button is followed by fillService, so the state and memory labels show
			// the result.
			conf.startSquid();
			fillService();
		}

		private void cmdStop_Click(object sender, System.EventArgs e) {
			conf.stopSquid();
			fillService();
		}

		private void cmdRestart_Click(object sender, System.EventArgs e) {
			conf.restartSquid();
			fillService();
		}

		private void cmdInstall_Click(object sender, System.EventArgs e) {
			conf.registerSquidService();
			fillService();
		}

		private void cmdRemove_Click(object sender, System.EventArgs e) {
			conf.unregisterSquidService();
			fillService();
		}

		private void cmdApplyConfig_Click(object sender, System.EventArgs e) {
			// The edited text is parsed back into conf before ApplyConfig; fillAll then reloads
			// every tab, including this text box, from the result.
			conf.generateDataSetConfigFromDisplay(txtConfig.Text);
			conf.ApplyConfig();
			fillAll();
		}

		private void lbxRules_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Index -1 means no selection, so the edit boxes keep their text.
			if (lbxRules.SelectedIndex != -1) {
				// getNonBaseACL returns name, values, action and comment at positions 0 to 3; the
				// box is checked only when the action is the text allow.
				string[] acl = conf.getNonBaseACL(lbxRules.SelectedIndex);
				txtName.Text = acl[0];
				txtValues.Text = acl[1];
				chbxAllow.Checked = acl[2] == "allow";
				txtComment.Text = acl[3];
			}
		}

		private void cmdAdd_Click(object sender, System.EventArgs e) {
			// The new rule's name comes from getPossibleACLName, not from txtName, and that same
			// name ties the ACL entry to its http_access line.
			string name = conf.getPossibleACLName();
			string allow = chbxAllow.Checked ? "allow" : "deny";
			conf.AddACL(new ACLObject(name, cboType.Text, txtValues.Text, txtComment.Text, chbxAllow.Checked.ToString()));
			// The field is passed by ref, so commitNewAccess can replace conf.squidConfigCurrent
			// itself.
			classes.commitNewAccess(ref conf.squidConfigCurrent, "http_access", allow, name, false, txtComment.Text);
			fillAccess();
		}

		private void cmdSave_Click(object sender, System.EventArgs e) {
			if (lbxRules.SelectedIndex != -1) {
				// Overwrites the selected rule with the boxes in the same order getNonBaseACL
				// returns them: name, values, action, comment.
				conf.editNonBaseACL(lbxRules.SelectedIndex, new string[] { txtName.Text, txtValues.Text, chbxAllow.Checked.ToString(), txtComment.Text });
				fillAccess();
			}
		}

		// A rule moves among the rules listed here only, never past the base rules around them.
		private void cmdUp_Click(object sender, System.EventArgs e) {
			if (lbxRules.SelectedIndex > 0) {
				conf.incNonBaseACL(lbxRules.SelectedIndex);
				fillAccess();
			}
		}

		private void cmdDown_Click(object sender, System.EventArgs e) {
			// A move needs a selection that is not the last item: with three rules, index 2 cannot
			// move down.
			if (lbxRules.SelectedIndex != -1 && lbxRules.SelectedIndex < lbxRules.Items.Count - 1) {
				conf.decNonBaseACL(lbxRules.SelectedIndex);
				fillAccess();
			}
		}

		private void cmdDelete_Click(object sender, System.EventArgs e) {
			if (lbxRules.SelectedIndex != -1) {
				// The warning only informs; the deletion goes ahead either way.
				if (conf.isAuthNonBaseACL(lbxRules.SelectedIndex)) {
					MessageBox.Show("This rule uses authentication, which will be turned off.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				conf.deleteNonBaseACL(lbxRules.SelectedIndex);
				// fillAll is used rather than fillAccess, so every tab, including the
				// authentication choice, is reread after the delete.
				fillAll();
			}
		}

		private void cmdNewCache_Click(object sender, System.EventArgs e) {
			// The dialog gets conf by reference and edits it directly; only the cache list is
			// refilled when it closes.
			new newCache(ref conf).ShowDialog();
			fillCaches();
		}

		private void cmdRemoveCache_Click(object sender, System.EventArgs e) {
			if (lbxCaches.SelectedIndex != -1) {
				conf.removeCache(lbxCaches.SelectedIndex);
				fillCaches();
			}
		}

		private void cmdClearCache_Click(object sender, System.EventArgs e) {
			conf.clearCache();
		}

		private void tmrMonitor_Tick(object sender, System.EventArgs e) {
			// The timer ticks every 10 seconds whatever tab is open, but polling happens only
			// while the monitor tab is both selected and enabled.
			if (tabControl.SelectedTab == tabMonitor && tabMonitor.Enabled) {
				fillMonitor();
			}
		}

		private void cmdRefreshMonitor_Click(object sender, System.EventArgs e) {
			fillMonitor();
		}

		private void cmdPurge_Click(object sender, System.EventArgs e) {
			conf.purgeCacheObject(txtPurge.Text);
		}

		private void chbxBlock_CheckedChanged(object sender, System.EventArgs e) {
			// Each user toggle calls conf at once; the loading guard skips the toggle made by
			// fillAll.
			if (!loading) {
				if (chbxBlock.Checked) {
					conf.addBlockedSitesRedirector();
				} else {
					conf.removeBlockedSitesRedirector();
				}
			}
		}

		private void cmdAddBlocked_Click(object sender, System.EventArgs e) {
			if (txtBlocked.Text != "") {
				conf.addBlockedSite(txtBlocked.Text);
				fillBlocked();
			}
		}

		private void cmdRemoveBlocked_Click(object sender, System.EventArgs e) {
			if (lbxBlocked.SelectedIndex != -1) {
				// This removes by list position, so the list must follow getBlockedList's order,
				// which fillBlocked keeps by refilling after each change.
				conf.removeBlockedSite(lbxBlocked.SelectedIndex);
				fillBlocked();
			}
		}

		private void cmdRemoveAllBlocked_Click(object sender, System.EventArgs e) {
			conf.removeAllBlockedSite();
			fillBlocked();
		}

		private void cmdDownloadBlocked_Click(object sender, System.EventArgs e) {
			// The list is reread afterwards to show whatever the download changed.
			conf.getBlockedListFromKR();
			fillBlocked();
		}

		private void txtHostName_TextChanged(object sender, System.EventArgs e) {
			if (!loading) {
				// This is called on every keystroke, so conf receives each partial host name as it
				// is typed.
				conf.setHostName(txtHostName.Text);
			}
		}

		private void cmdAddDNS_Click(object sender, System.EventArgs e) {
			if (txtDNS.Text != "") {
				conf.AddDNSServers(txtDNS.Text);
				fillDNS();
			}
		}

		private void cmdRemoveDNS_Click(object sender, System.EventArgs e) {
			if (lbxDNS.SelectedIndex != -1) {
				conf.removeDNSServers(lbxDNS.SelectedIndex);
				fillDNS();
			}
		}

		private void chbxWindowsUpdate_CheckedChanged(object sender, System.EventArgs e) {
			if (!loading) {
				conf.setWindowsUpdateCacheStatus(chbxWindowsUpdate.Checked);
			}
		}

		private void txtAlertEmail_TextChanged(object sender, System.EventArgs e) {
			if (!loading) {
				// The email text goes to the string overload of setAlertEmailStatus; the checkbox
				// below uses the bool overload.
				conf.setAlertEmailStatus(txtAlertEmail.Text);
			}
		}

		private void chbxRealTimeEmail_CheckedChanged(object sender, System.EventArgs e) {
			if (!loading) {
				conf.setAlertEmailStatus(chbxRealTimeEmail.Checked);
			}
		}

		private void cmdViewLog_Click(object sender, System.EventArgs e) {
			conf.displayLogEvent(lbxLog.SelectedIndex);
		}

		private void cmdClearLog_Click(object sender, System.EventArgs e) {
			conf.clearLog();
			fillLog();
		}

		private void cmdRotateLogs_Click(object sender, System.EventArgs e) {
			conf.rotateSquidLogs();
		}

		private void rbAuth_CheckedChanged(object sender, System.EventArgs e) {
			// Switching radio buttons raises CheckedChanged twice, once for the button losing its
			// check and once for the one gaining it; acting only for the checked sender runs the
			// install step once per switch.
			if (!loading && ((RadioButton)sender).Checked) {
				if (rbNCSA.Checked) {
					conf.installHTPasswd();
				} else if (rbNTLM.Checked) {
					conf.installNTLM();
				} else {
					conf.unInstallNCSA();
					conf.unInstallNTLM();
				}
			}
		}

		private void txtAuthGroup_TextChanged(object sender, System.EventArgs e) {
			if (!loading) {
				conf.updateAuthGroup(txtAuthGroup.Text);
			}
		}

		private void cmdAddUser_Click(object sender, System.EventArgs e) {
			// The existence check runs first, so a duplicate name shows an error; an empty name is
			// then silently ignored.
			if (classes.getNCSAUser(txtUser.Text)) {
				MessageBox.Show("User already exists", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else if (txtUser.Text != "") {
				classes.addHTPasswdUser(txtUser.Text, txtPassword.Text);
				fillUsers();
			}
		}

		private void cmdChangePassword_Click(object sender, System.EventArgs e) {
			if (lbxUsers.SelectedIndex != -1) {
				// The selected list entry is used as the user name, not txtUser, and txtPassword
				// as the new password; the list is not refilled since no name changes.
				classes.editNCSAUser(lbxUsers.Text, txtPassword.Text);
			}
		}

		private void cmdDeleteUser_Click(object sender, System.EventArgs e) {
			if (lbxUsers.SelectedIndex != -1) {
				classes.deleteNCSAUser(lbxUsers.Text);
				fillUsers();
			}
		}

		private void cmdDownloadHelper_Click(object sender, System.EventArgs e) {
			// This is the same download step as Squid's: an empty string from either call ends the
			// process without a message, and only full success shows the confirmation.
			string url = classes.getHTPasswdDownloadURL();
			if (url != "") {
				string file = classes.downloadSquid(url);
				if (file != "") {
					classes.extractHTPasswd(file);
					MessageBox.Show("The NCSA helper has been installed.", "Kraken Config", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}
	}
}
