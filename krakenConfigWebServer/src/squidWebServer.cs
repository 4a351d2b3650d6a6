/*
 * Hosts the program as a Windows service: OnStart starts the web interface on port 81 and the log
 * monitor, each on its own thread, and OnStop asks both to shut down.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace Kraken_Config {
	public class squidWebServer: System.ServiceProcess.ServiceBase {
		private System.ComponentModel.Container components = null;
		private webserver web;
		private monitor mon;

		public squidWebServer() {
			InitializeComponent();
		}

		static void Main() {
			System.ServiceProcess.ServiceBase[] ServicesToRun;
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new squidWebServer()};
			// ServiceBase.Run blocks while the service control manager drives OnStart and OnStop.
			ServiceBase.Run(ServicesToRun);
		}

		private void InitializeComponent() {
			this.ServiceName = "Kraken Config";
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		protected override void OnStart(string[] args) {
			web = new webserver(81);
			mon = new monitor();
		}

		protected override void OnStop() {
			web.shutdown();
			if (mon != null)
				mon.shutdown();
		}

	
	}

}
