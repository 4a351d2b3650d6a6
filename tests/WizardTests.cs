/*
 * Checks two dialogs on their own: the easyConfig wizard's default service name, and frmDownload
 * when no server address is given.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Kraken_Config.Tests {
	public class WizardTests {
		[Fact]
		public void OffersTheFirstFreeServiceName() => Host.Run(() => {
			// With squidNT already registered, the wizard must propose squidNT1 as the first free
			// name.
			Host.Sh("squid.exe -i -n squidNT");
			Host.Ui(() => new easyConfig(new DataSet()).ShowDialog());
			easyConfig wizard = Host.WaitForForm<easyConfig>();
			string name = null;
			Host.On(wizard, () => name = Host.Field<TextBox>(wizard, "txtServiceName").Text);
			Assert.Equal("squidNT1", name);
			Host.Click(wizard, "cmdCancel");
		});

		[Fact]
		public void DownloadFailsWithoutAnAddress() => Host.Run(() => {
			frmDownload download = null;
			// Join waits for the dialog to close. With no address, the download must time out and
			// set fail.
			Host.Ui(() => { download = new frmDownload(); download.ShowDialog(); }).Join();
			Assert.True(download.fail);
			Assert.True(Host.Said("Timed out connecting to server"));
		}, squidFiles: false);
	}
}
