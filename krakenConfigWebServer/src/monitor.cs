/*
 * Watches the proxy's access log and the proxy itself on a background thread, and keeps alerts in
 * log.xml beside the program. A FileSystemWatcher's Changed event only raises updateFS. startMon
 * loads krakenConfig.xml and the saved log, then loops every ten seconds: when flagged, it scans
 * new access-log lines for blocked domains; it checks DNS health until one warning is raised and
 * adds license notices; it moves the pass's alerts from tmpLog into log, mails their titles if
 * mail is set up, and saves the log with the scan position. shutdown only clears running, so the
 * loop ends after its current pass.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Web.Mail;

namespace Kraken_Config
{
	public class monitor
	{
		/// <summary>
		/// Settings read from krakenConfig.xml: a one-row squidConfConfig table and the
		/// squidConfBlockedList of domains. Every pass reads row 0 of squidConfConfig.
		/// </summary>
		private DataSet squidConfigCurrent;
		private bool running;
		private Thread thread;
		/// <summary>
		/// Number of access-log lines already scanned, counted from the first line; it is saved to
		/// log.xml each pass so a restart resumes after them.
		/// </summary>
		private int lineNo;
		/// <summary>
		/// Text of the log's first line at the time lineNo was counted. A different first line
		/// means the log was replaced, and scanning starts over at zero.
		/// </summary>
		private string firstLine;
		/// <summary>
		/// Set by the watcher's Changed event on its own thread and cleared by the monitor loop
		/// after a scan, so the log is read only after it has changed.
		/// </summary>
		private bool updateFS = false;
		private FileSystemWatcher fw;

		public monitor()
		{
			running = true;
			// Only access.log in the proxy's log folder is watched; EnableRaisingEvents must be
			// true or Changed never fires.
			fw = new System.IO.FileSystemWatcher(@"c:\squid\var\logs\", "access.log");
			fw.EnableRaisingEvents = true;

			fw.Changed += new FileSystemEventHandler(updateAccess);

			// The loop runs on its own thread so the constructor returns at once to the service's
			// OnStart.
			thread = new Thread(new ThreadStart(startMon));
			thread.Start();

		}

		public void shutdown()
		{
			running = false;
		}

		private void updateAccess(object o, FileSystemEventArgs e)
		{
			updateFS = true;
		}

		private void startMon()
		{
			string kConfigXML = Application.StartupPath + "\\krakenConfig.xml";
			// The schema is declared before ReadXml so both tables and their columns exist even
			// when the file lacks some of them; missing values read back as DBNull, whose ToString
			// is an empty string.
			squidConfigCurrent = new DataSet("squidConfigMain");
			DataTable table = new DataTable("squidConfConfig");
			table.Columns.Add("serviceName");
			table.Columns.Add("dns_nameservers");
			table.Columns.Add("blockedSitesRedirector");
			table.Columns.Add("emailAddress");
			table.Columns.Add("realTimeEmail");
			table.Columns.Add("licenseKey");
			table.Columns.Add("dateInstalled");
			squidConfigCurrent.Tables.Add(table);

			table = new DataTable("squidConfBlockedList");
			table.Columns.Add("uri");
			squidConfigCurrent.Tables.Add(table);

			FileStream kConfigFile;
			// FileShare.ReadWrite lets the file be opened while another process holds it open for
			// writing.
			kConfigFile = new FileStream(kConfigXML, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
			squidConfigCurrent.ReadXml(kConfigFile);
			kConfigFile.Close();

			// createLog supplies the expected tables; log.xml, when present, fills them with
			// alerts and state from earlier runs.
			DataSet log = createLog();

			if (File.Exists(Application.StartupPath + "\\log.xml"))
				log.ReadXml(Application.StartupPath + "\\log.xml");

			// A first run has no warnings row, so one is added to make the Rows[0] lookups below
			// succeed. warnedDNS starts as false to allow the DNS check, and the other columns
			// stay empty.
			if (log.Tables["warnings"].Rows.Count == 0)
			{
				DataRow row = log.Tables["warnings"].NewRow();
				row["warnedDNS"] = "false";
				log.Tables["warnings"].Rows.Add(row);
			}

			// The saved line count is used only together with a saved first line; an empty
			// firstLine gives lineNo 0 whatever lineNo holds.
			firstLine = log.Tables["warnings"].Rows[0]["firstLine"].ToString();
			if (log.Tables["warnings"].Rows[0]["firstLine"].ToString() != "")
				lineNo = Convert.ToInt32(log.Tables["warnings"].Rows[0]["lineNo"].ToString());
			else
				lineNo = 0;

			// The blocked domains are copied once here, so edits to the list take effect only when
			// the monitor starts again.
			string[] blockedLog = new string[squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Count];
			for (int i = 0; i < squidConfigCurrent.Tables["squidConfBlockedList"].Rows.Count; i++)
				blockedLog[i] = squidConfigCurrent.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString();


			while (running)
			{
				Console.WriteLine("Starting another pass");
				if (updateFS)
				{
					// checkLogs reads only lines past lineNo and returns one row per line naming a
					// blocked domain; each row becomes a pending alert in tmpLog.
					DataTable access = checkLogs(blockedLog);
					if (access.Rows.Count > 0)
					{
						for (int i = 0; i < access.Rows.Count; i++)
						{

							DataRow row = log.Tables["tmpLog"].NewRow();
							row["title"] = "Access Policy Violation";
							row["Message"] = "IP Address: " + access.Rows[i]["ip"].ToString() + "\n" +
							                 "User: " + access.Rows[i]["username"].ToString() + "\n" +
							                 "URL Accessed: " + access.Rows[i]["url"].ToString() + "\n" +
							                 "Blocked Website: " + access.Rows[i]["domain"].ToString() + "\n" +
							                 "Time: " + access.Rows[i]["time"].ToString() + "\n";
							row["actionRequired"] = "N/A";
							row["time"] = DateTime.Now.ToString();
							log.Tables["tmpLog"].Rows.Add(row);
						}
					}

					updateFS = false;
				}


				// checkDNS asks squid, which is not listening while it restarts: that pass has
				// nothing to check, and the monitor goes on.
				bool dnsFailing = false;
				try
				{
					// The && short-circuits, so checkDNS runs only while warnedDNS is "false";
					// once a warning is raised it is stored as "true" and saved, and the check is
					// not repeated in this or later runs.
					dnsFailing = log.Tables["warnings"].Rows[0]["warnedDNS"].ToString() == "false" && checkDNS();
				}
				catch
				{
				}
				if (dnsFailing)
				{
					DataRow row = log.Tables["tmpLog"].NewRow();
					row["title"] = "DNS failure rate has hit 85%";
					row["Message"] = "The DNS failure rate has hit 85%. This stops the Squid from being able to resolve web site names.\n\nThis can be caused by squid not being able to detect your systems DNS servers on startup; by the link to your DNS server being down; or the DNS server being down.";
					row["actionRequired"] = "Check your internet connection is up.\nManually entering your DNS servers into Kraken Config on the network settings tab.\nConfirming your DNS server is functioning correctly.";
					row["time"] = DateTime.Now.ToString();
					log.Tables["tmpLog"].Rows.Add(row);
					log.Tables["warnings"].Rows[0]["warnedDNS"] = "true";
				}

				// The first license notice fires once, when no notice has been recorded yet and no
				// license key is set; it also stamps lastLicenseWarning, which the two timed
				// notices below need.
				if (log.Tables["warnings"].Rows[0]["warnedLicense"].ToString() == "" && squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseKey"].ToString() == "")
				{
					DataRow row = log.Tables["tmpLog"].NewRow();
					row["title"] = "You do not currently have a license installed";
					row["Message"] = "You do not currently have a license installed\n\nPurchasing a license allows us to continue developing new software for you.\n\n";
					row["actionRequired"] = "Purchase a license from http://www.licensing-vendor.example/buyKrakenConfig.php\n";
					row["time"] = DateTime.Now.ToString();
					log.Tables["tmpLog"].Rows.Add(row);
					log.Tables["warnings"].Rows[0]["warnedLicense"] = "true";
					log.Tables["warnings"].Rows[0]["lastLicenseWarning"] = DateTime.Now;
				}
				try
				{
					// getLicenseDaysRemaining returns the seconds elapsed since dateInstalled, so
					// this is positive once the install date is past; a notice is then added when
					// the last one is more than a day old.
					if (getLicenseDaysRemaining() > 0)
					{
						// Until lastLicenseWarning holds a date, Convert.ToDateTime of its empty
						// text throws, and the catch below skips both timed notices for this pass.
						if (Convert.ToDateTime(log.Tables["warnings"].Rows[0]["lastLicenseWarning"].ToString()).AddDays(1) < DateTime.Now)
						{
							DataRow row = log.Tables["tmpLog"].NewRow();
							row["title"] = "You do not currently have a license installed. Feautures have now been Disabled.";
							row["Message"] = "You do not currently have a license installed\n\nPurchasing a license allows us to continue developing new software for you.\n\n";
							row["actionRequired"] = "Purchase a license from http://www.licensing-vendor.example/buyKrakenConfig.php\n";
							row["time"] = DateTime.Now.ToString();
							log.Tables["tmpLog"].Rows.Add(row);
							log.Tables["warnings"].Rows[0]["lastLicenseWarning"] = DateTime.Now;
						}
					}
					// Adds a notice when the last one is more than five days old and no license
					// key is set. Each notice resets lastLicenseWarning, so the interval counts
					// from the latest one.
					if (Convert.ToDateTime(log.Tables["warnings"].Rows[0]["lastLicenseWarning"].ToString()).AddDays(5) < DateTime.Now && squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["licenseKey"].ToString() == "")
					{
						DataRow row = log.Tables["tmpLog"].NewRow();
						row["title"] = "You do not currently have a license installed. " + TimeSpan.FromSeconds(getLicenseDaysRemaining()).TotalDays.ToString().Remove(0, 1).Split('.')[0] + " Days remainaing.";
						row["Message"] = "You do not currently have a license installed\n\nPurchasing a license allows us to continue developing new software for you.\n\n";
						row["actionRequired"] = "Purchase a license from http://www.licensing-vendor.example/buyKrakenConfig.php\n";
						row["time"] = DateTime.Now.ToString();
						log.Tables["tmpLog"].Rows.Add(row);
						log.Tables["warnings"].Rows[0]["lastLicenseWarning"] = DateTime.Now;
					}
				}
				catch
				{
				}
				string messageToMail = "";
				// Every pending alert is copied into the permanent log table and its title is
				// added to the mail body; two alerts give two title lines.
				for (int i = 0; i < log.Tables["tmpLog"].Rows.Count; i++)
				{
					messageToMail = messageToMail + log.Tables["tmpLog"].Rows[i]["title"] + "\n";
					log.Tables["log"].ImportRow(log.Tables["tmpLog"].Rows[i]);

				}
				// tmpLog is emptied before saving, so the next pass starts with no pending alerts
				// and log.xml holds none.
				log.Tables["tmpLog"].Rows.Clear();
				// Mail goes out only when this pass produced alerts, an address is set, and
				// realTimeEmail is the exact text "True".
				if (messageToMail != "" && squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["emailAddress"].ToString() != "" && squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["realTimeEmail"].ToString() == "True")
				{
					messageToMail = "Dear Administrator,\n\n" + messageToMail + "\nFor your convenience Kraken config has logged this and has more information in the log tab of Kraken Config about the events listed above.\n\nKraken Config";
					Console.WriteLine("Emailing: " + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["emailAddress"].ToString());
					mailSend(messageToMail, squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["emailAddress"].ToString());
					Console.WriteLine("Sent");
				}
				messageToMail = "";
				// The scan position is stored in the warnings row so the save below, and a later
				// restart, keep it.
				log.Tables["warnings"].Rows[0]["lineNo"] = lineNo;
				log.Tables["warnings"].Rows[0]["firstLine"] = firstLine;
				Console.WriteLine("Writing log file");
				try
				{
					// A failed write is only reported; the data stays in memory and the next pass
					// writes it again.
					log.WriteXml(Application.StartupPath + "\\log.xml");
				}
				catch
				{
					Console.WriteLine("Write Failed");

				}
				Console.WriteLine("Completed another pass");
				// Shutdown takes effect after at most the current pass and this ten-second pause.
				Thread.Sleep(10000);
			}


		}


		/// <summary>
		/// Returns the time elapsed since dateInstalled, in seconds: an install date one day ago
		/// gives about 86400, and a future date gives a negative value. It throws if the stored
		/// date cannot be converted, which the caller's catch absorbs.
		/// </summary>
		public double getLicenseDaysRemaining()
		{
			TimeSpan ts = DateTime.Now.Subtract(Convert.ToDateTime(squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["dateInstalled"].ToString()));
			return ts.TotalSeconds;
		}

		/// <summary>
		/// Sends the alert with the administrator's address as both sender and recipient; any
		/// failure is swallowed so a mail problem never stops the monitor loop.
		/// </summary>
		private void mailSend(string message, string address)
		{
			try
			{
				SmtpMail.Send(address, address, "Kraken Config Alert", message);
			}
			catch
			{

			}
		}
		/// <summary>
		/// Builds the empty log schema: log keeps every alert, tmpLog holds the current pass's
		/// alerts, and warnings is a single-row table of saved state such as the DNS and license
		/// flags and the scan position.
		/// </summary>
		private DataSet createLog()
		{

			DataSet newSet = new DataSet("log");
			DataTable table = new DataTable("log");
			table.Columns.Add("title");
			table.Columns.Add("message");
			table.Columns.Add("actionRequired");
			table.Columns.Add("time");
			newSet.Tables.Add(table);
			table = new DataTable("tmpLog");
			table.Columns.Add("title");
			table.Columns.Add("message");
			table.Columns.Add("actionRequired");
			table.Columns.Add("time");
			newSet.Tables.Add(table);
			table = new DataTable("warnings");
			table.Columns.Add("warnedDNS");
			table.Columns.Add("firstLine");
			table.Columns.Add("currentAccessLine");
			table.Columns.Add("lineNo");
			table.Columns.Add("warnedLicense");
			table.Columns.Add("lastLicenseWarning");
			newSet.Tables.Add(table);
			return newSet;
		}

		/// <summary>
		/// Asks the proxy on port 3128, at the first address localhost resolves to, for its
		/// cache-manager idns report. Returns true when any row of the table after the "IP ADDRESS"
		/// heading has a third field below 15% of its second.
		/// </summary>
		private bool checkDNS()
		{

			bool problem = false;
			IPHostEntry HostEntry = Dns.Resolve("localhost");
			Console.WriteLine(HostEntry.HostName);
			IPAddress[] address = HostEntry.AddressList;

			
			IPEndPoint serverEndPoint = new IPEndPoint(address[0], 3128);

			
			Encoding ASCII = Encoding.ASCII;

			Socket mySocket = new Socket(serverEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);


			mySocket.Connect(serverEndPoint);

			
			// HTTP/1.0 makes the proxy close the connection after the reply, which ends the read
			// loop below when Receive returns 0.
			string command = "GET cache_object://localhost/idns HTTP/1.0\r\n\r\n";
			byte[] byteGet = ASCII.GetBytes(command);

			byte[] recvBytes = new byte[256];
			mySocket.Send(byteGet, byteGet.Length, 0);

			int byteCount = mySocket.Receive(recvBytes, recvBytes.Length, 0);
			Console.WriteLine(byteCount);
			
			string strRetPage = null;
			// Each read of up to 256 bytes is appended until the other side closes; the last
			// Receive returns 0 and adds nothing.
			strRetPage = strRetPage + ASCII.GetString(recvBytes, 0, byteCount);
			while (byteCount > 0)
			{
				byteCount = mySocket.Receive(recvBytes, recvBytes.Length, 0);
				strRetPage = strRetPage + ASCII.GetString(recvBytes, 0, byteCount);
				Console.WriteLine(strRetPage);
			}


			mySocket.Shutdown(SocketShutdown.Both);
			mySocket.Close();


			string line;

			System.IO.StringReader SReader = new System.IO.StringReader(strRetPage);

			while ((line = SReader.ReadLine()) != null)
			{
				if (line != "")
				{

					line = line.Trim();
					if (line.StartsWith("IP ADDRESS"))
					{
						// The line after the heading is skipped, and table rows are then read
						// until the first blank line.
						SReader.ReadLine();
						line = SReader.ReadLine();
						while (line != "")
						{
							line = line.Trim();
							// Columns are padded with runs of spaces, so empty tokens are dropped
							// and the first three non-empty ones are kept; "x   200   20" gives x,
							// 200 and 20.
							string[] splitted = line.Split(' ');
							string[] allVars = new string[3];

							int field = 0;

							for (int i = 0; i < splitted.Length; i++)
							{
								if (splitted[i] != "")
								{
									if (field == 0)
									{
										allVars[0] = splitted[i];
									}
									else
									{
										if (field == 1)
										{
											allVars[1] = splitted[i];
										}
										else
										{
											if (field == 2)
											{
												allVars[2] = splitted[i];
											}
										}
									}

									field++;
								}

							}
							// Flags a row whose third field is under 15% of its second: with 200
							// and 20, 30 > 20 sets problem; with 200 and 40 it does not.
							if ((Convert.ToInt32(allVars[1]) * (0.15)) > Convert.ToInt32(allVars[2]))
							{
								problem = true;
							}
							line = SReader.ReadLine();

						}

					}

				}

			}
			return problem;
		}

		/// <summary>
		/// Reads access.log from the saved position and returns a copy of a table with one row per
		/// line whose URL contains a blocked domain, updating lineNo and firstLine as it goes.
		/// </summary>
		private DataTable checkLogs(string[] blockedSites)
		{

			DataTable violations = new DataTable();
			violations.Columns.Add("url");
			violations.Columns.Add("domain");
			violations.Columns.Add("ip");
			violations.Columns.Add("username");
			violations.Columns.Add("time");
			DataRow row;

			string[] line;
			FileStream fs = new FileStream(@"c:\squid\var\logs\access.log", System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
			StreamReader file = new StreamReader(fs);
			// The first line is read only to tell whether the log file has been replaced.
			String contents = file.ReadLine();
			// lineNo counts the lines read from the first one on, so reading starts again there.
			fs.Position = 0;
			// DiscardBufferedData drops what the reader had buffered past the first line; without
			// it, reading would not restart at the top after the rewind.
			file.DiscardBufferedData();

			// With the same first line and a saved count, the scanned lines are skipped: lineNo 40
			// skips 40 lines and scanning starts at the 41st. Otherwise the log is treated as new.
			if (firstLine == contents && lineNo != 0)
			{
				for (int i = 0; i < lineNo; i++)
				{
					file.ReadLine();
				}
			}
			else
			{
				firstLine = contents;
				lineNo = 0;
			}


			while ((contents = file.ReadLine()) != null)
			{
				string warnSite = "";
				int no = 0;

				try
				{
					DateTime time = new DateTime();
					line = contents.Split(' ');
					// Only lines that split into more than nine tokens are parsed; shorter ones
					// are just counted. After each field, empty tokens from repeated spaces are
					// skipped, and fields are taken in the order timestamp, elapsed, client,
					// status, size, method, URL, user.
					if (line.Length > 9)
					{
						string my_timestamp = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_elapsed = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_client = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_log_status = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_size = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_req_method = line[no];
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_url = line[no];
						for (int i = 0; i < blockedSites.Length; i++)
						{
							Regex rex = new Regex("([.|/]" + Regex.Escape(blockedSites[i].ToLower()) + ")");
							if (rex.IsMatch(my_url.ToLower()))
							{
								warnSite = blockedSites[i].ToLower();
							}
						}
						no = no + 1;
						while (line[no] == "") { no = no + 1; }
						string my_username = line[no];
						no = no + 1;
						while (line[no] == null) { no = no + 1; }
						string my_peer_status = line[no];
						no = no + 1;
						while (line[no] == null) { no = no + 1; }
						string my_mime_type = line[no];

						if (warnSite != "")
						{
							row = violations.NewRow();
							row["url"] = my_url;
							row["domain"] = warnSite;
							row["ip"] = my_client;
							row["username"] = my_username;
							// The first token is Unix time in seconds; it is added to the epoch
							// and converted to local time, so a token of 3600 gives one hour after
							// the epoch, shown in local time.
							time = Convert.ToDateTime("1/1/1970 12:00 AM");
							TimeZone LocalTZone = TimeZone.CurrentTimeZone;
							row["time"] = Convert.ToString(LocalTZone.ToLocalTime(time.AddSeconds(Convert.ToDouble(my_timestamp))));
							violations.Rows.Add(row);
						}
						lineNo = lineNo + 1;

						// A one-millisecond pause per parsed line lets other threads run during a
						// long scan.
						Thread.Sleep(1);
					}
					else
					{
						lineNo = lineNo + 1;
					}



				}
				catch (Exception)
				{


				}

			}
			file.Close();
			return violations.Copy();
		}

	}
}
