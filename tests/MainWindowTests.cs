/*
 * Drives the main window, frmMain, tab by tab on a setup made by the wizard, and checks what each
 * action writes: squid.conf through SquidTests.SquidConf, krakenConfig.xml, the htpasswd file and
 * the cache folders. Open runs the window under Application.Run on its own UI thread. It returns
 * the window only once WaitForForm sees that thread owning it, because every later read and click
 * is marshalled there by Host.Set, Get and Click. Buttons that open a modal dialog are pressed
 * with ClickAsync or BeginInvoke, since a synchronous click would block until the dialog closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class MainWindowTests {
		// A setup made by the wizard, then the main window as krakenConfig.exe opens it.
		static frmMain Open(out config conf) {
			config made = SquidTests.RunWizard();
			Host.Ui(() => Application.Run(new frmMain(made)));
			// An out parameter cannot be used inside the lambda, so the local made is captured
			// instead.
			conf = made;
			return Host.WaitForForm<frmMain>();
		}

		static void Select(frmMain main, string list, int index) => Host.Set<ListBox>(main, list, l => l.SelectedIndex = index);
		static void Type(frmMain main, string box, string text) => Host.Set<TextBox>(main, box, t => t.Text = text);
		static string[] Items(frmMain main, string list) => Host.Get<ListBox, string[]>(main, list, l => l.Items.Cast<object>().Select(o => o.ToString()).ToArray());
		static string Label(frmMain main, string label) => Host.Get<Label, string>(main, label, l => l.Text);

		[Fact]
		public void ServiceTabControlsSquid() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Host.Click(main, "cmdStop");
			Assert.Equal("Stopped", Label(main, "lblState"));
			Host.Click(main, "cmdRemove");
			// Removal is polled through the config rather than read from the label.
			Host.WaitFor(() => !conf.checkSquidServiceIsInstalled(), "the service to be removed");
			Host.Click(main, "cmdInstall");
			Host.WaitFor(() => conf.checkSquidServiceIsInstalled(), "the service to be installed");
			Host.Click(main, "cmdStart");
			Assert.Equal("Running", Label(main, "lblState"));
			Host.Click(main, "cmdRestart");
			Assert.Equal("Running", Label(main, "lblState"));
			// Ends only once squid answers again after the restart.
			SquidTests.WaitForSquid();
		});

		[Fact]
		public void ConfigurationTabAppliesTheEditedText() => Host.Run(() => {
			frmMain main = Open(out config conf);
			string text = Host.Get<TextBox, string>(main, "txtConfig", t => t.Text);
			// Replaces the wizard's 96 MB with 128 MB; the assertion below fails if the edit did
			// not take.
			Type(main, "txtConfig", text.Replace("cache_mem 96 MB", "cache_mem 128 MB"));
			// A marker file in the cache folder shows that applying the text keeps the cache's
			// contents.
			File.WriteAllText("c:/squid/var/cache/kept", "");
			Host.Click(main, "cmdApplyConfig");
			string squidConf = SquidTests.SquidConf;
			Assert.True(File.Exists("c:/squid/var/cache/kept"));
			Assert.Contains("cache_mem 128 MB\r\n", squidConf);
			// A line the wizard wrote, which must survive the edit.
			Assert.Contains("acl SSL_ports port 443 563\r\n", squidConf);
			Assert.Matches("dns_nameservers +[0-9]", squidConf);
			// The DNS list must match the config's non-empty servers and hold exactly one entry.
			Assert.Equal(Items(main, "lbxDNS"), conf.getDNSServers().Where(d => d != "").ToArray());
			Assert.Single(Items(main, "lbxDNS"));
			SquidTests.WaitForSquid();
		});

		[Fact]
		public void AccessTabAddsMovesEditsAndDeletesARule() => Host.Run(() => {
			frmMain main = Open(out config conf);
			// A Configuration apply turns the wizard's http_access lines into plain lines.
			Type(main, "txtConfig", Host.Get<TextBox, string>(main, "txtConfig", t => t.Text).Replace("visible_hostname proxy1", "visible_hostname proxy2"));
			Host.Click(main, "cmdApplyConfig");
			// Two rules: "lab" is a src rule with Allow checked, "no-org" a dstdomain rule with
			// Allow unchecked.
			foreach (string[] rule in new[] { new[] { "src", "10.1.0.0/16", "lab" }, new[] { "dstdomain", ".example.org", "no-org" } }) {
				Host.Set<ComboBox>(main, "cboType", c => c.Text = rule[0]);
				Type(main, "txtValues", rule[1]);
				Host.Set<CheckBox>(main, "chbxAllow", c => c.Checked = rule[2] == "lab");
				Type(main, "txtComment", rule[2]);
				Host.Click(main, "cmdAdd");
			}
			// Names are numbered in the order the rules are added, so lab is ACL0; the list shows
			// the newest rule first.
			Assert.Equal(new[] { "kraken-config-ACL1 - no-org", "kraken-config-ACL0 - lab" }, Items(main, "lbxRules"));
			Select(main, "lbxRules", 1);
			// Moving index 1 up puts lab first.
			Host.Click(main, "cmdUp");
			Assert.Equal(new[] { "kraken-config-ACL0 - lab", "kraken-config-ACL1 - no-org" }, Items(main, "lbxRules"));
			Select(main, "lbxRules", 1);
			// Selecting a rule fills the editor; the checkbox is read as "True" or "False".
			Assert.Equal(new[] { "kraken-config-ACL1", ".example.org", "False", "no-org" }, new[] { "txtName", "txtValues", "chbxAllow", "txtComment" }.Select(c =>
				Host.Get<Control, string>(main, c, f => f is CheckBox box ? box.Checked.ToString() : f.Text)));
			Type(main, "txtValues", ".example.org .example.net");
			Host.Set<CheckBox>(main, "chbxAllow", c => c.Checked = true);
			Host.Click(main, "cmdSave");
			Host.Click(main, "cmdApply");
			string squidConf = SquidTests.SquidConf;
			Assert.Contains("acl kraken-config-ACL1 dstdomain .example.org .example.net\r\n", squidConf);
			// After the move and the edit, ACL0 comes before ACL1 and both lines allow.
			Assert.Contains("http_access allow kraken-config-ACL0\r\nhttp_access allow kraken-config-ACL1\r\n", squidConf);
			Select(main, "lbxRules", 0);
			// Moving lab down from index 0 leaves it at index 1, so deleting index 1 removes lab,
			// ACL0.
			Host.Click(main, "cmdDown");
			Select(main, "lbxRules", 1);
			Host.Click(main, "cmdDelete");
			Host.Click(main, "cmdApply");
			Assert.Contains("http_access allow kraken-config-ACL1\r\n", SquidTests.SquidConf);
			Assert.DoesNotContain("kraken-config-ACL0", SquidTests.SquidConf);
			// The deletion reaches the saved configuration as well as squid.conf.
			Assert.DoesNotContain("kraken-config-ACL0", File.ReadAllText(Host.ConfigXml));
		});

		[Fact]
		public void CachesTabAddsAndRemovesACacheThroughTheWizard() => Host.Run(() => {
			frmMain main = Open(out config conf);
			// GetFullPath resolves the Windows-style path against the working directory, the
			// test's own root.
			string dir = Path.GetFullPath("c:/cache2");
			Directory.CreateDirectory(dir);
			// A folder whose name holds a space exists too, yet the wizard refuses it.
			Directory.CreateDirectory(dir + " x");
			// Three runs: an empty folder, the spaced folder, then the valid folder.
			foreach (string folder in new[] { "", dir + " x", dir }) {
				// ClickAsync, because the wizard is a modal dialog.
				Host.ClickAsync(main, "cmdNewCache");
				newCache wizard = Host.WaitForForm<newCache>();
				Func<int> offThread = Host.CountOffThread(wizard);
				Host.Set<TextBox>(wizard, "txtCacheDir", t => t.Text = folder);
				Host.Click(wizard, "cmdNext");
				Host.Click(wizard, "cmdNext");
				if (folder != dir) {
					// Host.Messages is cumulative: one refusal after the empty folder, two after
					// the spaced one.
					Host.WaitFor(() => Host.Messages.Count(m => m.StartsWith("Please select in a valid cache directory")) == (folder == "" ? 1 : 2), "the folder to be refused");
					Host.Click(wizard, "cmdCancel");
				} else {
					// A second click while the commit runs starts nothing.
					Host.Click(wizard, "cmdNext");
					Host.WaitFor(() => Host.Said("Setup Complete") && Host.Get<Button, string>(wizard, "cmdNext", b => b.Text) == "Close", "the cache wizard");
					// Zero means each commit tick and each relabelling of Next ran on the wizard's
					// own thread.
					Assert.Equal(0, offThread());
					// Next now reads Close, and this click closes the wizard.
					Host.Click(wizard, "cmdNext");
				}
				Host.WaitFor(() => !wizard.Visible, "the cache wizard to close");
			}
			Host.WaitFor(() => Items(main, "lbxCaches").Length == 2, "the list of caches");
			// Only the valid run added a cache, listed after the default one.
			Assert.Equal(new[] { "c:/squid/var/cache", dir + "/cache" }, Items(main, "lbxCaches"));
			Host.Click(main, "cmdApply");
			Assert.Contains("cache_dir ufs " + dir + "/cache 512 16 256\r\n", SquidTests.SquidConf);
			// Folder 00 shows the cache's folder tree was built on apply.
			Assert.True(Directory.Exists(dir + "/cache/00"));
			Select(main, "lbxCaches", 1);
			Host.Click(main, "cmdRemoveCache");
			Host.Click(main, "cmdApply");
			// Removing the cache and applying drops its cache_dir line and deletes its folder.
			Assert.DoesNotContain(dir, SquidTests.SquidConf);
			Assert.False(Directory.Exists(dir + "/cache"));
		});

		[Fact]
		public void MonitorTabShowsTheFiguresAndPurges() => Host.Run(() => {
			frmMain main = Open(out config conf);
			SquidTests.WaitForSquid();
			Host.Click(main, "cmdRefreshMonitor");
			// Uptime reads as days, hours, minutes and seconds, such as "0D 1H 2M 3S".
			Assert.Matches("^[0-9]+D [0-9]+H [0-9]+M [0-9]+S$", Label(main, "lblUptime"));
			Assert.Matches("^[0-9]+$", Label(main, "lblHTTPRequests"));
			Assert.Equal(1, Host.Get<DataGrid, int>(main, "dgActiveRequests", g => ((System.Data.DataTable)g.DataSource).Rows.Count));
			Host.Click(main, "cmdPurge");
			// Purging with no URI entered shows this prompt, which the message-box answerer
			// records.
			Assert.True(Host.Said("Please enter a URI"));
		});

		[Fact]
		public void BlockedSitesTabKeepsTheListAndTheRedirector() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Host.Set<CheckBox>(main, "chbxBlock", c => c.Checked = true);
			foreach (string site in new[] { "blocked.example", "ads.example.test", "other.example" }) {
				Type(main, "txtBlocked", site);
				Host.Click(main, "cmdAddBlocked");
			}
			Select(main, "lbxBlocked", 2);
			// Index 2 is other.example, the last site added.
			Host.Click(main, "cmdRemoveBlocked");
			Assert.Equal(new[] { "blocked.example", "ads.example.test" }, Items(main, "lbxBlocked"));
			Host.Click(main, "cmdApply");
			Assert.Contains("redirect_program \"" + Host.Bin + "/redir.exe\"\r\n", SquidTests.SquidConf);
			Assert.Contains("<uri>ads.example.test</uri>", File.ReadAllText(Host.ConfigXml));
			// The Kraken Config service runs while blocking is on; once the list is emptied and
			// blocking turned off, apply removes it.
			Assert.Equal("Running", classes.checkSquidServiceState("Kraken Config"));
			Host.Click(main, "cmdRemoveAllBlocked");
			Host.Set<CheckBox>(main, "chbxBlock", c => c.Checked = false);
			Host.Click(main, "cmdApply");
			Assert.DoesNotContain("redirect_program", SquidTests.SquidConf);
			Assert.DoesNotContain("<uri>", File.ReadAllText(Host.ConfigXml));
			Assert.False(classes.checkSquidServiceIsInstalled("Kraken Config"));
		});

		[Fact]
		public void LogTabListsViewsAndClearsTheLog() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Type(main, "txtAlertEmail", "alerts@example.test");
			Host.Set<CheckBox>(main, "chbxRealTimeEmail", c => c.Checked = true);
			Host.Set<CheckBox>(main, "chbxBlock", c => c.Checked = true);
			Host.Click(main, "cmdApply");
			string saved = File.ReadAllText(Host.ConfigXml);
			Assert.Contains("<emailAddress>alerts@example.test</emailAddress>", saved);
			Assert.Contains("<realTimeEmail>True</realTimeEmail>", saved);
			// The monitor's first entry must be written before the Log tab can list anything.
			Host.WaitFor(() => File.Exists(Host.LogXml) && File.ReadAllText(Host.LogXml).Contains("<log>"), "the monitor's first log");
			// The titles are read when the tab is shown; the monitor may be rewriting the file then.
			int titles = 0;
			Host.WaitFor(() => {
				// Each pass shows the tab again, re-reading titles until the file yields at least
				// one.
				Host.Set<TabControl>(main, "tabControl", t => t.SelectedIndex = 0);
				Host.Set<ListBox>(main, "lbxLog", l => titles = l.Items.Count);
				return titles > 0;
			}, "the log titles");
			Select(main, "lbxLog", 0);
			// No license key is set, so the first entry is the missing-license notice.
			Assert.Equal("You do not currently have a license installed", Items(main, "lbxLog")[0]);
			Host.ClickAsync(main, "cmdViewLog");
			frmViewLog viewer = Host.WaitForForm<frmViewLog>();
			Assert.Equal("You do not currently have a license installed", Host.Get<Label, string>(viewer, "lblTitle", l => l.Text));
			Host.Click(viewer, "cmdClose");
			Host.WaitFor(() => !viewer.Visible, "the viewer to close");
			Host.Click(main, "cmdClearLog");
			Assert.Empty(Items(main, "lbxLog"));
			Host.Click(main, "cmdRotateLogs");
			// Rotation is seen by squid writing access.log.0.
			Host.WaitFor(() => File.Exists("c:/squid/var/logs/access.log.0"), "the rotated access log");
		});

		[Fact]
		public void NetworkTabSetsHostNameDnsAndWindowsUpdates() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Type(main, "txtHostName", "proxy2");
			foreach (string dns in new[] { "127.0.0.53", "127.0.0.54" }) {
				Type(main, "txtDNS", dns);
				Host.Click(main, "cmdAddDNS");
			}
			Select(main, "lbxDNS", 0);
			Host.Click(main, "cmdRemoveDNS");
			// The wizard left one server; after adding two, removing index 0 leaves only the new
			// ones.
			Assert.Equal(new[] { "127.0.0.53", "127.0.0.54" }, Items(main, "lbxDNS"));
			Host.Set<CheckBox>(main, "chbxWindowsUpdate", c => c.Checked = true);
			Host.Click(main, "cmdApply");
			string squidConf = SquidTests.SquidConf;
			Assert.Contains("visible_hostname proxy2\r\n", squidConf);
			Assert.Contains("dns_nameservers 127.0.0.53 127.0.0.54 \r\n", squidConf);
			// Turning on Windows updates adds three refresh_pattern lines that use
			// reload-into-ims.
			Assert.Equal(3, squidConf.Split('\n').Count(l => l.StartsWith("refresh_pattern") && l.Contains("reload-into-ims")));
			Assert.Contains("<hostname>proxy2</hostname>", File.ReadAllText(Host.ConfigXml));
			SquidTests.WaitForSquid();
		});

		[Fact]
		public void AuthenticationTabManagesNcsaUsers() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Host.Set<RadioButton>(main, "rbNCSA", r => r.Checked = true);
			foreach (string user in new[] { "alice", "bob" }) {
				Type(main, "txtUser", user);
				Type(main, "txtPassword", "first1");
				Host.Click(main, "cmdAddUser");
			}
			Select(main, "lbxUsers", 1);
			Type(main, "txtPassword", "second2");
			Host.Click(main, "cmdChangePassword");
			Select(main, "lbxUsers", 0);
			// Bob's password became second2 before alice, at index 0, was deleted.
			Host.Click(main, "cmdDeleteUser");
			Assert.Equal(new[] { "bob" }, Items(main, "lbxUsers"));
			Host.Click(main, "cmdApply");
			Assert.Contains("auth_param basic program c:/squid/libexec/ncsa_auth.exe c:/squid/etc/htpasswd\r\n", SquidTests.SquidConf);
			// The helper must accept the new password and refuse the old one.
			Assert.Equal("OK\nERR\n", Host.Sh("printf 'bob second2\\nbob first1\\n' | /usr/lib/squid/basic_ncsa_auth c:/squid/etc/htpasswd | cut -c1-3 | tr -d ' '"));
			SquidTests.WaitForSquid();
		});

		[Fact]
		public void LicenseIsTakenFromTheHelpMenuAndAnExpiredTrialDisablesMonitoring() => Host.Run(() => {
			frmMain main = Open(out config conf);
			Assert.True(Host.Get<TabPage, bool>(main, "tabMonitor", t => t.Enabled));
			// A menu item has no button to click through Host.Click, and the license dialog is
			// modal, so the click is queued on the window's thread.
			main.BeginInvoke(new Action(() => Host.Field<MenuItem>(main, "mnuLicense").PerformClick()));
			frmLicense license = Host.WaitForForm<frmLicense>();
			Host.Set<TextBox>(license, "txtLicenseKey", t => t.Text = "KEY-1");
			Host.Set<TextBox>(license, "txtLicenseEmail", t => t.Text = "owner@example.test");
			Host.Click(license, "cmdOK");
			// The key and email reach krakenConfig.xml only when Apply is pressed.
			Host.Click(main, "cmdApply");
			Assert.Contains("<licenseKey>KEY-1</licenseKey>", File.ReadAllText(Host.ConfigXml));
			Assert.Contains("<licenseEmail>owner@example.test</licenseEmail>", File.ReadAllText(Host.ConfigXml));
			conf.addlicense("");
			// Clearing the license and moving dateInstalled to yesterday ends the trial in the
			// config in memory.
			conf.squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"] = DateTime.Now.AddDays(-1).ToString();
			frmMain expired = null;
			// The window is constructed but not run; its constructor decides which tabs are
			// enabled.
			Host.Ui(() => { expired = new frmMain(conf); });
			Host.WaitFor(() => expired != null, "the window");
			// Controls.Find searches nested controls, reaching the tab pages by name.
			Assert.False(expired.Controls.Find("tabMonitor", true)[0].Enabled);
			Assert.False(expired.Controls.Find("tabLog", true)[0].Enabled);
		});
	}
}
