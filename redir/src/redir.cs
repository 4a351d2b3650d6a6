/*
 * Works as a line-based URL rewriter. It loads a list of blocked names once from an XML file
 * beside the executable. It then reads request lines from standard input, one at a time. For each
 * line it writes either the line's first field unchanged or a local block-page URL to standard
 * output. A console control event ends the process.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;

namespace Kraken_Config
{
    class redir
    {
        /// <summary>
        /// Any console control event makes this handler print a message and exit with code -1,
        /// which ends the endless read loop.
        /// </summary>
        public static void inputHandler(ConsoleCtrl.ConsoleEvent consoleEvent)
        {
            Console.WriteLine("Closing");
            Environment.Exit(-1);
        }
        [STAThread]
        static void Main(string[] args)
        {
            ConsoleCtrl ctrl = new ConsoleCtrl();
            ctrl.ControlEvent += new ConsoleCtrl.ControlEventHandler(inputHandler);

            try
            {
                string inputString = "";
                string[] inputFields;
                string configFile = Application.StartupPath + "\\krakenConfig.xml";

                DataSet squidConfig = new DataSet("squidConfigMain");

                DataTable squidConfBlockedList = new DataTable("squidConfBlockedList");
                squidConfBlockedList.Columns.Add("uri");

                squidConfig.Tables.Add(squidConfBlockedList);

                // The list is read only once, so edits to the file take effect only after a
                // restart.
                FileStream fs = new FileStream(configFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);

                squidConfig.ReadXml(fs);
                fs.Close();

                bool blocked;
                Regex rx;
                string blockedUrl = "";
                string blockedDomain = "";

                while (true)
                {
                    // At end of input ReadLine returns null, and Split then throws; the exception
                    // is caught below and Main returns.
                    inputString = Console.ReadLine();
                    inputFields = inputString.Split(' ');
                    blocked = false;

                    // Every row is checked even after a match, so blockedDomain ends up holding
                    // the last matching entry.
                    for (int i = 0; i < squidConfig.Tables["squidConfBlockedList"].Rows.Count; i++)
                    {
                        if (squidConfig.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString() != "")
                        {
                            // The entry is a name, not a pattern: its dots match only dots.
                            rx = new Regex("([.|/]" + Regex.Escape(squidConfig.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString().ToLower()) + ")");
                            if (rx.IsMatch(inputFields[0].ToLower()))
                            {
                                blocked = true;
                                blockedDomain = squidConfig.Tables["squidConfBlockedList"].Rows[i]["uri"].ToString();
                                blockedUrl = inputFields[0];
                            }
                        }   
                    }

                    if (blocked == true)
                    {
                        // Only &, ? and = are percent-encoded, so the blocked URL stays a single
                        // query value; the domain is appended unencoded.
                        Console.WriteLine("http://127.0.0.1:81/accessViolation.krak?url=" + blockedUrl.Replace("&", "%26").Replace("?","%3F").Replace("=","%3D") + "&domain=" + blockedDomain);
                    }
                    else
                    {
                        // An unblocked request echoes its first field, and the remaining fields
                        // are dropped.
                        Console.WriteLine(inputFields[0]);
                    }
                }


            }
            catch (Exception)
            {

            }
        }
    }
}
