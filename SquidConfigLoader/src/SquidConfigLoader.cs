/*
 * On launch, builds a one-table DataSet schema, loads krakenConfig.xml from the executable's
 * folder into it, and runs setup only if the first row's blockedSitesRedirector value is
 * non-empty. Setup runs installutil on krakenConfigWebServer.exe, waits for it to exit, then calls
 * classes.startSquid. All work happens in the constructor called from Main.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Kraken_Config
{
    class SquidConfigLoader
    {
        private DataSet squidConfigMain;

        [STAThread]
        static void Main(string[] args)
        {
            new SquidConfigLoader();
        }

        public SquidConfigLoader()
        {
            string configFileData = System.Windows.Forms.Application.StartupPath + "\\krakenConfig.xml";

            squidConfigMain = new DataSet("squidConfigMain");
            // The table must exist before ReadXml so that squidConfConfig elements in the XML fill
            // these known columns.
            squidConfigMain.Tables.Add(createSquidConfConfig());
            squidConfigMain.ReadXml(configFileData);

            if (getBlockedSitesRedirector() == true)
            {
                installWebServer();
            }
        }

        public bool getBlockedSitesRedirector()
        {
            // Rows[0] throws if the XML gave no row; a missing value is DBNull, whose ToString is
            // empty, so it yields false.
            if (squidConfigMain.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"].ToString() == "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void startWebServer()
        {
            classes.startSquid("Kraken Config");
        }

        public void installWebServer()
        {
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.FileName = "installutil.exe";
            // The working directory is the running framework's runtime directory, where
            // installutil.exe is found.
            process.StartInfo.WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory();
            process.StartInfo.Arguments = "\"" + System.Windows.Forms.Application.StartupPath + "\\krakenConfigWebServer.exe\"";
            process.Start();
            // Waiting ensures the web server is started only after installation finishes.
            process.WaitForExit();

            startWebServer();
        }

        /// <summary>
        /// Columns added by name only default to string type.
        /// </summary>
        private DataTable createSquidConfConfig()
        {
            DataTable table = new
                DataTable("squidConfConfig");

            table.Columns.Add("serviceName");
            table.Columns.Add("dns_nameservers");
            table.Columns.Add("blockedSitesRedirector");
            table.Columns.Add("emailAddress");
            table.Columns.Add("realTimeEmail");
            table.Columns.Add("licenseKey");
            table.Columns.Add("licenseEmail");
            table.Columns.Add("version");
            table.Columns.Add("hostname");
            table.Columns.Add("dateInstalled");
            return table;
        }
    }

}
