using System;
using System.Windows.Forms;

namespace Kraken_Config {
	public class frmMain : System.Windows.Forms.Form {
		private config conf;

		public frmMain(config conf) {
			this.conf = conf;
			this.Text = "Kraken Config";
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			config conf = new config();
			if (!conf.quit) {
				Application.Run(new frmMain(conf));
			}
		}
	}
}
