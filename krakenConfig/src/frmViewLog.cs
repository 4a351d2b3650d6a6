/*
 * Shows one log event in a fixed-size dialog: the constructor creates the controls, fills two
 * labels and two read-only scrolling text boxes from its arguments, and Close shuts the form.
 */
using System;
using System.Windows.Forms;

namespace Kraken_Config {
	/// <summary>
	/// Shows the four fields of one log event, read-only.
	/// </summary>
	public class frmViewLog : System.Windows.Forms.Form {
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.TextBox txtActionRequired;
		private System.Windows.Forms.Button cmdClose;

		public frmViewLog(string title, string message, string actionRequired, string time) {
			// Must run before the assignments below, which would otherwise hit null controls; a
			// null message or actionRequired throws in Replace.
			InitializeComponent();
			lblTitle.Text = title;
			// Log messages use "\n" line breaks; a multi-line TextBox needs "\r\n".
			txtMessage.Text = message.Replace("\r\n", "\n").Replace("\n", "\r\n");
			txtActionRequired.Text = actionRequired.Replace("\r\n", "\n").Replace("\n", "\r\n");
			lblTime.Text = time;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblTime = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.txtActionRequired = new System.Windows.Forms.TextBox();
			this.cmdClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblTitle.Location = new System.Drawing.Point(8, 8);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(400, 23);
			this.lblTime.Location = new System.Drawing.Point(8, 32);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(400, 23);
			this.label1.Location = new System.Drawing.Point(8, 56);
			this.label1.Name = "label1";
			this.label1.Text = "Message";
			this.txtMessage.Location = new System.Drawing.Point(8, 80);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMessage.Size = new System.Drawing.Size(400, 120);
			this.label2.Location = new System.Drawing.Point(8, 208);
			this.label2.Name = "label2";
			this.label2.Text = "Action Required";
			this.txtActionRequired.Location = new System.Drawing.Point(8, 232);
			this.txtActionRequired.Multiline = true;
			this.txtActionRequired.Name = "txtActionRequired";
			this.txtActionRequired.ReadOnly = true;
			this.txtActionRequired.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtActionRequired.Size = new System.Drawing.Size(400, 80);
			this.cmdClose.Location = new System.Drawing.Point(333, 320);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Text = "Close";
			this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(416, 352);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtActionRequired);
			this.Controls.Add(this.cmdClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmViewLog";
			this.Text = "Kraken Config | Log Event";
			this.ResumeLayout(false);
		}
		#endregion

		private void cmdClose_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
