/*
 * Covers the features that reach outside servers. An update server on port 8089 and a mail server
 * on port 25 are started with Host.Serve from Python scripts. The tests cover setup ending when
 * squid cannot be downloaded, the new-version notice at start, downloading squid, the shared
 * blocked list and the NCSA helper, and the monitor's alert mail.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class UpdateTests {
		[Fact]
		public void SetupEndsWhenSquidCannotBeDownloaded() => Host.Run(() => {
			config conf = null;
			Host.Ui(() => conf = new config());
			easyConfig wizard = Host.WaitForForm<easyConfig>();
			Host.Click(wizard, "cmdNext");
			Host.WaitFor(() => conf != null, "the configuration");
			Assert.True(conf.quit);
			Assert.True(Host.Said("Squid can not be downloaded"));
			Assert.True(Host.Said("Setup did not finish successfully."));
			Assert.False(Directory.Exists("c:/squid"));
		}, squidFiles: false);

		[Fact]
		public void StartTellsOfANewerVersionOnly() => Host.Run(() => {
			ConfigTests.SaveConfig();
			Host.Serve("update-server.py", 8089, "--newest 1.5").Kill();
			// Join waits for config's start to finish before the dialogs shown are checked.
			Host.Ui(() => new config()).Join();
			Assert.False(Host.Said("New version of Kraken Config available"));
			Host.Serve("update-server.py", 8089, "--newest 1.6");
			Host.Ui(() => new config()).Join();
			Assert.True(Host.Said("New version of Kraken Config available"));
		});

		// In the README's order, in one process: each download leaves the connections free for the next.
		[Fact]
		public void DownloadsSquidTheSharedBlockedListAndTheNcsaHelper() => Host.Run(() => {
			Host.Serve("update-server.py", 8089);
			config made = SquidTests.RunWizard();
			Assert.True(File.Exists("c:/squid/etc/mime.conf.default"));
			Assert.Equal("Running", made.checkSquidServiceState());
			made.addBlockedSite("blocked.example");
			made.ApplyConfig();
			Host.Ui(() => Application.Run(new frmMain(made)));
			frmMain main = Host.WaitForForm<frmMain>();
			Host.Click(main, "cmdDownloadBlocked");
			// The shared list's entries follow the site added locally, in the order served.
			Assert.Equal(new[] { "blocked.example", "ads.example.test", "malware.example.test" }, made.getBlockedList());
			Host.Click(main, "cmdDownloadHelper");
			Assert.True(Host.Said("The NCSA helper has been installed."));
			// The helper lands in c:/squid/libexec, and the served helper is a shell script. A
			// stray c:/libexec must not appear.
			Assert.StartsWith("#!/bin/sh", File.ReadAllText("c:/squid/libexec/ncsa_auth.exe"));
			Assert.False(Directory.Exists("c:/libexec"));
			Host.Click(main, "cmdRemoveAllBlocked");
			Host.Click(main, "cmdDownloadBlocked");
			// After all entries are removed, the download brings back only the two shared entries.
			Assert.Equal(new[] { "ads.example.test", "malware.example.test" }, made.getBlockedList());
			SquidTests.WaitForSquid();
		}, squidFiles: false);

		[Fact]
		public void MonitorMailsTheAdministrator() => Host.Run(() => {
			Host.Serve("smtp-server.py", 25, "mail");
			config conf = SquidTests.RunWizard();
			// One overload sets the alert address and the other turns alerts on.
			conf.setAlertEmailStatus("alerts@example.test");
			conf.setAlertEmailStatus(true);
			// Saved before the redirector's apply, which starts the web service ahead of saving.
			conf.ApplyConfig();
			conf.addBlockedSitesRedirector();
			conf.ApplyConfig();
			Host.WaitFor(() => Directory.Exists("mail") && Directory.GetFiles("mail").Length > 0, "the alert mail");
			// The mail server writes each message as a file under "mail", and Single requires
			// exactly one.
			string mail = File.ReadAllText(Directory.GetFiles("mail").Single());
			Assert.Contains("X-Envelope-To: <alerts@example.test>", mail);
			Assert.Contains("Dear Administrator,", mail);
			Assert.Contains("You do not currently have a license installed", mail);
		});
	}
}
