/*
 * Keeps a Squid proxy configuration in a DataSet and turns it into config text, controls the Squid
 * Windows service, fetches update files over HTTP, unpacks zip archives and maintains the htpasswd
 * user file. ACLObject parses or builds one acl line, and AddACL copies its parts into a DataRow.
 * commitNewAccess, getPossibleACLName and createCache edit the tables that
 * generateConfigForDisplay later reads in a fixed order: settings, cache dirs, ACLs, raw lines,
 * then access rules. The service helpers look services up by exact display name on every call. The
 * htpasswd helpers read c:\squid\etc\htpasswd fresh each time, and edits rewrite the whole file.
 */
using System;
using System.IO;
using System.Collections;
using OrganicBit.Zip;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Kraken_Config
{
	/// <summary>
	/// Holds one acl entry as plain strings: name, type, a single space-joined values string, a
	/// comment and an allow word.
	/// </summary>
	public class ACLObject
	{
	    String aclName;
	    String aclType;
	    /// <summary>
	    /// Values are kept as one string joined by single spaces; it can be null (default
	    /// constructor), and ToString treats null or empty as "no line".
	    /// </summary>
	    String aclValues;
	    String aclComment;
	    String allow;
	    string comment;

		/// <summary>
		/// Stores each part exactly as given, with no parsing or checks.
		/// </summary>
		public ACLObject(String aclName, string aclType, string aclValues, string aclComment, string allow)
		{
		    this.aclName = aclName;
		    this.aclType = aclType;
		    this.aclValues = aclValues;
		    this.aclComment = aclComment;
		    this.allow = allow;
		}

		public ACLObject(String acl, bool allow){
			int index = 0;

			// Splitting on single spaces turns runs of spaces into empty tokens, which the loops
			// below skip.
			String[] tokens = acl.Split(' ');
			// A whole squid line, "acl name type values", starts with the keyword.
			if (tokens[0] == "acl")
				index++;

			ArrayList values = new System.Collections.ArrayList();

			// If the line runs out of tokens before a name or type is found, tokens[index] throws
			// IndexOutOfRangeException.
			while (index < tokens.Length && tokens[index] == ""){
                index++;
            }
			aclName = tokens[index];

            index++;
            while (index < tokens.Length && tokens[index] == ""){
                index++;
            }
			aclType = tokens[index];
			index++;
            // Values end only at a token that is exactly "#"; a "#" joined to a word, such as
            // "#note", is taken as a value.
            while (index < tokens.Length && tokens[index] != "#")
			{
                if (tokens[index] != "")
                {
                    values.Add(tokens[index]);
                }
                index++;
			}
			// Rejoining with single spaces normalises the spacing between values.
			aclValues = String.Join(" ", (string[])values.ToArray(typeof(string)));

			// A comment is set only if at least one token follows "#"; otherwise aclComment stays
			// null.
			if (tokens.Length > index + 1) {
                index++;
				aclComment = String.Join(" ", tokens, index, tokens.Length - index);
			}
		}

		/// <summary>
		/// An empty ACL whose null values make ToString return "", with allow defaulting to "deny".
		/// </summary>
		public ACLObject(){
			aclName = "";
			aclType = "";
			aclValues = null;
			aclComment = "";
			allow = "deny";
		}

		public String getName() {
			return aclName;
		}

		public String getType() {
			return aclType;
		}

		public String getValues() {
			return aclValues;
		}

		public String getComment() {
			return aclComment;
		}

		public String getAllow() {
			return allow;
		}

		public void setName(String name) {
			this.aclName = name;
		}

		public void setType(String type) {
			this.aclType = type;
		}

        public void setValues(String values)
        {
			this.aclValues = values;
		}

		public void setAllow(String allow) {
			this.allow = allow;
		}

		/// <summary>
		/// Replaces the values string, the same as setValues.
		/// </summary>
		public void addValues(String values) {
			this.aclValues = values;
		}

		public void setComment(String comment) {
			this.aclComment = comment;
		}

		/// <summary>
		/// Builds "acl name type " plus each value followed by a space, so name lan, type src,
		/// values "a b" gives "acl lan src a b ". Without values it returns "", so no line is
		/// produced.
		/// </summary>
		public override String ToString() {
			String returnString = "";
			if (aclValues != null && aclValues.Length > 0) {
				returnString = "acl " + aclName + " " + aclType + " ";
				string[] values = aclValues.Split(' ');
				for (int i = 0; i < values.Length; i++){
                    returnString += values[i] + " ";
                }
			}

			return returnString;
		}
	}

    /// <summary>
    /// Mostly static helpers; the restart and register/unregister methods need an instance.
    /// </summary>
    public class classes
    {
        public classes()
        {
        }
        public static string setDNSServers(string[] dns)
        {
            string returndns = "";
            foreach (string s in dns)
            {
                returndns += s + "_";
            }
            return returndns;
        }

        /// <summary>
        /// Copies the ACL into the named columns and returns the same row; if either argument is
        /// null, nothing is written. The row is not added to any table here.
        /// </summary>
        public static DataRow AddACL(ACLObject acl, DataRow row){
            if (acl != null && row != null){
                row["name"] = acl.getName();
                row["type"] = acl.getType();
                row["values"] = acl.getValues();
                row["comment"] = acl.getComment();
                row["allow"] = acl.getAllow();
            }

            return row;
        }

        /// <summary>
        /// Builds an access rule row and inserts it into squidConfAccess. index starts at 0 and is
        /// set by the first j above 0 whose base text is exactly "false". Example: base texts
        /// [true, true, false, false] give index 2, so the new rule goes before the first non-base
        /// rule. If no row matches, it goes to the top.
        /// </summary>
        public static DataSet commitNewAccess(ref DataSet squidConfigCurrent, string type, string allow, string values, bool baseAccess, string comment)
        {
            DataRow row;
            row = squidConfigCurrent.Tables["squidConfAccess"].NewRow();
            row["type"] = type;
            row["allow"] = allow;
            row["values"] = values;
            row["base"] = baseAccess;
            row["comment"] = comment;
            int index = 0;
            for (int j = 0; j < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; j++)
            {
                if (index == 0)
                {
                    if (squidConfigCurrent.Tables["squidConfAccess"].Rows[j]["base"].ToString() == "false")
                    {
                        index = j;
                    }
                }
            }
            // InsertAt also attaches the new row to the table, and the position sets its order
            // among the access lines written out.
            squidConfigCurrent.Tables["squidConfAccess"].Rows.InsertAt(row, index);
            return squidConfigCurrent;
        }

        /// <summary>
        /// Tries kraken-config-ACL0, ACL1, ... and returns the first name that no squidConfACLs row
        /// has in column 0. Example: with ACL0 and ACL1 taken, it returns kraken-config-ACL2.
        /// </summary>
        public static string getPossibleACLName(DataSet squidConfigCurrent)
        {
            bool gotName = true;
            int index = -1;
            string name = "";
            while (gotName)
            {
                index++;
                gotName = false;
                name = "kraken-config-ACL" + index;
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++)
                {
                    if (name == squidConfigCurrent.Tables["squidConfACLs"].Rows[i][0].ToString())
                    {
                        gotName = true;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Returns the Status enum name (for example "Running") of the last service whose display
        /// name matches exactly, or "" if none matches.
        /// </summary>
        public static String checkSquidServiceState(string name)
        {
            ServiceController[] services = ServiceController.GetServices();
            string retStatus = "";
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name)
                {
                    retStatus = services[i].Status.ToString();
                }
            }

            return retStatus;
        }

        /// <summary>
        /// True if any service's display name equals name exactly, which is case-sensitive.
        /// </summary>
        public static bool checkSquidServiceIsInstalled(string name)
        {
            bool installed = false;
            ServiceController[] services = ServiceController.GetServices();
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name)
                {
                    installed = true;
                }
            }
            return installed;
        }

        /// <summary>
        /// Stops only matching services that are Running, then blocks with no timeout until each
        /// reports Stopped.
        /// </summary>
        public static void stopSquid(string name)
        {
            ServiceController[] services = ServiceController.GetServices();
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name && services[i].Status == ServiceControllerStatus.Running)
                {
                    services[i].Stop();
                    services[i].WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
        }
		
		/// <summary>
		/// The first pass stops a running service and waits. The second pass, over the same array,
		/// starts a matching service whose status reads Stopped and waits until it runs. A service
		/// in any other state, such as Paused, is left alone by both passes.
		/// </summary>
		public void restartSquid(string name){
			ServiceController[] services = ServiceController.GetServices();
			
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name && services[i].Status == ServiceControllerStatus.Running)
                {
			        services[i].Stop();
			        services[i].WaitForStatus(ServiceControllerStatus.Stopped);
		        }
            }
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name && services[i].Status == ServiceControllerStatus.Stopped)
                {
                    services[i].Start();
                    services[i].WaitForStatus(ServiceControllerStatus.Running);
                }
            }
		}

        /// <summary>
        /// Starts only a matching service that is Stopped; paused or pending services are left as
        /// they are. The call blocks with no timeout until it runs.
        /// </summary>
        public static void startSquid(string name)
        {
            ServiceController[] services = ServiceController.GetServices();
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].DisplayName == name && services[i].Status == ServiceControllerStatus.Stopped)
                {
                    services[i].Start();
                    services[i].WaitForStatus(ServiceControllerStatus.Running);
                }
            }
		}

        /// <summary>
        /// If the service exists, runs squid.exe -r -n "name" from c:\squid\sbin\ with a hidden
        /// window and does not wait for it to finish.
        /// </summary>
        public void unregisterSquidService(string name)
		{
            if (checkSquidServiceIsInstalled(name))
            {
                Process myProcess = new Process();
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.FileName = "squid.exe";
                myProcess.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
                // Quotes are removed from the name, so it stays one quoted argument; a null name
                // becomes "".
                myProcess.StartInfo.Arguments = "-r -n \"" + (name ?? "").Replace("\"", "") + "\"";
                
                myProcess.Start();
            }
		}

		/// <summary>
		/// If no service has this name yet, runs squid.exe -i -n "name" in the same way as
		/// unregisterSquidService and does not wait.
		/// </summary>
		public void registerSquidService(string name){
            if (!checkSquidServiceIsInstalled(name))
            {
                Process myProcess = new Process();
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.FileName = "squid.exe";
                myProcess.StartInfo.WorkingDirectory = "c:\\squid\\sbin\\";
                myProcess.StartInfo.Arguments = "-i -n \"" + (name ?? "").Replace("\"", "") + "\"";
                
                myProcess.Start();
            }
		}

        /// <summary>
        /// Renders the DataSet as squid.conf text in this order: settings, cache_dir, acl, raw
        /// lines, access rules. Any exception, such as a missing table or column, shows a message
        /// box and returns the text built up to that point.
        /// </summary>
        public static string generateConfigForDisplay(ref DataSet squidConfigCurrent)
        {
            /** BUILD A STRING FOR THE NEW CONFIG TO USE **/
            string configString = "";
            try
            {
                string[] dns;
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfConfig"].Rows.Count; i++)
                {
                    // Undoes setDNSServers: "a_b_" splits to [a, b, ""], so the line becomes
                    // "dns_nameservers a b " with a trailing space. An empty stored value gives
                    // [""] and no line.
                    dns = squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["dns_nameservers"].ToString().Split('_');
                    if (dns.Length > 0 && dns[0] != "")
                    {
                        configString += "dns_nameservers";
                        foreach (string s in dns)
                        {
                            configString += " " + s;
                        }
                        configString += "\r\n";
                    }


                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["emailAddress"].ToString() != "")
                    {
                        configString = configString + "cache_mgr " + squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["emailAddress"] + "\r\n";
                    }

                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["hostname"].ToString() != "")
                    {
                        configString = configString + "visible_hostname " + squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["hostname"] + "\r\n";
                    }

                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["blockedSitesRedirector"].ToString() != "")
                    {
                        configString = configString + "redirect_program " + squidConfigCurrent.Tables["squidConfConfig"].Rows[i]["blockedSitesRedirector"] + "\r\n";
                    }

                    // This block and the auth blocks below always read row 0, so with several
                    // config rows they are written again for each row.
                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["cacheWindowsUpdates"].ToString().ToLower() == "true")
                    {
                        configString = configString + "refresh_pattern windowsupdate.com/.*\\.(cab|exe) 4320 100% 43200 reload-into-ims\r\n";
                        configString = configString + "refresh_pattern download.microsoft.com/.*\\.(cab|exe) 4320 100% 43200 reload-into-ims\r\n";
                        configString = configString + "refresh_pattern au.download.windowsupdate.com/.*\\.(cab|exe) 4320 100% 43200 reload-into-ims\r\n";
                    }



                    // A non-empty NCSAAuth value is the helper command line; the fixed basic-auth
                    // settings follow it.
                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"].ToString() != "")
                    {
                        configString = configString + "auth_param basic program " + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NCSAAuth"] + "\r\n";
                        configString = configString + "auth_param basic children 5\r\n";
                        configString = configString + "auth_param basic realm Squid proxy-caching web server\r\n";
                        configString = configString + "auth_param basic credentialsttl 2 hours\r\n";
                        configString = configString + "auth_param basic casesensitive off\r\n";
                    }


                    if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"].ToString() != "")
                    {
                        // When authGroup is set, " -d -A group" is appended to the ntlm helper
                        // line before its line break.
                        configString = configString + "auth_param ntlm program " + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["NTLMAuth"];
                        if (squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"].ToString() != "")
                        {
                            configString = configString + " -d -A " + squidConfigCurrent.Tables["squidConfConfig"].Rows[0]["authGroup"];
                        }
                        configString = configString + "\r\n";
                        configString = configString + "auth_param ntlm children 5\r\n";
                        configString = configString + "auth_param ntlm max_challenge_reuses 0\r\n";
                        configString = configString + "auth_param ntlm max_challenge_lifetime 2 minutes\r\n";
                        configString = configString + "auth_param ntlm use_ntlm_negotiate on\r\n";
                    }
                }

                // Columns are read by position 0 to 4 and separated by spaces.
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfCaches"].Rows.Count; i++)
                {
                    configString = configString + "cache_dir " + squidConfigCurrent.Tables["squidConfCaches"].Rows[i][0] + " " +
                        squidConfigCurrent.Tables["squidConfCaches"].Rows[i][1] + " " +
                        squidConfigCurrent.Tables["squidConfCaches"].Rows[i][2] + " " +
                        squidConfigCurrent.Tables["squidConfCaches"].Rows[i][3] + " " +
                        squidConfigCurrent.Tables["squidConfCaches"].Rows[i][4] + "\r\n";
                }

                // Each ACL row's first three columns become "acl name type values".
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfACLs"].Rows.Count; i++)
                {
                    configString = configString + "acl " + squidConfigCurrent.Tables["squidConfACLs"].Rows[i][0] + " " +
                        squidConfigCurrent.Tables["squidConfACLs"].Rows[i][1] + " " +
                        squidConfigCurrent.Tables["squidConfACLs"].Rows[i][2].ToString() + "\r\n";
                }



                // Each squidConfLines row's first column is copied as one line.
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfLines"].Rows.Count; i++)
                {
                    configString += squidConfigCurrent.Tables["squidConfLines"].Rows[i][0] + "\r\n";
                }



                //write out the access list rules
                for (int i = 0; i < squidConfigCurrent.Tables["squidConfAccess"].Rows.Count; i++)
                {
                    // Columns are read by position 0, 2 and 3, so column 1 is not written.
                    configString = configString + squidConfigCurrent.Tables["squidConfAccess"].Rows[i][0] + " " +
                        squidConfigCurrent.Tables["squidConfAccess"].Rows[i][2] + " " +
                        squidConfigCurrent.Tables["squidConfAccess"].Rows[i][3] + "\r\n";
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message + "\r\n" + e.Source, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            /** END OF CONFIG GENERATION **/
            return configString;
        }

        /// <summary>
        /// Reads config.txt as key=value lines with a 10-second timeout, and the last "url" line
        /// wins. The value is the text between the first and second "=". Any failure, including a
        /// bare "url" line with no "=", shows the timeout message and returns "".
        /// </summary>
        public static string getDownloadURL()
        {
            //get the url from kraken service
            string retUrl = "";
            try
            {
                WebRequest req = WebRequest.Create("http://updates.example/config/config.txt");
                req.Timeout = 10000;
                WebResponse resp = req.GetResponse();
                StreamReader reader = new StreamReader(resp.GetResponseStream());

                string str = reader.ReadLine();
                while (str != null)
                {
                    System.Console.WriteLine(str);
                    if (str.Trim() != "")
                    {
                        string[] temp = str.Split('=');
                        if (temp[0] == "url")
                        {
                            retUrl = temp[1];
                        }
                    }
                    str = reader.ReadLine();
                }
                reader.Close();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Timed out connecting to server,", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
                retUrl = "";
            }
            return retUrl;
        }

        /// <summary>
        /// Same lookup as getDownloadURL, but for the "htpasswd" key.
        /// </summary>
        public static string getHTPasswdDownloadURL()
        {
            //get the url from kraken service
            string retUrl = "";
            try
            {
                WebRequest req = WebRequest.Create("http://updates.example/config/config.txt");
                req.Timeout = 10000;
                WebResponse resp = req.GetResponse();
                StreamReader reader = new StreamReader(resp.GetResponseStream());

                string str = reader.ReadLine();
                while (str != null)
                {
                    System.Console.WriteLine(str);
                    if (str.Trim() != "")
                    {
                        string[] temp = str.Split('=');
                        if (temp[0] == "htpasswd")
                        {
                            retUrl = temp[1];
                        }
                    }
                    str = reader.ReadLine();
                }
                reader.Close();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Timed out connecting to server,", "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
                retUrl = "";
            }
            return retUrl;
        }

        /// <summary>
        /// Appends version to the query unencoded and uses a 5-second timeout. The last non-blank
        /// line decides the result, and only exactly "true" gives true. All errors are silently
        /// swallowed, so a failed check returns false.
        /// </summary>
        public static bool checkForUpgrade(string version)
        {
            //get the url from kraken service
            bool retBool = false;
            try
            {
                WebRequest req = WebRequest.Create("http://updates.example/config/upgradeAvailable.php?version=" + version);
                req.Timeout = 5000;
                WebResponse resp = req.GetResponse();
                StreamReader reader = new StreamReader(resp.GetResponseStream());

                string str = reader.ReadLine();
                while (str != null)
                {
                    System.Console.WriteLine(str);
                    if (str.Trim() != "")
                    {
                        if (str == "true")
                            retBool = true;
                        else
                            retBool = false;
                    }
                    str = reader.ReadLine();
                }
                reader.Close();
            }
            catch
            {
            }

            return retBool;
        }

        /// <summary>
        /// Streams the response into a new temp file in 256-byte chunks and returns that file's
        /// path. On any error it returns "".
        /// </summary>
        public static string downloadSquid(string url)
        {
            //returns the temp file created
            string newFile = "";
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Timeout = 10000;
                WebResponse resp = req.GetResponse();

                newFile = Path.GetTempFileName();
                FileStream newSaveFile = new FileStream(newFile, FileMode.Create, FileAccess.Write);
                int size;
                int bufferSize = 256;
                byte[] buffer = new byte[bufferSize];
                while ((size = resp.GetResponseStream().Read(buffer, 0, bufferSize)) > 0)
                {
                    newSaveFile.Write(buffer, 0, size);
                }
                resp.GetResponseStream().Close();
                newSaveFile.Close();
            }
            catch
            {
                newFile = "";
            }
            return newFile;
        }

        /// <summary>
        /// Resolves an archive entry name under baseDir, adding a trailing separator so that
        /// c:\squid\ cannot match c:\squid2\... by prefix. Example: base c:\squid\ with entry
        /// "..\windows\x" resolves to c:\windows\x, which fails the case-insensitive prefix check
        /// and throws IOException.
        /// </summary>
        private static string resolveEntryPath(string baseDir, string entryName)
        {
            string basePath = Path.GetFullPath(baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry lies outside the target directory: " + entryName);
            return fullPath;
        }

        /// <summary>
        /// Unpacks every entry under c:\, creating directory entries and overwriting existing
        /// files. A file whose folder does not exist yet, and was not created by an earlier
        /// directory entry, makes File.Open throw. Exceptions propagate to the caller.
        /// </summary>
        public static void Extract(string zipFileName)
        {
            ZipReader zReader = new ZipReader(zipFileName);

            Console.WriteLine("Archive: {0}", zipFileName);
            Console.WriteLine(zReader.Comment);

            byte[] buff = new byte[4 * 1024];
            int bytes;

            while (zReader.MoveNext())
            {
                ZipEntry ent = zReader.Current;
                if (ent.IsDirectory)
                {
                    Directory.CreateDirectory(resolveEntryPath("c:\\", ent.Name));
                    continue;
                }
                Console.Write("  {0}", ent.Name);
                FileStream dest = File.Open(resolveEntryPath("c:\\", ent.Name), FileMode.Create);
                while ((bytes = zReader.Read(buff, 0, buff.Length)) > 0)
                {
                    Console.Write(".");
                    dest.Write(buff, 0, bytes);
                }
                dest.Close();
                Console.WriteLine();
            }

            zReader.Close();
        }

        /// <summary>
        /// Same as Extract, but rooted at c:\squid\.
        /// </summary>
        public static void extractHTPasswd(string zipFileName)
        {
            ZipReader zReader = new ZipReader(zipFileName);

            Console.WriteLine("Archive: {0}", zipFileName);
            Console.WriteLine(zReader.Comment);

            byte[] buff = new byte[4 * 1024];
            int bytes;

            while (zReader.MoveNext())
            {
                ZipEntry ent = zReader.Current;
                if (ent.IsDirectory)
                {
                    Directory.CreateDirectory(resolveEntryPath("c:\\squid\\", ent.Name));
                    continue;
                }
                Console.Write("  {0}", ent.Name);
                FileStream dest = File.Open(resolveEntryPath("c:\\squid\\", ent.Name), FileMode.Create);
                while ((bytes = zReader.Read(buff, 0, buff.Length)) > 0)
                {
                    Console.Write(".");
                    dest.Write(buff, 0, bytes);
                }
                dest.Close();
                Console.WriteLine();
            }

            zReader.Close();
        }

		/// <summary>
		/// Appends a ufs cache row with 16 first-level and 256 second-level directories. A failure,
		/// such as a missing table or column, is shown in a message box instead of being thrown.
		/// </summary>
		public static void createCache(ref DataSet squidConfigCurrent, string location, int size){
		    try
		    {
			    DataRow row = squidConfigCurrent.Tables["squidConfCaches"].NewRow();
			    row["type"] = "ufs";
			    row["dir"] = location;
			    row["size"] = size;
			    row["l1"] = "16";
			    row["l2"] = "256";
			    squidConfigCurrent.Tables["squidConfCaches"].Rows.Add(row);
		    }
		    catch (Exception e)
		    {
			    System.Windows.Forms.MessageBox.Show(e.Message + "\r\n" + e.Source, "Kraken Config Alert", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}

        /// <summary>
        /// Returns the text before the first ':' on each line, so a blank line adds "". If the file
        /// is missing, the list is empty. FileShare.ReadWrite lets the read run while another
        /// process has the file open for writing.
        /// </summary>
        public static ArrayList getNCSAUsers()
        {
            String htPasswdLocation = "c:\\squid\\etc\\htpasswd";
            String data;
            ArrayList users = new System.Collections.ArrayList();
            if (File.Exists(htPasswdLocation))
            {
                StreamReader strRead = new StreamReader(new FileStream(htPasswdLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                while ((data = strRead.ReadLine()) != null)
                {
                    string[] tempUserPass = data.Split(':');
                    users.Add(tempUserPass[0]);
                }
                strRead.Close();
            }
            return users;
        }

        /// <summary>
        /// True if any line's user part equals user exactly, which is case-sensitive. A missing
        /// file gives false.
        /// </summary>
        public static bool getNCSAUser(string user)
        {
            String htPasswdLocation = "c:\\squid\\etc\\htpasswd";
            String data;
            bool userExists = false;
            if (File.Exists(htPasswdLocation))
            {
                StreamReader strRead = new StreamReader(new FileStream(htPasswdLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                while ((data = strRead.ReadLine()) != null)
                {
                    string[] tempUserPass = data.Split(':');
                    if (tempUserPass[0] == user)
                        userExists = true;
                }
                strRead.Close();
            }
            return userExists;
        }

        /// <summary>
        /// Appends "user:hash" to the file, creating it if needed. Nothing checks for an existing
        /// entry, so a repeated user gets a second line. It returns true, or throws.
        /// </summary>
        public static bool addHTPasswdUser(string user, string password)
        {
            string htPass = "c:\\squid\\etc\\htpasswd";
            StreamWriter wr = new StreamWriter(htPass, true); //append to file
            wr.WriteLine(user + ":" + UnixCrypt.Crypt(password));
            wr.Close();
            return true;
        }

        /// <summary>
        /// Reads the whole file into memory and rewrites it with \r\n line endings. Every line
        /// whose user part matches gets a new hash; other lines are kept unchanged. A missing file
        /// throws FileNotFoundException.
        /// </summary>
        public static void editNCSAUser(string user, string password)
        {
            String htPasswdLocation = "c:\\squid\\etc\\htpasswd";
			
		    String current;
		    string newFile = "";
            StreamReader reader = new StreamReader(htPasswdLocation);
            while ((current = reader.ReadLine()) != null)
            {
                if (current.Split(':')[0] == user)
                {
				    newFile = newFile + current.Split(':')[0] + ":" + UnixCrypt.Crypt(password) + "\r\n"; 
                }
				else{
				    newFile = newFile + current + "\r\n";
                }
            }
            reader.Close();
            StreamWriter writer = new StreamWriter(htPasswdLocation);
            writer.Write(newFile);
            writer.Close();
        }

        /// <summary>
        /// Rewrites the file without any line whose user part matches, so duplicate entries are all
        /// removed. A missing file throws FileNotFoundException.
        /// </summary>
        public static void deleteNCSAUser(string user)
        {
            String htPasswdLocation = "c:\\squid\\etc\\htpasswd";

            String current;
            string newFile = "";
            StreamReader reader = new StreamReader(htPasswdLocation);
            while ((current = reader.ReadLine()) != null)
            {
                if (current.Split(':')[0] != user)
                {
				    newFile = newFile + current + "\r\n";
                }
            }
            reader.Close();
            StreamWriter writer = new StreamWriter(htPasswdLocation);
            writer.Write(newFile);
            writer.Close();
        }
    }
}
