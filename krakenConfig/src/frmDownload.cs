/*
 * When first shown, the window gets a download address, downloads that file and extracts it,
 * relabelling itself between steps, then always closes itself; fail is its only result and becomes
 * false only once extraction returns without throwing.
 */
using System;
using System.Windows.Forms;

namespace Kraken_Config {
	/// <summary>
	/// Downloads Squid from the address the update server gives and extracts it into c:\.
	/// fail stays true unless every step succeeds.
	/// </summary>
	public class frmDownload : System.Windows.Forms.Form {
		private System.Windows.Forms.Label lblStatus;
		public bool fail;

		public frmDownload() {
			InitializeComponent();
			fail = true;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.lblStatus.Location = new System.Drawing.Point(16, 16);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(296, 40);
			this.lblStatus.Text = "Downloading Squid, please wait...";
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 72);
			this.ControlBox = false;
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmDownload";
			this.Text = "Kraken Config | Downloading Squid";
			this.Shown += new System.EventHandler(this.frmDownload_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		private void frmDownload_Shown(object sender, System.EventArgs e) {
			// Lets the label paint before the blocking calls below run on the UI thread.
			Application.DoEvents();
			string url = classes.getDownloadURL();
			if (url != "") {
				string file = classes.downloadSquid(url);
				if (file != "") {
					lblStatus.Text = "Extracting Squid...";
					Application.DoEvents();
					try {
						classes.Extract(file);
						fail = false;
					} catch (Exception) {
					}
				}
			}
			this.Close();
		}
	}
}
