/*
 * Holds the setup shared by the service and update tests, plus one test of the wizard itself.
 * RunWizard constructs config, which shows the easyConfig wizard. It fills the wizard's fields,
 * clicks through five pages and waits up to 120 seconds for an enabled Close button. It then
 * clicks Close, after which the constructor returns and the config is handed back. Ask sends a raw
 * request to squid on port 3128, and WaitForSquid polls squid's cache manager through it until
 * squid identifies itself.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class SquidTests {
		public static string SquidConf => File.ReadAllText("c:/squid/etc/squid.conf");

		// Answers the setup wizard as a first-time user would and returns the config it built.
		internal static config RunWizard() {
			config conf = null;
			Host.Ui(() => conf = new config());
			easyConfig wizard = Host.WaitForForm<easyConfig>();
			Host.On(wizard, () => {
				Host.Field<TextBox>(wizard, "txtEmail").Text = "admin@example.test";
				Host.Field<TextBox>(wizard, "txtHostName").Text = "proxy1";
				Host.Field<NumericUpDown>(wizard, "numSpace").Value = 256;
				Host.Field<NumericUpDown>(wizard, "numMem").Value = 96;
				Host.Field<TextBox>(wizard, "txtServiceName").Text = "squidNT";
			});
			Func<int> offThread = Host.CountOffThread(wizard);
			for (int page = 0; page < 5; page++)
				Host.Click(wizard, "cmdNext");
			// Setup includes installing and starting squid, so it gets the longer 120-second wait.
			// Its end is marked by the Next button turning into an enabled Close.
			Host.WaitFor(() => Host.Get<Button, bool>(wizard, "cmdNext", b => b.Text == "Close" && b.Enabled), "the setup to complete", 120);
			// offThread is read once setup has finished, and its count must be zero.
			Assert.Equal(0, offThread());
			Host.Click(wizard, "cmdNext");
			Host.WaitFor(() => conf != null, "the configuration", 120);
			return conf;
		}

		internal static string Ask(string request) {
			using (TcpClient client = new TcpClient("127.0.0.1", 3128)) {
				byte[] bytes = Encoding.ASCII.GetBytes(request);
				client.GetStream().Write(bytes, 0, bytes.Length);
				// ReadToEnd returns only when squid closes the connection, which it does after
				// answering an HTTP/1.0 request.
				return new StreamReader(client.GetStream()).ReadToEnd();
			}
		}

		internal static void WaitForSquid() {
			// While squid is not yet listening, the connection throws, and that counts as not
			// ready.
			Host.WaitFor(() => { try { return Ask("GET cache_object://localhost/info HTTP/1.0\r\n\r\n").Contains("Squid Object Cache"); } catch (Exception) { return false; } }, "squid on 3128");
		}

		[Fact]
		public void WizardWritesTheConfigurationAndStartsSquid() => Host.Run(() => {
			// An earlier setup's squid.conf is kept as squid.conf.bak; its mime.conf does not stop the new squid.conf.
			File.WriteAllText("c:/squid/etc/squid.conf", "# earlier\r\n");
			File.WriteAllText("c:\\squid\\etc\\mime.conf", "");
			config conf = RunWizard();
			Assert.Equal("# earlier\r\n", File.ReadAllText("c:\\squid\\etc\\squid.conf.bak"));
			string squidConf = SquidConf;
			foreach (string line in new[] { "cache_mgr admin@example.test", "visible_hostname proxy1", "cache_dir ufs c:/squid/var/cache 256 16 256",
				"cache_mem 96 MB", "acl localnetwork0 src 127.0.0.0/8", "http_access allow localnetwork0" })
				Assert.Contains(line + "\r\n", squidConf);
			Assert.Matches("dns_nameservers +" + Host.Sh("awk '$1 == \"nameserver\" { print $2 }' /etc/resolv.conf").Trim().Replace("\n", " +") + "\r\n", squidConf);
			Assert.Equal("Running", conf.checkSquidServiceState());
			WaitForSquid();
			string saved = File.ReadAllText(Host.ConfigXml);
			Assert.Contains("<serviceName>squidNT</serviceName>", saved);
			// dateInstalled must hold a date 30 days after today, compared by date only.
			Assert.Equal(DateTime.Now.AddDays(30).Date, Convert.ToDateTime(conf.squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"]).Date);
			Assert.True(Host.Said("Thanks for trying Kraken Config"));
		});
	}
}
