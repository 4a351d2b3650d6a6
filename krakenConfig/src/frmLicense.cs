/*
 * Edits the licence key and email held by the config object passed in: the constructor copies its
 * current values into the boxes, OK writes both back and closes, and Cancel closes without
 * writing.
 */
using System;
using System.Windows.Forms;

namespace Kraken_Config {
	/// <summary>
	/// Shows and takes the licence key and email; Apply Settings saves them.
	/// </summary>
	public class frmLicense : System.Windows.Forms.Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtLicenseKey;
		private System.Windows.Forms.TextBox txtLicenseEmail;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private config conf;

		public frmLicense(config conf) {
			InitializeComponent();
			this.conf = conf;
			// The key box shows what getLicenseStatus returns, and OK writes the box back through
			// addlicense even when it is left untouched.
			txtLicenseKey.Text = conf.getLicenseStatus();
			txtLicenseEmail.Text = conf.getLicenseEmail();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtLicenseKey = new System.Windows.Forms.TextBox();
			this.txtLicenseEmail = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Text = "License Key";
			this.txtLicenseKey.Location = new System.Drawing.Point(112, 16);
			this.txtLicenseKey.Name = "txtLicenseKey";
			this.txtLicenseKey.Size = new System.Drawing.Size(216, 20);
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Text = "License Email";
			this.txtLicenseEmail.Location = new System.Drawing.Point(112, 48);
			this.txtLicenseEmail.Name = "txtLicenseEmail";
			this.txtLicenseEmail.Size = new System.Drawing.Size(216, 20);
			this.cmdOK.Location = new System.Drawing.Point(168, 88);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			this.cmdCancel.Location = new System.Drawing.Point(252, 88);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 120);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtLicenseKey);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtLicenseEmail);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmLicense";
			this.Text = "Kraken Config | License";
			this.ResumeLayout(false);
		}
		#endregion

		private void cmdOK_Click(object sender, System.EventArgs e) {
			conf.addlicense(txtLicenseKey.Text);
			conf.addlicenseEmail(txtLicenseEmail.Text);
			this.Close();
		}

		private void cmdCancel_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
