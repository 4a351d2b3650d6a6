/*
 * Keeps a proxy server's settings as two copies of one six-table DataSet and drives the local
 * squid installation from them. squidConfigMain is the last saved state, read from and written to
 * krakenConfig.xml in the executable's folder; squidConfigCurrent is the working copy that the
 * editing members change. ApplyConfig writes the working copy out as squid.conf, diffs the cache
 * directories of the two copies, then makes the working copy the new saved state. Other members
 * control Windows services found by display name, query the running proxy on port 3128 for
 * statistics, active requests and purges, and read the web server's log.xml. Most members read row
 * 0 of squidConfConfig, so that row must exist once the constructor finishes without setting quit.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;

namespace Kraken_Config {
	public class config {

		/// <summary>
		/// Last saved state. ApplyConfig and updateCaches compare it with squidConfigCurrent to
		/// find what changed, and it is then replaced by a copy of the working set.
		/// </summary>
		private DataSet squidConfigMain;
		/// <summary>
		/// Working copy that the setters edit and that ApplyConfig saves. Being public, callers can
		/// also change its tables directly.
		/// </summary>
		public DataSet squidConfigCurrent;
		/// <summary>
		/// Full path of krakenConfig.xml in the executable's folder. The constructor reads it and
		/// ApplyConfig overwrites it.
		/// </summary>
		private string path;

		/// <summary>
		/// Stored ACL values may use this character in place of spaces; getACLs turns it back into
		/// spaces before building each ACLObject.
		/// </summary>
		public string aclSplitChar;
		public string version;
		/// <summary>
		/// The statistics strings below are filled by getCacheManagerInfo from the proxy's info
		/// page, and purgeCacheObject resets them to empty when it fails.
		/// </summary>
		public string HTTPRequests;
		public string requestsMin;
		public string uptime;
		public string noCacheClients;
		public string cacheInMemory;
		public string cacheUsage;
		/// <summary>
		/// Rebuilt on every getCacheManagerInfo call, one row per active request block in the
		/// proxy's reply.
		/// </summary>
		public DataTable active_requests;

		/// <summary>
		/// Set when the saved file cannot be copied into place or first-run setup is not finished;
		/// the constructor then skips the trial, licence and apply steps.
		/// </summary>
		public bool quit;
		/// <summary>
		/// Makes alertAdminDNS show its message only once for the life of this object.
		/// </summary>
		public bool warnedDNSFail;

		/// <summary>
		/// Loads or creates the settings, then runs the trial, licence and apply steps unless quit
		/// was set along the way.
		/// </summary>
		public config() {
			version = "1.5";
			warnedDNSFail = false;
			quit = false;
			path = Application.StartupPath + "\\krakenConfig.xml";
			// A settings file kept in the user's local application data folder is copied next to
			// the executable only when none exists there yet, so an existing file is never
			// overwritten. Any exception from the existence checks is ignored.
			try {
				if (File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\krakenConfig.xml") && !File.Exists(Application.StartupPath + "\\krakenConfig.xml")) {
					try {
						File.Copy(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\krakenConfig.xml", path);
					} catch {
						MessageBox.Show("Unable to update configuration, check permissions", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
						quit = true;
					}
				}
			} catch  {
			}
			HTTPRequests = "";
			requestsMin = "";
			uptime = "";
			noCacheClients = "";
			cacheInMemory = "";
			cacheUsage = "";
			// The active-requests table has only string columns; getCacheManagerInfo fills all
			// four from each request block.
			active_requests = new DataTable("Active Requests");
			active_requests.Columns.Add("ID");
			active_requests.Columns.Add("URI");
			active_requests.Columns.Add("Peer");
			active_requests.Columns.Add("Cache Status");
			aclSplitChar = "_";
			// The six empty tables define the schema that the saved XML is read into and that
			// every other member indexes by table and column name.
			squidConfigMain = new DataSet("squidConfigMain");
			squidConfigMain.Tables.Add(createSquidConfLines());
			squidConfigMain.Tables.Add(createSquidConfCaches());
			squidConfigMain.Tables.Add(createSquidConfACLs());
			squidConfigMain.Tables.Add(createSquidConfAccess());
			squidConfigMain.Tables.Add(createSquidConfConfig());
			squidConfigMain.Tables.Add(createSquidConfBlockedList());
			// The schema of the empty tables goes to a temporary file so it can be read back
			// before the saved data; the file is deleted after both branches below.
			string temp = Path.GetTempFileName();
			squidConfigMain.WriteXmlSchema(temp);
			bool modified = false;
			if (File.Exists(path)) {
				squidConfigMain.ReadXmlSchema(temp);
				squidConfigMain.ReadXml(path);
				// From here both copies hold the same data; edits go to squidConfigCurrent until
				// ApplyConfig saves them.
				squidConfigCurrent = squidConfigMain.Copy();
				// A saved file from another version is upgraded, stamped with the current version
				// and marked for saving. The web server is installed or removed to match whether a
				// redirector is set. Example: a file stamped "1.4" goes through upgradeConfig and
				// ends with version "1.5".
				if (version != squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["version"].ToString()) {
					upgradeConfig();
					squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["version"] = version;
					if (getBlockedSitesRedirector()) {
						installWebServer();
					} else {
						unInstallWebServer();
					}
					modified = true;
				}
				// The result of classes.checkForUpgrade only decides whether the notice is shown;
				// it does not change any settings.
				if (classes.checkForUpgrade(version)) {
					MessageBox.Show("New version of Kraken Config available from the website.\nhttp://www.vendor-site.example", "Kraken Config Alert" , MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} else {
				// With no saved file, the setup dialog receives the empty schema. Its finished
				// flag decides whether its conf becomes the saved state or the constructor gives
				// up and sets quit.
				easyConfig ec = new easyConfig(squidConfigMain);
				ec.ShowDialog();
				if (ec.finished) {
					squidConfigMain = ec.conf;
					squidConfigCurrent = squidConfigMain.Copy();
					squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["version"] = version;
					modified = true;
				} else {
					MessageBox.Show("Setup did not finish successfully.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);

					quit = true;
				}
			}
			File.Delete(temp);
			if (!quit) {
				// An empty dateInstalled means no trial has started yet. The stored value is the
				// moment the trial ends, 30 days ahead of now, not the moment of installation.
				if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"].ToString() == "") {
					squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"] = DateTime.Now.AddDays(30).ToString();
					MessageBox.Show("Thanks for trying Kraken Config, you now have a free 30 day trial of ths software.\nPlease refer to license information provided in the help menu for more information.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
					modified = true;
				}
				// The message appears only when no licence key is stored and the trial end has
				// passed. Example: stored end on day 30, now on day 31, so getLicenseDaysRemaining
				// gives +86400 and the message is shown.
				if (getLicenseStatus() == "" && getLicenseDaysRemaining() > 0) {
					MessageBox.Show("Your trial installation has expired, monitoring features will now be disabled untill you purchase a license from:\nhttp://www.vendor-site.example", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Saving happens only when the version stamp, setup or the trial date changed
				// something, so an ordinary start leaves squid.conf and the service alone.
				if (modified) {
					ApplyConfig();
				}
			}
		}

		/// <summary>
		/// Subtracts the stored trial end from now and returns the difference in seconds. The value
		/// is negative while the end date lies ahead and positive once it has passed; an empty or
		/// unparseable date makes Convert.ToDateTime throw.
		/// </summary>
		public double getLicenseDaysRemaining() {
			TimeSpan tp = DateTime.Now.Subtract(Convert.ToDateTime(squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"].ToString()));
			return tp.TotalSeconds;
		}

		/// <summary>
		/// Moves a "visible_hostname" line from the free-form lines into the hostname field.
		/// Example: "visible_hostname proxy1" sets hostname to "proxy1" and deletes that line. A
		/// bare "visible_hostname" has no second token, so index 1 throws, the catch swallows it
		/// and the line is kept.
		/// </summary>
		private void upgradeConfig() {
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfLines"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfLines"].Rows[i]["line"].ToString().StartsWith("visible_hostname")) {
					try {
						string[] hostnamesplit = squidConfigCurrent.Tables["squidConfLines"].Rows[i]["line"].ToString().Split(' ');
						setHostName(hostnamesplit[1]);
						squidConfigCurrent.Tables["squidConfLines"].Rows[i].Delete();
					} catch {}
				}
			}
		}

		/// <summary>
		/// Holds any squid.conf line that is not a cache_dir, acl or dns_nameservers directive,
		/// stored whole.
		/// </summary>
		private DataTable createSquidConfLines() {
			DataTable dt = new DataTable("squidConfLines");
			dt.Columns.Add("line");
			return dt;
		}

		/// <summary>
		/// One row per cache_dir directive; the five columns follow the directive's fields in
		/// order.
		/// </summary>
		private DataTable createSquidConfCaches() {
			DataTable dt = new DataTable("squidConfCaches");
			dt.Columns.Add("type");
			dt.Columns.Add("dir");
			dt.Columns.Add("size");
			dt.Columns.Add("l1");
			dt.Columns.Add("l2");
			return dt;
		}

		/// <summary>
		/// One row per acl directive. The values column keeps the ACL's values, and the allow
		/// column must hold a Boolean string for getACLs to work.
		/// </summary>
		private DataTable createSquidConfACLs() {
			DataTable dt = new DataTable("squidConfACLs");
			dt.Columns.Add("name");
			dt.Columns.Add("type");
			dt.Columns.Add("values");
			dt.Columns.Add("comment");
			dt.Columns.Add("allow");
			dt.Columns.Add("aclvar");
			return dt;
		}

		/// <summary>
		/// Access rules. The values column holds the ACL name a rule refers to, which is how the
		/// NonBaseACL methods find the matching ACL row.
		/// </summary>
		private DataTable createSquidConfAccess() {
			DataTable dt = new DataTable("squidConfAccess");
			dt.Columns.Add("type");
			dt.Columns.Add("order");
			dt.Columns.Add("allow");
			dt.Columns.Add("values");
			dt.Columns.Add("base");
			dt.Columns.Add("comment");
			return dt;
		}

		/// <summary>
		/// Single-row table of program settings. Every column is a string, so Boolean values stored
		/// into it come back as "True" or "False".
		/// </summary>
		private DataTable createSquidConfConfig() {
			DataTable dt = new DataTable("squidConfConfig");
			dt.Columns.Add("serviceName");
			dt.Columns.Add("dns_nameservers");
			dt.Columns.Add("blockedSitesRedirector");
			dt.Columns.Add("emailAddress");
			dt.Columns.Add("realTimeEmail");
			dt.Columns.Add("licenseKey");
			dt.Columns.Add("licenseEmail");
			dt.Columns.Add("version");
			dt.Columns.Add("hostname");
			dt.Columns.Add("dateInstalled");
			dt.Columns.Add("cacheWindowsUpdates");
			dt.Columns.Add("NCSAAuth");
			dt.Columns.Add("NTLMAuth");
			dt.Columns.Add("authGroup");
			return dt;
		}

		private DataTable createSquidConfBlockedList() {
			DataTable dt = new DataTable("squidConfBlockedList");
			dt.Columns.Add("uri");
			return dt;
		}

		/// <summary>
		/// Copies one ACLObject into a new ACL row; a null argument is ignored. The aclvar column
		/// is left unset.
		/// </summary>
		public void AddACL(ACLObject acl) {
			if (acl != null) {
				DataRow dr = squidConfigCurrent.Tables["squidConfACLs"].NewRow();
				dr["name"] = acl.getName();
				dr["type"] = acl.getType();
				dr["values"] = acl.getValues();
				dr["comment"] = acl.getComment();
				dr["allow"] = acl.getAllow();
				squidConfigCurrent.Tables["squidConfACLs"].Rows.Add(dr);
			}
		}

		/// <summary>
		/// Returns the squid.conf text built from the working copy by the helper in classes, or an
		/// empty string after showing any exception it throws.
		/// </summary>
		public string generateConfigForDisplay() {
			string result = "";
			try {
				result = classes.generateConfigForDisplay(ref squidConfigCurrent);
			} catch (Exception eg) {
				MessageBox.Show(eg.Message + "\r\n" + eg.Source, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the cache, line and ACL tables from edited config text and clears the access
		/// table. Blank lines and lines starting with "#" after leading spaces are skipped. The
		/// settings row is only touched by a dns_nameservers line, and the blocked list is left as
		/// it was.
		/// </summary>
		public void generateDataSetConfigFromDisplay(string richTextConfig) {
			StringReader sr = new StringReader(richTextConfig);
			int j = 0;
			string line = sr.ReadLine();
			squidConfigCurrent.Tables["squidConfCaches"].Rows.Clear();
			squidConfigCurrent.Tables["squidConfLines"].Rows.Clear();
			squidConfigCurrent.Tables["squidConfACLs"].Rows.Clear();
			squidConfigCurrent.Tables["squidConfAccess"].Rows.Clear();
			while (line != null) {
				while (line.StartsWith(" ")) {
					line = line.Remove(0, 1);
				}
				if (!line.StartsWith("#")) {
					while (line.StartsWith(" ")) {
						line = line.Remove(0, 1);
					}
					if (line != "") {
						// Splitting on single spaces leaves empty tokens where spaces repeat,
						// which the loops below step over.
						string[] lines = line.Split(' ');
						j = 0;

						string values;
						switch (lines[j]) {
							// Each of the five fields takes the next non-empty token. Example:
							// "cache_dir ufs c:/squid/var/cache 100 16 256" gives type ufs, dir
							// c:/squid/var/cache, size 100, l1 16 and l2 256. A line with fewer
							// fields throws out of this method after the tables have already been
							// cleared.
							case "cache_dir":
								DataRow dr = squidConfigCurrent.Tables["squidConfCaches"].NewRow();
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["type"] = lines[j];
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["dir"] = lines[j];
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["size"] = lines[j];
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["l1"] = lines[j];
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["l2"] = lines[j];
								squidConfigCurrent.Tables["squidConfCaches"].Rows.Add(dr);
								break;
							case "acl":
								dr = squidConfigCurrent.Tables["squidConfACLs"].NewRow();
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["name"] = lines[j];
								j++;
								while (j < lines.Length && lines[j] == "") {
									j++;
								}
								dr["type"] = lines[j];
								j++;
								values = "";
								while (j < lines.Length && lines[j] != "#") {
									if (lines[j] != "") {
										// Space-separated, as squid reads them and as setup stores them.
										values += (values == "" ? "" : " ") + lines[j];
									}
									j++;
								}
								dr["values"] = values;
								// A "#" as the last token leaves the comment unset, because
								// nothing follows it.
								if (lines.Length > j + 1) {
									j++;
									dr["comment"] = String.Join(" ", lines, j, lines.Length - j);
								}
								squidConfigCurrent.Tables["squidConfACLs"].Rows.Add(dr);
								break;
							case "dns_nameservers":
								// Servers are read past empty tokens and joined with spaces as the
								// network settings keep them.
								j = 1;
								string DNSs = "";
								while (j < lines.Length) {
									if (lines[j] != "") {
										// Each server gets a trailing space, matching the format
										// that setDNSServers and removeDNSServers write.
										DNSs += lines[j] + " ";
									}
									j++;
								}
								squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"] = DNSs;
								break;
							// The line is stored after its leading spaces were removed above, with
							// any trailing text kept.
							default:
								dr = squidConfigCurrent.Tables["squidConfLines"].NewRow();
								dr["line"] = line;
								squidConfigCurrent.Tables["squidConfLines"].Rows.Add(dr);
								break;
						}
					}
				}
				line = sr.ReadLine();
			}
		}
		
		/// <summary>
		/// Runs squid.exe with -i to install the service under the configured name, only when no
		/// service with that display name exists. Quotes are stripped from the name so it cannot
		/// break the quoted argument. The process is started but not waited for.
		/// </summary>
		public void registerSquidService() {
			if (!checkSquidServiceIsInstalled()) {
				Process process = new Process();
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.FileName = "squid.exe";
				process.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
				process.StartInfo.Arguments = "-i -n \"" + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString().Replace("\"", "") + "\"";
				process.Start();
			}
		}

		/// <summary>
		/// Same as registerSquidService, but with -r to remove the service, and only when it is
		/// present.
		/// </summary>
		public void unregisterSquidService() {
			if (checkSquidServiceIsInstalled()) {
				Process process = new Process();
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.FileName = "squid.exe";
				process.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
				process.StartInfo.Arguments = "-r -n \"" + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString().Replace("\"", "") + "\"";
				process.Start();
			}
		}

		/// <summary>
		/// Services are matched by display name against the configured serviceName. A stopped match
		/// is started, and the call blocks without a timeout until it is running.
		/// </summary>
		public void startSquid() {
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					if (scTemp.Status == ServiceControllerStatus.Stopped) {
						scTemp.Start();
						scTemp.WaitForStatus(ServiceControllerStatus.Running);
					}
				}
			}
		}

		/// <summary>
		/// The first pass stops every running match; the second starts every stopped one.
		/// WaitForStatus refreshes the cached status, so the second pass sees the stop. A service
		/// that was already stopped is started as well.
		/// </summary>
		public void restartSquid() {
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					if (scTemp.Status == ServiceControllerStatus.Running) {
						scTemp.Stop();
						scTemp.WaitForStatus(ServiceControllerStatus.Stopped);
					}
				}
			}
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					if (scTemp.Status == ServiceControllerStatus.Stopped) {
						scTemp.Start();
						scTemp.WaitForStatus(ServiceControllerStatus.Running);
					}
				}
			}
		}

		/// <summary>
		/// Stops a running service with the configured display name, blocking without a timeout
		/// until it reports Stopped.
		/// </summary>
		public void stopSquid() {
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					if (scTemp.Status == ServiceControllerStatus.Running) {
						scTemp.Stop();
						scTemp.WaitForStatus(ServiceControllerStatus.Stopped);
					}
				}
			}
		}

		/// <summary>
		/// True when any installed service has the configured serviceName as its display name.
		/// </summary>
		public bool checkSquidServiceIsInstalled() {
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			bool result = false;
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the status name, such as "Running" or "Stopped", of the last matching service,
		/// or an empty string when none matches. ApplyConfig relies on the exact text "Running".
		/// </summary>
		public string checkSquidServiceState() {
			ServiceController[] scServices;
			scServices = ServiceController.GetServices();
			string result = "";
			foreach (ServiceController scTemp in scServices) {
				if (scTemp.DisplayName == squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString()) {
					result = scTemp.Status.ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Reports the working set of the first process named squid in whole kilobytes, rounded
		/// down. Example: 5,000,000 bytes gives "4882 KB". With no such process the result is
		/// empty.
		/// </summary>
		public string checkSquidServiceMem() {
			Process[] processes;
			string result = "";
			processes = Process.GetProcessesByName("squid");
			if (processes.Length > 0) {
				result = Convert.ToString(processes[0].WorkingSet / 1024) + " KB";
			}
			return result;
		}

		/// <summary>
		/// Rebuilds each ACL row as directive text, "acl  name type values" with aclSplitChar
		/// turned into spaces, for the ACLObject constructor. Column 4 is allow, which
		/// Convert.ToBoolean must accept; a row whose allow was never set, such as one read from
		/// config text, makes this throw.
		/// </summary>
		public ACLObject[] getACLs() {
			ACLObject[] result = new ACLObject[squidConfigCurrent.Tables["squidConfACLs"].Rows.Count];
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				result[i] = new ACLObject("acl  " + squidConfigCurrent.Tables["squidConfACLs"].Rows[i][0] + " " + squidConfigCurrent.Tables["squidConfACLs"].Rows[i][1] + " " + squidConfigCurrent.Tables["squidConfACLs"].Rows[i][2].ToString().Replace(aclSplitChar, " "), Convert.ToBoolean(squidConfigCurrent.Tables["squidConfACLs"].Rows[i][4]));
			}
			return result;
		}

		/// <summary>
		/// Tries kraken-config-ACL0, ACL1 and so on and returns the first name no ACL row uses.
		/// Example: with ACL0 and ACL1 taken it returns ACL2; with only ACL1 taken it returns ACL0.
		/// </summary>
		public string getPossibleACLName() {
			bool gotName = true;
			int index = -1;
			string name = "";
			while (gotName) {
				index++;
				gotName = false;
				name = "kraken-config-ACL" + index.ToString();
				for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
					if (name == squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"].ToString()) {
						gotName = true;
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Column 0 is the ACL name, returned in table order.
		/// </summary>
		public string[] getACLList() {
			string[] result = new string[squidConfigCurrent.Tables["squidConfACLs"].Rows.Count];
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				result[i] = squidConfigCurrent.Tables["squidConfACLs"].Rows[i][0].ToString();
			}
			return result;
		}

		/// <summary>
		/// The position counts only access rows whose base column is not exactly "true", in table
		/// order; the other NonBaseACL methods and getNonBaseACLList count the same way. Slots are
		/// 0 rule values (the ACL name), 1 the ACL's own values, 2 allow and 3 comment. An
		/// out-of-range position leaves every slot null.
		/// </summary>
		public string[] getNonBaseACL(int position) {
			string[] result = new string[4];
			string name = "";
			int j = 0;
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				// The test is case-sensitive, so a base value of "True" counts as non-base.
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == position) {
						result[0] = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString();
						result[2] = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["allow"].ToString();
						result[3] = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["comment"].ToString();
						name = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString();
					}
					j++;
				}
			}
			// Any ACL row whose name equals the rule's name fills slot 1; with duplicate names the
			// last match wins.
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"].ToString() == name && name != "") {
					result[1] = squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["values"].ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Takes the same four-slot layout that getNonBaseACL returns, so values needs at least
		/// four entries. Slot 2 decides allow: "false" in any case, after trimming, stores "deny"
		/// and anything else stores "allow". The ACL the rule pointed to is renamed to slot 0,
		/// which keeps rule and ACL linked.
		/// </summary>
		public void editNonBaseACL(int position, string[] values) {
			string orig = "";
			int j = 0;
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == position) {
						orig = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString();
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"] = values[0];
						if (values[2].ToLower().Trim() == "false") {
							squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["allow"] = "deny";
						} else {
							squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["allow"] = "allow";
						}
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["comment"] = values[3];
					}
					j++;
				}
			}
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"].ToString() == orig && orig != "") {
					squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["values"] = values[1];
					squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"] = values[0];
				}
			}
		}

		/// <summary>
		/// Swaps all field values of the chosen non-base rule with the table row just before it,
		/// moving the rule one place earlier. That row may be a base rule, and position must not
		/// point at the first table row.
		/// </summary>
		public void incNonBaseACL(int position) {
			int j = 0;
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == position) {
						object[] a = squidConfigCurrent.Tables["squidConfAccess"].Rows[i].ItemArray;
						object[] b = squidConfigCurrent.Tables["squidConfAccess"].Rows[i - 1].ItemArray;
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i - 1].ItemArray = a;
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i].ItemArray = b;
					}
					j++;
				}
			}
		}
		/// <summary>
		/// Swaps the chosen non-base rule with the table row right after it, moving it one place
		/// later. The chosen rule must not be the last row in the table.
		/// </summary>
		public void decNonBaseACL(int position) {
			int j = 0;
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == position) {
						object[] a = squidConfigCurrent.Tables["squidConfAccess"].Rows[i].ItemArray;
						object[] b = squidConfigCurrent.Tables["squidConfAccess"].Rows[i + 1].ItemArray;
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i + 1].ItemArray = a;
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i].ItemArray = b;
					}
					j++;
				}
			}
		}

		/// <summary>
		/// Returns "values - comment" for each non-base rule, in the same order that the position
		/// arguments of the other NonBaseACL methods count.
		/// </summary>
		public object[] getNonBaseACLList() {
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					list.Add(squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString() + " - " + squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["comment"].ToString());
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Deletes the chosen non-base rule and every ACL row that has its name. When such an ACL
		/// is of type proxy_auth, both authentication helpers and the auth group are cleared as
		/// well.
		/// </summary>
		public void deleteNonBaseACL(int delInt) {
			int j = 0;
			string delName = "";
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == delInt) {
						delName = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString();
						squidConfigCurrent.Tables["squidConfAccess"].Rows[i].Delete();
					}
					j++;
				}
			}
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"].ToString() == delName && delName != "") {
					if (squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["type"].ToString().ToLower().Trim() == "proxy_auth") {
						unInstallNTLM();
						unInstallNCSA();
					}
					squidConfigCurrent.Tables["squidConfACLs"].Rows[i].Delete();
				}
			}
		}

		/// <summary>
		/// True when the chosen non-base rule names an ACL of type proxy_auth, compared
		/// case-insensitively after trimming.
		/// </summary>
		public bool isAuthNonBaseACL(int aclInt) {
			bool result = false;
			int j = 0;
			string name = "";
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["base"].ToString() != "true") {
					if (j == aclInt) {
						name = squidConfigCurrent.Tables["squidConfAccess"].Rows[i]["values"].ToString();
					}
					j++;
				}
			}
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++) {
				if (squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["name"].ToString() == name && name != "" && squidConfigCurrent.Tables["squidConfACLs"].Rows[i]["type"].ToString().ToLower().Trim() == "proxy_auth") {
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Saves the working copy and applies it. The order matters: the redirector and cache diffs
		/// compare squidConfigMain with squidConfigCurrent, so both must run before the working
		/// copy becomes the new saved state. Any exception is shown and ends the method there, so
		/// squid may be left stopped.
		/// </summary>
		public void ApplyConfig() {
			try {
				string currentSquidState = checkSquidServiceState();
				string oldBlockedSitesRedirector = squidConfigMain.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"].ToString();
				string currBlockedSitesRedirector = squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"].ToString();
				// The web server is installed or removed only when the redirector setting differs
				// from the saved one.
				if (oldBlockedSitesRedirector != currBlockedSitesRedirector) {
					if (getBlockedSitesRedirector()) {
						installWebServer();
					} else {
						unInstallWebServer();
					}
				}
				// The proxy is stopped before squid.conf is overwritten, and started again below
				// only if it was running when this call began.
				classes.stopSquid(squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString());
				StreamWriter w = new StreamWriter("c:\\squid\\etc\\squid.conf");
				w.Write(classes.generateConfigForDisplay(ref squidConfigCurrent));
				w.Close();
				// Creates or deletes cache directories by comparing the saved and working copies,
				// so it has to run before the copy below.
				updateCaches();
				squidConfigMain = squidConfigCurrent.Copy();
				squidConfigMain.WriteXml(path);
				// With a redirector set, the web server service is restarted so it runs against
				// the newly saved settings.
				if (getBlockedSitesRedirector()) {
					stopWebServer();
					startWebServer();
				}
				if (currentSquidState == "Running") {
					classes.startSquid(squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString());
				}
				MessageBox.Show("Your setings have been saved.", "Kraken Config", MessageBoxButtons.OK, MessageBoxIcon.Information);
			} catch (Exception e) {
				MessageBox.Show(e.Message + "\r\n" + e.Source + "\r\n" + e.StackTrace + "\r\n" + e.TargetSite, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Fetches the proxy's info and active_requests pages over two plain TCP connections to
		/// port 3128 on the first address that localhost resolves to. Every failure, including a
		/// proxy that is not running, is swallowed and leaves the fields as they were.
		/// </summary>
		public void getCacheManagerInfo() {
			try {
				IPHostEntry iphe = Dns.Resolve("localhost");
				System.Console.WriteLine(iphe.HostName);
				IPAddress[] addressList = iphe.AddressList;
				EndPoint hep = new IPEndPoint(addressList[0], 3128);
				Socket s = new Socket(hep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				s.Connect(hep);

				Encoding asciiEncoder = Encoding.ASCII;
				string msg = "GET cache_object://localhost/info HTTP/1.0\r\n\r\n";
				byte[] msgSend = asciiEncoder.GetBytes(msg);
				byte[] msgRecv = new byte[256];

				s.Send(msgSend, msgSend.Length, 0);
				// Reads in 256-byte chunks until Receive returns 0, which happens once the proxy
				// closes the HTTP/1.0 connection, so the whole reply is collected.
				int bytes = s.Receive(msgRecv, msgRecv.Length, 0);
				System.Console.WriteLine(bytes);
				string strRetPage = null;
				strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
				while (bytes > 0) {
					bytes = s.Receive(msgRecv, msgRecv.Length, 0);
					strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
					System.Console.WriteLine(strRetPage);
				}

				s.Shutdown(SocketShutdown.Both);
				s.Close();
				StringReader sr = new StringReader(strRetPage);
				string line="";
				string[] temp;
				while ((line = sr.ReadLine()) != null) {
					if (line != "") {
						line = line.Trim();
						// Lines are split on tabs. Swap size takes the second field; the others
						// take the last field, which holds the value after the label.
						if (line.StartsWith("Storage Swap size")) {
							temp = line.Split('\t');
							cacheUsage = temp[1];
						}
						if (line.StartsWith("Storage Mem size")) {
							temp = line.Split('\t');
							cacheInMemory = temp[temp.Length - 1];
						}
						if (line.StartsWith("Number of clients accessing cache")) {
							temp = line.Split('\t');
							noCacheClients = temp[temp.Length - 1];
						}
						// The first space-separated word of the last tab field is the uptime in
						// seconds. Example: 90061 gives 1 day, 3661 left so 1 hour, 61 left so 1
						// minute, and 1 second, shown as "1D 1H 1M 1S".
						if (line.StartsWith("UP Time")) {
							temp = line.Split('\t');
							temp = temp[temp.Length - 1].Split(' ');
							string strUpTime = temp[0];
							double days = Math.Floor(Convert.ToDouble(strUpTime) / 86400);
							double hours = Math.Floor((Convert.ToDouble(strUpTime) - (days * 86400)) / 3600);
							double minutes = Math.Floor((Convert.ToDouble(strUpTime) - ((hours * 3600) + (days * 86400))) / 60);
							double secs = Math.Floor(Convert.ToDouble(strUpTime) - ((minutes * 60) + (days * 86400) + (hours * 3600)));
							uptime = days + "D " + hours + "H " + minutes + "M " + secs + "S";
						}
						if (line.StartsWith("Average HTTP requests per minute since start")) {
							temp = line.Split('\t');
							requestsMin = temp[temp.Length - 1];
						}
						if (line.StartsWith("Number of HTTP requests received")) {
							temp = line.Split('\t');
							HTTPRequests = temp[temp.Length - 1];
						}
					}
				}
				s = new Socket(hep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				s.Connect(hep);
				msg = "GET cache_object://localhost/active_requests HTTP/1.0\r\n\r\n";
				msgSend = asciiEncoder.GetBytes(msg);
				msgRecv = new byte[256];
				s.Send(msgSend, msgSend.Length, 0);
				bytes = s.Receive(msgRecv, msgRecv.Length, 0);
				System.Console.WriteLine(bytes);
				strRetPage = null;
				strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
				while (bytes > 0) {
					bytes = s.Receive(msgRecv, msgRecv.Length, 0);
					strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
					System.Console.WriteLine(strRetPage);
				}
				s.Shutdown(SocketShutdown.Both);
				s.Close();
				sr = new StringReader(strRetPage);
				line = "";
				// Rows are cleared before parsing, so a failure part-way leaves only the requests
				// read so far.
				active_requests.Rows.Clear();
				// The reply's HTTP headers, up to the first empty line, hold a "Connection" line
				// of their own, so they are skipped.
				while ((line = sr.ReadLine()) != null && line != "") {
				}
				while ((line = sr.ReadLine()) != null) {
					if (line != "") {
						line = line.Trim();
						// Each active request is a block. The ID is on the "Connection" line, the
						// peer is 4 lines further, the URI on the next line that starts with "uri"
						// (squid 2.x has a "defer" line before it, later versions not), and the
						// cache status on the next line. Any exception leaves the table partly filled,
						// because the outer catch ignores it.
						if (line.StartsWith("Connection")) {
							DataRow dr = active_requests.NewRow();
							temp = line.Split(' ');
							dr["ID"] = temp[1];
							line = sr.ReadLine();
							line = sr.ReadLine();
							line = sr.ReadLine();
							line = sr.ReadLine();
							line = line.Trim();
							temp = line.Split(' ');
							dr["Peer"] = temp[1];
							while (!(line = sr.ReadLine()).Trim().StartsWith("uri ")) {
							}
							line = line.Trim();
							temp = line.Split(' ');
							dr["URI"] = temp[1];
							line = sr.ReadLine();
							line = line.Trim();
							temp = line.Split(' ');
							dr["Cache Status"] = temp[1];
							active_requests.Rows.Add(dr);
						}
					}
				}
			} catch (Exception) {
			}
		}

		public void purgeCacheObject(string uri) {
			try {
				if (uri != "") {
					if (!uri.StartsWith("http://") && !uri.StartsWith("ftp://")) {
						uri = "http://" + uri;
					}
					IPHostEntry iphe = Dns.Resolve("localhost");
					System.Console.WriteLine(iphe.HostName);
					IPAddress[] addressList = iphe.AddressList;
					EndPoint hep = new IPEndPoint(addressList[0], 3128);
					Socket s = new Socket(hep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					s.Connect(hep);
					Encoding asciiEncoder = Encoding.ASCII;
					string msg = "PURGE " + uri + " HTTP/1.0\r\n\r\n";
					byte[] msgSend = asciiEncoder.GetBytes(msg);
					byte[] msgRecv = new byte[256];
					s.Send(msgSend, msgSend.Length, 0);
					int bytes = s.Receive(msgRecv, msgRecv.Length, 0);
					System.Console.WriteLine(bytes);
					string strRetPage = null;
					strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
					while (bytes > 0) {
						bytes = s.Receive(msgRecv, msgRecv.Length, 0);
						strRetPage = strRetPage + asciiEncoder.GetString(msgRecv, 0, bytes);
						System.Console.WriteLine(strRetPage);
					}
					s.Shutdown(SocketShutdown.Both);
					s.Close();
					StringReader sr = new StringReader(strRetPage);
					string line = "";
					while ((line = sr.ReadLine()) != null) {
						// Each line starting with "HTTP" is taken as a status line. 200 means the
						// object was removed and 404 that it was not cached; any other code is
						// reported as an error.
						if (line != "" && line.StartsWith("HTTP")) {
							string[] temp = line.Split(' ');
							switch (temp[1]) {
								case "200":
									MessageBox.Show(uri + "\nWas removed from the cache.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
									break;
								case "404":
									MessageBox.Show(uri + "\nWas not in the cache.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
									break;
								default:
									MessageBox.Show("Error occured when connecting to cache.", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
							}
						}
					}
				} else {
					MessageBox.Show("Please enter a URI", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} catch {
				HTTPRequests = "";
				requestsMin = "";
				uptime = "";
				noCacheClients = "";
				cacheInMemory = "";
				cacheUsage = "";
			}
		}

		/// <summary>
		/// Only the first call shows a message; warnedDNSFail is set after it and is not reset in
		/// this class.
		/// </summary>
		public void alertAdminDNS(string IP, string queries, string responses) {
			if (!warnedDNSFail) {
				alertAdmin("DNS failing please attend to " + IP + " " + queries + " " + responses);
				warnedDNSFail = true;
			}
		}

		public void alertAdmin(string message) {
			MessageBox.Show(message);
		}

		public string getHostName() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["hostname"].ToString();
		}

		/// <summary>
		/// Only the working copy changes; the new name is saved by ApplyConfig.
		/// </summary>
		public void setHostName(string name) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["hostname"] = name;
		}
		/// <summary>
		/// The array is sized to the number of tokens after trimming the stored string and
		/// splitting it on single spaces, and the tokens fill it in order. Example: "ns1 ns2 "
		/// gives {"ns1", "ns2"}.
		/// </summary>
		public string[] getDNSServers() {
			int j = 0;
			string[] servers = new string[squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"].ToString().Trim().Split(' ').Length];
			foreach (string s in squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"].ToString().Trim().Split(' ')) {
				if (s != "" || s != null) {
					servers[j] = s;
					j++;
				}
			}
			return servers;
		}

		/// <summary>
		/// Joins the non-empty entries, each followed by a space. Example: {"ns1", "", "ns2"}
		/// stores "ns1 ns2 ".
		/// </summary>
		public void setDNSServers(string[] dns) {
			string newdns = "";
			foreach (string s in dns) {
				if (s != "") {
					newdns = newdns + s + " ";
				}
			}
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"] = newdns;
		}

		/// <summary>
		/// Trailing spaces are trimmed before appending so the list keeps one separator per entry.
		/// Example: "ns1 " plus "ns2" stores "ns1 ns2 "; an empty field gives " ns2 ", whose
		/// leading space getDNSServers trims off.
		/// </summary>
		public void AddDNSServers(string dns) {
			string newdns;
			newdns = squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"].ToString().TrimEnd(' ') + " " + dns + " ";
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"] = newdns;
		}

		/// <summary>
		/// index counts only non-empty entries, so stray double spaces do not shift it.
		/// </summary>
		public void removeDNSServers(int index) {
			// Example: "ns1  ns2 ns3 " with index 1 stores "ns1 ns3 ", rebuilt with single spaces
			// and a trailing space.
			int j = 0;
			string newdns = "";
			foreach (string s in squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"].ToString().Split(' ')) {
				if (s != "") {
					if (j != index) {
						newdns = newdns + s + " ";
					}
					j++;
				}
			}
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dns_nameservers"] = newdns;
		}

		/// <summary>
		/// Enabling the redirector stores the quoted path of redir.exe in the executable's folder,
		/// written with forward slashes. Any non-empty value counts as enabled in
		/// getBlockedSitesRedirector.
		/// </summary>
		public void addBlockedSitesRedirector() {
			string redir = "\"" + Application.StartupPath + "\\redir.exe\"";
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"] = redir.Replace("\\", "/");
		}

		public void removeBlockedSitesRedirector() {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"] = "";
		}

		/// <summary>
		/// Enabled means the redirector field is non-empty; no check is made that the stored path
		/// exists.
		/// </summary>
		public bool getBlockedSitesRedirector() {
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["blockedSitesRedirector"].ToString() == "") {
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Registers krakenConfigWebServer.exe as a service with installutil.exe from the current
		/// runtime's folder, waits for that to finish, then starts the service.
		/// </summary>
		public void installWebServer() {
			Process proc = new Process();
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.FileName = "installutil.exe";
			proc.StartInfo.WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory();
			proc.StartInfo.Arguments = "\"" + Application.StartupPath + "\\krakenConfigWebServer.exe\"";
			proc.Start();
			proc.WaitForExit();
			startWebServer();
		}

		/// <summary>
		/// Runs installutil.exe with /u to remove the web server service, waiting for it to finish;
		/// the service is not stopped here first.
		/// </summary>
		public void unInstallWebServer() {
			Process proc = new Process();
			proc.StartInfo.CreateNoWindow = true;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.FileName = "installutil.exe";
			proc.StartInfo.WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory();
			proc.StartInfo.Arguments = "/u \"" + Application.StartupPath + "\\krakenConfigWebServer.exe\"";
			proc.Start();
			proc.WaitForExit();
		}

		/// <summary>
		/// Passes the fixed service name "Kraken Config" to the same helper that ApplyConfig gives
		/// the proxy's service name.
		/// </summary>
		public void startWebServer() {
			classes.startSquid("Kraken Config");
		}

		public void stopWebServer() {
			classes.stopSquid("Kraken Config");
		}

		/// <summary>
		/// Returns the cache directories in table order; an index into this list is what
		/// removeCache takes.
		/// </summary>
		public string[] getCaches() {
			string[] list = new string[squidConfigCurrent.Tables["squidConfCaches"].Rows.Count];
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; i++) {
				list[i] = squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].ToString();
			}
			return list;
		}

		/// <summary>
		/// The first pass deletes, with their contents, saved cache directories that the working
		/// copy no longer lists. The second creates newly listed ones that do not exist on disk
		/// yet. squid -z runs only if a directory was actually deleted or created. Example: saved
		/// c:/cache1 and working c:/cache2 deletes cache1, creates cache2 and runs -z.
		/// </summary>
		private void updateCaches() {
			bool buildCaches = false;
			for (int i = 0; i < squidConfigMain.Tables["squidConfCaches"].Rows.Count; i++) {
				int j = -1;
				for (int k = 0; k < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; k++) {
					if (squidConfigMain.Tables["squidConfCaches"].Rows[i]["dir"].Equals(squidConfigCurrent.Tables["squidConfCaches"].Rows[k]["dir"])) {
						j = i;
					}
				}
				// A directory that cannot be deleted is skipped silently and does not trigger a
				// rebuild.
				if (j == -1) {
					try {
						Directory.Delete(squidConfigMain.Tables["squidConfCaches"].Rows[i]["dir"].ToString(), true);
						buildCaches = true;
					} catch {}
				}
			}
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; i++) {
				int j = -1;
				for (int k = 0; k < squidConfigMain.Tables["squidConfCaches"].Rows.Count; k++) {
					if (squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].Equals(squidConfigMain.Tables["squidConfCaches"].Rows[k]["dir"])) {
						j = i;
					}
				}
				if (j == -1) {
					try {
						// A new entry whose directory already exists does not trigger a rebuild.
						if (!Directory.Exists(squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].ToString())) {
							Directory.CreateDirectory(squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].ToString());
							buildCaches = true;
						}
					} catch { }
				}
			}
			try {
				if (buildCaches) {
					Process process = new Process();
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.StartInfo.FileName = "squid.exe";
					process.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
					process.StartInfo.Arguments = "-z";
					process.Start();
					process.WaitForExit();
				}
			} catch (Exception e) {
				MessageBox.Show(e.Message + "\n" + e.StackTrace, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Empties every working cache directory by deleting and re-creating it, then runs squid -z
		/// to rebuild the cache structure. The proxy is stopped first and started again afterwards,
		/// even if it was not running before. Delete and create errors are ignored.
		/// </summary>
		public void clearCache() {
			stopSquid();
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; i++) {
				try {
					Directory.Delete(squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].ToString(), true);
				} catch { }
			}
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; i++) {
				try {
					Directory.CreateDirectory(squidConfigCurrent.Tables["squidConfCaches"].Rows[i]["dir"].ToString());
				} catch { }
			}
			Process process = new Process();
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			process.StartInfo.FileName = "squid.exe";
			process.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
			process.StartInfo.Arguments = "-z";
			process.Start();
			process.WaitForExit();
			startSquid();
		}

		/// <summary>
		/// Marks the row deleted in the working copy only; the directory itself is removed by
		/// updateCaches on the next ApplyConfig. An out-of-range id is ignored.
		/// </summary>
		public void removeCache(int id) {
			try {
				squidConfigCurrent.Tables["squidConfCaches"].Rows[id].Delete();
			} catch { }
		}

		public int getCacheCount() {
			return squidConfigCurrent.Tables["squidConfCaches"].Rows.Count;
		}

		public void createCache(string type, string dir, string size, string l1, string l2) {
			DataRow dr = squidConfigCurrent.Tables["squidConfCaches"].NewRow();
			dr["type"] = type;
			dr["dir"] = dir;
			dr["size"] = size;
			dr["l1"] = l1;
			dr["l2"] = l2;
			squidConfigCurrent.Tables["squidConfCaches"].Rows.Add(dr);
		}

		public void addBlockedSite(string uri) {
			DataRow dr = squidConfigCurrent.Tables["squidConfBlockedList"].NewRow();
			dr["uri"] = uri;
			squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Add(dr);
		}

		/// <summary>
		/// RemoveAt takes the row out at once, so ix follows the order returned by getBlockedList,
		/// and the indexes after it shift down by one.
		/// </summary>
		public void removeBlockedSite(int ix) {
			squidConfigCurrent.Tables["squidConfBlockedList"].Rows.RemoveAt(ix);
		}

		public void removeAllBlockedSite() {
			squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Clear();
		}

		public string[] getBlockedList() {
			string[] returnList = new string[squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Count];
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Count; i++) {
				returnList[i] = squidConfigCurrent.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString();
			}
			return returnList;
		}

		/// <summary>
		/// Downloads a blocked-site list with a 15-second timeout and appends each non-blank line
		/// not yet listed. Duplicates are checked against the saved list, not the working copy, so
		/// a line added since the last ApplyConfig can be appended again. Any failure is shown in a
		/// message, and lines added before it stay.
		/// </summary>
		public void getBlockedListFromKR() {
			try {
				WebRequest myWebRequest = WebRequest.Create("http://www.vendor-site.example/krakenConfig/blockedList.txt");	
				myWebRequest.Timeout = 15000;
				WebResponse myWebResponse = myWebRequest.GetResponse();	
				StreamReader sr = new StreamReader(myWebResponse.GetResponseStream());
				string line = sr.ReadLine();
				while (line != null) {
					System.Console.WriteLine(line);
					if (line.Trim() != "") {
						if (!getBlockedMatch(line)) {
						DataRow dr = squidConfigCurrent.Tables["squidConfBlockedList"].NewRow();
						dr["uri"] = line;
						squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Add(dr);
						}
					}
					line = sr.ReadLine();
				}
				sr.Close();
			} catch (Exception e) {
				MessageBox.Show(e.Message + "\n" + e.StackTrace, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// True when match equals a non-empty uri in the saved list, with a case-sensitive
		/// comparison.
		/// </summary>
		public bool getBlockedMatch(string match) {
			bool result = false;
			for (int i = 0; i < squidConfigMain.Tables["squidConfBlockedList"].Rows.Count; i++) {
				if (squidConfigMain.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString() != "") {
					if (match == squidConfigMain.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString()) {
						result = true;
					}
				}
			}
			return result;
		}

		public string getAlertEmail() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["emailAddress"].ToString();
		}

		public string getAlertEmailStatus() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["realTimeEmail"].ToString();
		}

		/// <summary>
		/// The Boolean overload writes realTimeEmail, stored as "True" or "False"; the string
		/// overload below writes emailAddress.
		/// </summary>
		public void setAlertEmailStatus(Boolean val) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["realTimeEmail"] = val;
		}

		public void setAlertEmailStatus(string val) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["emailAddress"] = val;
		}

		/// <summary>
		/// A log is only read when the redirector is enabled and log.xml exists in the executable's
		/// folder.
		/// </summary>
		public bool logAvailable() {
			bool result = false;
			if (getBlockedSitesRedirector() && File.Exists(Application.StartupPath + "\\log.xml")) {
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns log titles in file order, or an empty array when no log is available.
		/// FileShare.ReadWrite lets the file be opened while another process holds it for writing.
		/// Any error returns whatever was filled so far.
		/// </summary>
		public string[] getLogTitles() {
			string[] titleArray = new string[0];
			try {
				DataSet logDataSet = new DataSet("log");
				DataTable log = new DataTable("log");
				log.Columns.Add("title");
				log.Columns.Add("message");
				log.Columns.Add("actionRequired");
				logDataSet.Tables.Add(log);
				if (logAvailable()) {
					FileStream logReadStream = new FileStream(Application.StartupPath + "\\log.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					logDataSet.ReadXml(logReadStream);
					logReadStream.Close();
				}
				titleArray = new string[logDataSet.Tables["log"].Rows.Count];
				for (int i = logDataSet.Tables["log"].Rows.Count - 1; i > -1; i--) {
					titleArray[i] = logDataSet.Tables["log"].Rows[i]["title"].ToString();
				}
			} catch {}
			return titleArray;
		}

		/// <summary>
		/// Empties only the log table. Existing rows in tmpLog and warnings are read in and written
		/// back, because all three tables are declared before reading. The web server service is
		/// stopped while log.xml is rewritten and started again afterwards.
		/// </summary>
		public void clearLog() {
			DataSet logDataSet = new DataSet("log");
			DataTable log = new DataTable("log");
			log.Columns.Add("title");
			log.Columns.Add("message");
			log.Columns.Add("actionRequired");
			logDataSet.Tables.Add(log);
			log = new DataTable("tmpLog");
			log.Columns.Add("title");
			log.Columns.Add("message");
			log.Columns.Add("actionRequired");
			logDataSet.Tables.Add(log);
			DataTable warnings = new DataTable("warnings");
			warnings.Columns.Add("warnedDNS");
			warnings.Columns.Add("firstLine");
			warnings.Columns.Add("currentAccessLine");
			warnings.Columns.Add("lineNo");
			logDataSet.Tables.Add(warnings);
			if (File.Exists(Application.StartupPath + "\\log.xml")) {
				logDataSet.ReadXml(Application.StartupPath + "\\log.xml");
			}
			logDataSet.Tables["log"].Rows.Clear();
			stopWebServer();
			logDataSet.WriteXml(Application.StartupPath + "\\log.xml");
			startWebServer();
		}

		/// <summary>
		/// Runs squid -k rotate for the configured service name and waits for it; any failure is
		/// ignored.
		/// </summary>
		public void rotateSquidLogs() {
			try {
				Process process = new Process();
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.FileName = "squid.exe";
				process.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
				process.StartInfo.Arguments = "-k rotate -n \"" + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["serviceName"].ToString().Replace("\"", "") + "\"";
				process.Start();
				process.WaitForExit();
			} catch {}
		}

		/// <summary>
		/// The licence key is returned as stored; only its emptiness is tested in the constructor.
		/// </summary>
		public string getLicenseStatus() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseKey"].ToString();
		}

		public string getLicenseEmail() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseEmail"].ToString();
		}

		public void addlicense(string key) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseKey"] = key;
		}

		public void addlicenseEmail(string email) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseEmail"] = email;
		}

		/// <summary>
		/// eID is a row index in file order, matching getLogTitles. An out-of-range index or -1
		/// shows nothing, as does a log that is not available, since the table then stays empty.
		/// </summary>
		public void displayLogEvent(int eID) {
			DataSet logDataSet = new DataSet("log");
			DataTable log = new DataTable("log");
			log.Columns.Add("title");
			log.Columns.Add("message");
			log.Columns.Add("actionRequired");
			log.Columns.Add("time");
			logDataSet.Tables.Add(log);
			if (logAvailable()) {
				FileStream logReadStream = new FileStream(Application.StartupPath + "\\log.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				logDataSet.ReadXml(logReadStream);
				logReadStream.Close();
			}
			if (logDataSet.Tables["log"].Rows.Count> eID && eID != -1) {
				frmViewLog viewer = new frmViewLog(logDataSet.Tables["log"].Rows[eID]["title"].ToString(), logDataSet.Tables["log"].Rows[eID]["message"].ToString(), logDataSet.Tables["log"].Rows[eID]["actionRequired"].ToString(), logDataSet.Tables["log"].Rows[eID]["time"].ToString());
				viewer.ShowDialog();
			}
		}

		/// <summary>
		/// Always returns an empty array.
		/// </summary>
		public string[] getGroupMembers() {
			return new string[0];
		}
		/// <summary>
		/// The stored value is a string, so a Boolean written by setWindowsUpdateCacheStatus comes
		/// back as "True" and matches after lowering.
		/// </summary>
		public bool getWindowsUpdateCacheStatus() {
			bool result = false;
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["cacheWindowsUpdates"].ToString().ToLower() == "true") {
				result = true;
			}
			return result;
		}
		public void setWindowsUpdateCacheStatus(bool status) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["cacheWindowsUpdates"] = status;
		}
		/// <summary>
		/// Setting one helper clears the other, so at most one of NCSAAuth and NTLMAuth is set by
		/// these two methods. The result is false only if writing the settings row throws, such as
		/// when it is missing.
		/// </summary>
		public bool installHTPasswd() {
			bool passed = false;
			try {
				squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"] = "c:/squid/libexec/ncsa_auth.exe c:/squid/etc/htpasswd";
				squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"] = "";
				passed = true;
			} catch {
			}
			return passed;
		}
		public bool installNTLM() {
			bool passed = false;
			try {
				squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"] = "c:/squid/libexec/win32_ntlm_auth.exe";
				squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"] = "";
				passed = true;
			} catch {
			}
			return passed;
		}
		/// <summary>
		/// The auth group is cleared along with the helper, in both this method and unInstallNCSA.
		/// </summary>
		public void unInstallNTLM() {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"] = "";
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"] = "";
		}
		public void unInstallNCSA() {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"] = "";
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"] = "";
		}
		/// <summary>
		/// True when either helper path is non-empty.
		/// </summary>
		public bool checkAuthStatus() {
			bool result = false;
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"].ToString() != "") {
				result = true;
			}
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"].ToString() != "") {
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Returns "ncsa", "ntlm" or an empty string; NTLM is checked last, so it wins if both are
		/// set.
		/// </summary>
		public string checkAuthType() {
			string result = "";
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"].ToString() != "") {
				result = "ncsa";
			}
			if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"].ToString() != "") {
				result = "ntlm";
			}
			return result;
		}
		public void updateAuthGroup(string group) {
			squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"] = group;
		}
		public string getAuthGroup() {
			return squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"].ToString();
		}
	}
}
