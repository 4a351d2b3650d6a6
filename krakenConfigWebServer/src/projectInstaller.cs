/*
 * Registers the program as a Windows service named Kraken Config that starts automatically and
 * runs under the LocalSystem account, so no user name or password is stored.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Kraken_Config {
	
	[RunInstaller(true)]
	public class ProjectInstaller : Installer {
		private System.ComponentModel.Container components = null;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		public ProjectInstaller() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	


		private void InitializeComponent() {
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			serviceProcessInstaller1.Password = null;
			serviceProcessInstaller1.Username = null;
			serviceInstaller1.ServiceName = "Kraken Config";
			serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1});
		}
	}
}
