/*
 * Shows whether a configuration XML file sits beside the executable, whether a Windows service
 * displayed as "Kraken Config" exists, and whether a squid service name could be read from that
 * XML, then lets the user remove all three. fillText computes the "Yes"/"No" flags KC, WS and S
 * plus squidName and writes them to the labels. cmdClear_Click acts only on those stored flags, so
 * they must come from a prior fillText call, which the constructor makes. After clearing, it
 * resets the squid state and calls fillText again to refresh the labels.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Resources;
using Microsoft.Win32;

namespace kraken_Config
{
	/// <summary>
	/// Summary description for clearSettings.
	/// </summary>
	public class clearSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdClear;
		private System.Windows.Forms.Label lblKCInstalled;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblKCConfigured;
		private System.Windows.Forms.Label lblWSConfigured;
		private System.Windows.Forms.Label lblSConfigured;
		private System.Windows.Forms.Button cmdQuit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private string path;
		private string KC;
		private string WS;
		private string S;
		private string squidName;

		public clearSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Built from the executable's folder, so the file is found there whatever the current
			// directory is.
			path = Application.StartupPath + "\\" + "krakenConfig.xml";
			fillText();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmdClear = new System.Windows.Forms.Button();
			this.lblKCInstalled = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblKCConfigured = new System.Windows.Forms.Label();
			this.lblWSConfigured = new System.Windows.Forms.Label();
			this.lblSConfigured = new System.Windows.Forms.Label();
			this.cmdQuit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmdClear
			// 
			this.cmdClear.Location = new System.Drawing.Point(56, 200);
			this.cmdClear.Name = "cmdClear";
			this.cmdClear.TabIndex = 0;
			this.cmdClear.Text = "Clear";
			this.cmdClear.Click += new System.EventHandler(this.cmdClear_Click);

			// 
			// lblKCInstalled
			// 
			this.lblKCInstalled.Location = new System.Drawing.Point(24, 40);
			this.lblKCInstalled.Name = "lblKCInstalled";
			this.lblKCInstalled.Size = new System.Drawing.Size(144, 23);
			this.lblKCInstalled.TabIndex = 1;
			this.lblKCInstalled.Text = "Kraken Config Configured";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Monitoring Service Installed";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Squid Installed";
			// 
			// lblKCConfigured
			// 
			this.lblKCConfigured.Location = new System.Drawing.Point(176, 40);
			this.lblKCConfigured.Name = "lblKCConfigured";
			this.lblKCConfigured.Size = new System.Drawing.Size(56, 23);
			this.lblKCConfigured.TabIndex = 4;

			// 
			// lblWSConfigured
			// 
			this.lblWSConfigured.Location = new System.Drawing.Point(176, 64);
			this.lblWSConfigured.Name = "lblWSConfigured";
			this.lblWSConfigured.Size = new System.Drawing.Size(56, 23);
			this.lblWSConfigured.TabIndex = 5;
			// 
			// lblSConfigured
			// 
			this.lblSConfigured.Location = new System.Drawing.Point(176, 88);
			this.lblSConfigured.Name = "lblSConfigured";
			this.lblSConfigured.Size = new System.Drawing.Size(56, 23);
			this.lblSConfigured.TabIndex = 6;
			// 
			// cmdQuit
			// 
			this.cmdQuit.Location = new System.Drawing.Point(152, 200);
			this.cmdQuit.Name = "cmdQuit";
			this.cmdQuit.TabIndex = 7;
			this.cmdQuit.Text = "Close";
			this.cmdQuit.Click += new System.EventHandler(this.cmdQuit_Click);
			// 
			// clearSettings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 254);
			this.Controls.Add(this.cmdQuit);
			this.Controls.Add(this.lblSConfigured);
			this.Controls.Add(this.lblWSConfigured);
			this.Controls.Add(this.lblKCConfigured);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblKCInstalled);
			this.Controls.Add(this.cmdClear);

			ResourceManager rm= new System.Resources.ResourceManager(typeof(clearSettings));
			this.Icon = ((System.Drawing.Icon)(rm.GetObject("$this.Icon")));

			this.MaximumSize = new System.Drawing.Size(300, 288);
			this.MinimumSize = new System.Drawing.Size(300, 288);
			this.Name = "clearSettings";
			this.Text = "Clear Settings";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new clearSettings());
		}

		private void fillText()
		{
			//check if krakenConfig.xml exists
			if(File.Exists(path)) 
			{ 
				KC = "Yes";
				//load xml:
				DataSet ds = new DataSet(); 
				ds.ReadXml(path);

				//get the squid service name:
				try 
				{
					// A missing table, row or column throws and is swallowed, leaving squidName
					// unchanged, so S then reads "No".
					squidName = ds.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString();
				} 
				catch {}
			}
			else 
			{
				KC = "No";
			}
			lblKCConfigured.Text = KC;

			//check if service is installed
			if(checkSquidServiceIsInstalled("Kraken Config")) 
			{
				WS = "Yes";
			}
			else 
			{
				WS = "No";
			}
			lblWSConfigured.Text = WS;

			// S depends only on a name having been read from the XML, not on the service actually
			// existing; unregisterSquidService does that check itself.
			if(squidName != null && squidName != "") 
			{
				S = "Yes";
			}
			else 
			{
				S = "No";
			}
			lblSConfigured.Text = S;
			
		}
		private void cmdClear_Click(object sender, System.EventArgs e)
		{
			//delete configuration
			if(KC == "Yes")
			{
				File.Delete(path);
			}
			//uninstall web server service
			if(WS == "Yes")
			{
				unInstallWebServer();
			}	
			//uninstall squid service
			if(S == "Yes")
			{
				unregisterSquidService(squidName);
			}
			//reset vars;
			S = "";
			// fillText assigns squidName only when the file exists and holds the value, so without
			// this reset an old name would survive the deleted file and S would still show "Yes".
			squidName = null;
			//refresh text
			fillText();
		}
		//function to check if windows service is installed
		public static bool checkSquidServiceIsInstalled(string name)
		{
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			bool serviceInstalled = false;
			
			foreach (ServiceController scTemp in scServices)
			{
				// The comparison is exact and case-sensitive on the display name, and the loop
				// keeps going after a match.
				if (scTemp.DisplayName == name)
				{
					serviceInstalled = true;
				}
			}
			return serviceInstalled;
		}
		//unregister squid service
		public void unregisterSquidService(string name) 
		{
			if(checkSquidServiceIsInstalled(name))//if installed
			{
				Process pr = new Process();
				//uninstall squid service
				pr.StartInfo.CreateNoWindow = true;
				pr.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				pr.StartInfo.FileName = "squid.exe";
				pr.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
				// Quotes are stripped so the name stays one quoted argument, e.g. Squid gives -r
				// -n "Squid".
				pr.StartInfo.Arguments = "-r -n \"" + name.Replace("\"", "") + "\"";
				pr.Start();
			}
		}
		public void unInstallWebServer()
		{	
			Process pr = new Process();
			pr.StartInfo.CreateNoWindow = true;
			pr.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			pr.StartInfo.FileName = "installutil.exe";
			pr.StartInfo.WorkingDirectory = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
			pr.StartInfo.Arguments = "/u" + " " + '"' + Application.StartupPath + "\\krakenConfigWebServer.exe" + '"';
			pr.Start();
			// Blocks the form until installutil finishes, so the following refresh sees the
			// service removed.
			pr.WaitForExit();
		}

		private void cmdQuit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

	}
}
