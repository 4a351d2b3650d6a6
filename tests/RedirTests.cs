/*
 * Runs redir.exe under mono as a child process with a one-entry blocked list, writing one request
 * line at a time to its standard input and reading exactly one rewritten URL back per line.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Kraken_Config.Tests {
	public class RedirTests {
		[Fact]
		public void SendsBlockedSitesToTheViolationPageAndPassesOthers() {
			File.WriteAllText(Host.ConfigXml, "<squidConfigMain><squidConfBlockedList><uri>blocked.example</uri></squidConfBlockedList></squidConfigMain>");
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Host.Bin, "redir.exe"));
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			using (Process redir = Process.Start(info)) {
				// A host under the blocked domain is sent to the violation page on port 81, with
				// the query's ? and = percent-encoded as %3F and %3D and the matched domain
				// appended.
				redir.StandardInput.WriteLine("http://www.blocked.example/a?b=c 127.0.0.1/- - GET");
				Assert.Equal("http://127.0.0.1:81/accessViolation.krak?url=http://www.blocked.example/a%3Fb%3Dc&domain=blocked.example", redir.StandardOutput.ReadLine());
				redir.StandardInput.WriteLine("http://other.example/ 127.0.0.1/- - GET");
				Assert.Equal("http://other.example/", redir.StandardOutput.ReadLine());
				// This host differs from the blocked domain only by a hyphen where the dot was,
				// and it must pass unchanged.
				redir.StandardInput.WriteLine("http://www.blocked-example.org/ 127.0.0.1/- - GET");
				Assert.Equal("http://www.blocked-example.org/", redir.StandardOutput.ReadLine());
				// Closing standard input is the only signal the test gives redir to exit, and it
				// has ten seconds to do so.
				redir.StandardInput.Close();
				Assert.True(redir.WaitForExit(10000));
			}
			File.Delete(Host.ConfigXml);
		}
	}
}
