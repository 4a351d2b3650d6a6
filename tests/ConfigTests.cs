/*
 * Checks how config reads a saved krakenConfig.xml: its ACL table, and a log event shown in the
 * viewer. SaveConfig sets dateInstalled thirty days ahead and inserts the given fields and tables
 * as raw XML. Config objects and forms are built on a UI thread from Host.Ui; controls are read on
 * the form's thread through Host.On.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class ConfigTests {
		// A saved configuration as config writes it, of this version and inside its trial.
		internal static void SaveConfig(string fields = "", string tables = "") {
			File.WriteAllText(Host.ConfigXml, "<squidConfigMain><squidConfConfig><serviceName>squidNT</serviceName><version>1.5</version><dateInstalled>" +
				DateTime.Now.AddDays(30) + "</dateInstalled>" + fields + "</squidConfConfig>" + tables + "</squidConfigMain>");
		}

		[Fact]
		public void ReadsBackTheSavedAcls() => Host.Run(() => {
			SaveConfig("", "<squidConfACLs><name>lab</name><type>src</type><values>10.0.0.0/8 10.1.0.0/16</values><allow>true</allow></squidConfACLs>");
			ACLObject[] acls = null;
			Host.Ui(() => acls = new config().getACLs()).Join();
			Assert.Equal("10.0.0.0/8 10.1.0.0/16", acls[0].getValues());
			// ToString gives "acl", the name, the type, then the values, each followed by a space,
			// so the line ends in a space.
			Assert.Equal("acl lab src 10.0.0.0/8 10.1.0.0/16 ", acls[0].ToString());
		});

		[Fact]
		public void ShowsALogEvent() => Host.Run(() => {
			SaveConfig("<blockedSitesRedirector>\"redir.exe\"</blockedSitesRedirector>");
			File.WriteAllText(Host.LogXml, "<log><log><title>Access Policy Violation</title><message>IP Address: 127.0.0.1</message><actionRequired>N/A</actionRequired><time>1/2/2026</time></log></log>");
			// Index 0 is the single entry in log.xml.
			Host.Ui(() => new config().displayLogEvent(0));
			frmViewLog viewer = Host.WaitForForm<frmViewLog>();
			Host.On(viewer, () => {
				Assert.Equal("Access Policy Violation", Host.Field<Label>(viewer, "lblTitle").Text);
				Assert.Equal("IP Address: 127.0.0.1", Host.Field<TextBox>(viewer, "txtMessage").Text);
				Assert.Equal("N/A", Host.Field<TextBox>(viewer, "txtActionRequired").Text);
				Assert.Equal("1/2/2026", Host.Field<Label>(viewer, "lblTime").Text);
			});
			Host.Click(viewer, "cmdClose");
			// Closing takes effect on the viewer's own thread, so the test polls until the form is
			// hidden.
			Host.WaitFor(() => !viewer.Visible, "the viewer to close");
		});
	}
}
