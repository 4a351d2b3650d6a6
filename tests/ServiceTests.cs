/*
 * Checks the config object's service controls end to end. Every test first builds a working setup
 * with SquidTests.RunWizard. It then starts, stops, restarts, registers or removes the squid
 * service and the "Kraken Config" web service on port 81. Results are checked through service
 * state queries, files on disk and live HTTP or proxy answers. Page fetches a URL directly, and
 * WebServiceAnswers turns that fetch into a yes or no probe of the web service's main menu.
 * Registration changes land asynchronously, so those checks poll with Host.WaitFor.
 */
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class ServiceTests {
		/// <summary>
		/// Proxy is set to null so the request goes straight to the address rather than through
		/// squid. An error status that carries a body, such as a 404, is read and returned like a
		/// success. Only failures with no response at all, such as a refused connection, escape as
		/// WebException.
		/// </summary>
		internal static string Page(string url) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Proxy = null;
			try {
				using (WebResponse response = request.GetResponse())
					return new StreamReader(response.GetResponseStream()).ReadToEnd();
			} catch (WebException e) when (e.Response != null) {
				return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
			}
		}

		internal static bool WebServiceAnswers() {
			// A refused connection counts as not answering, and so does any page that lacks the
			// "Main Menu" text.
			try { return Page("http://127.0.0.1:81/").Contains("Main Menu"); } catch (WebException) { return false; }
		}

		[Fact]
		public void ConfigControlsTheSquidService() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			SquidTests.WaitForSquid();
			Assert.Matches("^[0-9]+ KB$", conf.checkSquidServiceMem());
			conf.stopSquid();
			Assert.Equal("Stopped", conf.checkSquidServiceState());
			conf.startSquid();
			Assert.Equal("Running", conf.checkSquidServiceState());
			// Comparing the pid file before and after proves the restart produced a new squid
			// process, not just a running one.
			string pid = File.ReadAllText("services/squidNT/pid");
			conf.restartSquid();
			Assert.Equal("Running", conf.checkSquidServiceState());
			Assert.NotEqual(pid, File.ReadAllText("services/squidNT/pid"));
			conf.unregisterSquidService();
			Host.WaitFor(() => !conf.checkSquidServiceIsInstalled(), "the service to be removed");
			// The service is polled until it is installed again, and it must come back registered
			// but not started.
			conf.registerSquidService();
			Host.WaitFor(() => conf.checkSquidServiceIsInstalled(), "the service to be registered");
			Assert.Equal("Stopped", conf.checkSquidServiceState());
		});

		[Fact]
		public void ApplyConfigRewritesSquidConfAndRestartsSquid() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			conf.setHostName("proxy2");
			// The 128 MB cache has 16 first-level and 256 second-level directories, so ApplyConfig
			// must create them down to 0F/FF, the last pair in hex. It must also write the
			// cache_dir line, save the hostname and leave squid running.
			Directory.CreateDirectory("c:/squid/var/cache2");
			conf.createCache("ufs", "c:/squid/var/cache2/cache", "128", "16", "256");
			conf.ApplyConfig();
			Assert.Contains("visible_hostname proxy2\r\n", SquidTests.SquidConf);
			Assert.Contains("cache_dir ufs c:/squid/var/cache2/cache 128 16 256\r\n", SquidTests.SquidConf);
			Assert.True(Directory.Exists("c:/squid/var/cache2/cache/0F/FF"));
			Assert.Contains("<hostname>proxy2</hostname>", File.ReadAllText(Host.ConfigXml));
			Assert.Equal("Running", conf.checkSquidServiceState());
			SquidTests.WaitForSquid();
		});

		[Fact]
		public void ReadsTheCacheManagerAndPurges() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			SquidTests.WaitForSquid();
			// The only active request is the cache-manager query itself, so row 0 shows its own
			// cache_object URI as a TCP_MISS. Uptime reads like "0D 1H 5M 3S".
			conf.getCacheManagerInfo();
			Assert.Matches("^[0-9]+$", conf.HTTPRequests);
			Assert.Matches("^[0-9.]+$", conf.requestsMin);
			Assert.Matches("^[0-9]+D [0-9]+H [0-9]+M [0-9]+S$", conf.uptime);
			Assert.Matches("^[0-9]+$", conf.noCacheClients);
			Assert.EndsWith("KB", conf.cacheInMemory);
			Assert.EndsWith("KB", conf.cacheUsage);
			Assert.Equal("cache_object://localhost/active_requests", conf.active_requests.Rows[0]["URI"]);
			Assert.Equal("TCP_MISS", conf.active_requests.Rows[0]["Cache Status"]);
			Assert.StartsWith("127.0.0.1:", (string)conf.active_requests.Rows[0]["Peer"]);
			conf.purgeCacheObject("127.0.0.1/nothing");
			Assert.True(Host.Said("http://127.0.0.1/nothing\nWas not in the cache."));
			conf.purgeCacheObject("");
			Assert.True(Host.Said("Please enter a URI"));
		});

		[Fact]
		public void InstallsAndRemovesTheWebService() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			conf.installWebServer();
			Assert.Equal("Running", classes.checkSquidServiceState("Kraken Config"));
			Host.WaitFor(WebServiceAnswers, "the web service on port 81");
			conf.unInstallWebServer();
			Assert.False(classes.checkSquidServiceIsInstalled("Kraken Config"));
			Assert.False(WebServiceAnswers());
		});

		[Fact]
		public void SquidConfigLoaderInstallsTheWebServiceWhenTheRedirectorIsOn() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			// With the redirector off, the loader installs nothing. The loader is a separate
			// process, so the redirector change is written to the saved config file before the
			// second run, which must install and start the web service.
			Process.Start("mono", Path.Combine(Host.Bin, "SquidConfigLoader.exe")).WaitForExit();
			Assert.False(classes.checkSquidServiceIsInstalled("Kraken Config"));
			conf.addBlockedSitesRedirector();
			conf.squidConfigCurrent.WriteXml(Host.ConfigXml);
			Process.Start("mono", Path.Combine(Host.Bin, "SquidConfigLoader.exe")).WaitForExit();
			Assert.Equal("Running", classes.checkSquidServiceState("Kraken Config"));
			Host.WaitFor(WebServiceAnswers, "the web service on port 81");
		});

		[Fact]
		public void ClearSettingsUndoesTheSetup() => Host.Run(() => {
			config conf = SquidTests.RunWizard();
			conf.installWebServer();
			// The three labels report in turn the saved config, the web service and squid.
			// Clearing must delete the config file and remove both services. A missing squidNT
			// shows as an empty state string.
			Host.Ui(() => Application.Run(new kraken_Config.clearSettings()));
			kraken_Config.clearSettings form = Host.WaitForForm<kraken_Config.clearSettings>();
			string[] answers = null;
			System.Func<string[]> read = () => new[] { "lblKCConfigured", "lblWSConfigured", "lblSConfigured" }.Select(l => Host.Field<Label>(form, l).Text).ToArray();
			Host.On(form, () => answers = read());
			Assert.Equal(new[] { "Yes", "Yes", "Yes" }, answers);
			Host.Click(form, "cmdClear");
			Host.On(form, () => answers = read());
			Assert.Equal(new[] { "No", "No", "No" }, answers);
			Assert.False(File.Exists(Host.ConfigXml));
			Host.WaitFor(() => classes.checkSquidServiceState("squidNT") == "", "squidNT to be removed");
			Assert.False(classes.checkSquidServiceIsInstalled("Kraken Config"));
		});
	}
}
