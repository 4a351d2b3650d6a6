/*
 * Adds an htpasswd user, then checks both the lookup and squid's basic_ncsa_auth helper, which
 * must answer OK to the right password and ERR to a wrong one.
 */
using Xunit;

namespace Kraken_Config.Tests {
	public class ClassesTests {
		[Fact]
		public void AddedHtpasswdUserIsFoundAndAcceptedBySquidsHelper() => Host.Run(() => {
			classes.addHTPasswdUser("alice", "secret1");
			Assert.True(classes.getNCSAUser("alice"));
			Assert.False(classes.getNCSAUser("bob"));
			Assert.Equal("OK\nERR\n", Host.Sh("printf 'alice secret1\\nalice wrong\\n' | /usr/lib/squid/basic_ncsa_auth 'c:/squid/etc/htpasswd' | cut -c1-3 | tr -d ' '"));
		});
	}
}
