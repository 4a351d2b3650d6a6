using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Kraken_Config.Tests {
	public class BlockingTests {
		// A wizard setup with two blocked sites and the redirector on; squid asks a loopback
		// address where nothing answers for names, so no lookup leaves this machine.
		static config Setup() {
			config conf = SquidTests.RunWizard();
			conf.setDNSServers(new[] { "127.0.0.9" });
			conf.addBlockedSite("blocked.example");
			conf.addBlockedSite("ads.example.test");
			conf.addBlockedSitesRedirector();
			// Applied before waiting, so squid and the web service are checked with these settings
			// in force; tests keep the returned config to stop squid or the web server later.
			conf.ApplyConfig();
			SquidTests.WaitForSquid();
			Host.WaitFor(ServiceTests.WebServiceAnswers, "the web service on port 81");
			return conf;
		}

		static string ThroughSquid(string url) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			// 3128 is the port that proxy.pac hands to browsers, as WebServiceServesItsPages
			// checks.
			request.Proxy = new WebProxy("127.0.0.1", 3128);
			request.Timeout = 30000;
			// An error status throws a WebException that carries a Response; its body is returned
			// so tests can read error pages. A timeout has no Response and still throws.
			try {
				using (WebResponse response = request.GetResponse())
					return new StreamReader(response.GetResponseStream()).ReadToEnd();
			} catch (WebException e) when (e.Response != null) {
				return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
			}
		}

		// Sends "GET path HTTP/1.0", or a request that does not start with "/" as it is.
		static string Raw(string path) {
			using (TcpClient client = new TcpClient("127.0.0.1", 81)) {
				client.ReceiveTimeout = 20000;
				// Raw("/") sends "GET / HTTP/1.0\r\n\r\n"; Raw("") sends no bytes at all, so the
				// server sees only the shutdown.
				byte[] request = Encoding.ASCII.GetBytes(path.StartsWith("/") ? "GET " + path + " HTTP/1.0\r\n\r\n" : path);
				client.GetStream().Write(request, 0, request.Length);
				// Closing the send side marks the end of the request. ReadToEnd returns once the
				// server closes its side, or throws after the 20 second receive timeout.
				client.Client.Shutdown(SocketShutdown.Send);
				return new StreamReader(client.GetStream()).ReadToEnd();
			}
		}

		/// <summary>
		/// Empty until the monitor first writes, so Contains checks fail and WaitFor keeps polling.
		/// </summary>
		static string Log() => File.Exists(Host.LogXml) ? File.ReadAllText(Host.LogXml) : "";

		[Fact]
		public void SquidSendsBlockedSitesToTheViolationPageAndTheMonitorLogsThem() => Host.Run(() => {
			config conf = Setup();
			// The blocked request is the first line of a new access.log.
			conf.rotateSquidLogs();
			Host.WaitFor(() => File.Exists("c:/squid/var/logs/access.log.0"), "the rotated access log");
			string page = ThroughSquid("http://www.blocked.example/page");
			Assert.Contains("Proxy Content Voilation", page);
			Assert.Contains("<li>URL: http://www.blocked.example/page</li><li>Blocked domain: blocked.example</li>", page);
			// A site that is not listed still passes through squid.
			Assert.Contains("Main Menu", ThroughSquid("http://127.0.0.1:81/"));
			Host.WaitFor(() => Log().Contains("Access Policy Violation"), "the violation in the log", 40);
			string log = Log();
			// The & is written as &amp; because log.xml is XML. The logged URL is the violation
			// page that squid redirected to, not the blocked URL itself.
			Assert.Contains("IP Address: 127.0.0.1\nUser: -\nURL Accessed: http://127.0.0.1:81/accessViolation.krak?url=http://www.blocked.example/page&amp;domain=blocked.example\nBlocked Website: blocked.example\n", log);
			Assert.Contains("<title>You do not currently have a license installed</title>", log);
		});

		[Fact]
		public void WebServiceServesItsPages() => Host.Run(() => {
			config conf = Setup();
			Assert.Contains("<h1>Main Menu</h1>", Raw("/"));
			Assert.Contains("<h1>Main Menu</h1>", Raw("/index.krak"));
			Assert.Contains("return \"PROXY 127.0.0.1:3128\";", Raw("/proxy.pac"));
			Assert.Contains("Squid Object Cache: Version", Raw("/info.krak"));
			// The url parameter holds markup; the page must show it escaped.
			string violation = Raw("/accessViolation.krak?url=<b>x</b>&domain=y");
			Assert.Contains("<li>URL: &lt;b&gt;x&lt;/b&gt;</li><li>Blocked domain: y</li>", violation);
			string missing = Raw("/missing.html");
			// Raw returns the whole response, so the status line is checked with StartsWith.
			Assert.StartsWith("HTTP/1.0 404 Not Found", missing);
			Assert.Contains("<H2>404 Error!</H2>", missing);
			// A connection that sends nothing, a request without a version and the info page while
			// squid is down each end only their own connection; a monitor pass then finds squid down.
			Assert.Equal("", Raw(""));
			Assert.Equal("", Raw("GET /\r\n\r\n"));
			conf.stopSquid();
			Assert.Equal("", Raw("/info.krak"));
			Thread.Sleep(11000);
			// The web service still answers after the monitor found squid down.
			Assert.Contains("<h1>Main Menu</h1>", Raw("/"));
		});

		[Fact]
		public void MonitorWarnsOnceWhenDnsFails() => Host.Run(() => {
			Setup();
			new Thread(() => { try { ThroughSquid("http://unknown.example.test/"); } catch (WebException) { } }) { IsBackground = true }.Start();
			Host.WaitFor(() => Log().Contains("DNS failure rate has hit 85%"), "the DNS warning", 60);
			// The wait gives later monitor passes time to repeat the warning; Assert.Single
			// requires that there is exactly one.
			Thread.Sleep(21000);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(Log(), "<title>DNS failure rate has hit 85%</title>"));
		});

		[Fact]
		public void StoppingTheWebServiceEndsItsListenerAndMonitor() => Host.Run(() => {
			config conf = Setup();
			// Read before stopping, so the process can be checked afterwards.
			int pid = int.Parse(File.ReadAllText("services/Kraken Config/pid"));
			conf.stopWebServer();
			Assert.Equal("Stopped", classes.checkSquidServiceState("Kraken Config"));
			Assert.False(ServiceTests.WebServiceAnswers());
			// The process counts as ended when it is gone from /proc or is a zombie, with state Z
			// after the ")" that closes its name in stat.
			Assert.False(Directory.Exists("/proc/" + pid) && !File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z"));
		});
	}
}
