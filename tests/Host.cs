using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kraken_Config.Tests {
	/// <summary>
	/// Runs each test body in a child process, "mono KrakenConfig.Tests.exe Class.Method", so that
	/// Application.StartupPath is this output folder (beside the parts' own copies), as it is for a
	/// part started from its folder; in the test host it would be the SDK's folder. The child runs
	/// in a fresh stand-in C: drive with the host stand-ins on PATH, answers the message boxes that
	/// the code shows, and the parent stops every service that the test left running.
	/// </summary>
	public static class Host {
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "../.."));
		// The files that every part reads beside its folder (Mono takes the backslash literally).
		public static readonly string ConfigXml = Bin + "\\krakenConfig.xml";
		public static readonly string LogXml = Bin + "\\log.xml";
		public static readonly List<string> Messages = new List<string>();

		static int Main(string[] args) {
			string[] name = args[0].Split('.');
			Type type = typeof(Host).Assembly.GetType("Kraken_Config.Tests." + name[0]);
			new Thread(AnswerMessageBoxes) { IsBackground = true }.Start();
			try {
				type.GetMethod(name[1]).Invoke(Activator.CreateInstance(type), null);
				return 0;
			} catch (TargetInvocationException e) {
				Console.WriteLine(e.InnerException);
				return 1;
			} finally {
				Console.Out.Flush();
			}
		}

		/// <summary>Starts a stand-in server of stubs/ for the rest of the test, once it listens on port.</summary>
		public static Process Serve(string script, int port, string args = "") {
			ProcessStartInfo info = new ProcessStartInfo("python3", "'" + Path.Combine(Repo, "stubs", script) + "' " + args);
			info.UseShellExecute = false;
			// Its own pipes: a server that outlives a crashed child must not hold the child's output open.
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			Process server = Process.Start(info);
			server.OutputDataReceived += (s, e) => { };
			server.ErrorDataReceived += (s, e) => { };
			server.BeginOutputReadLine();
			server.BeginErrorReadLine();
			// The test host stops it after the test, as it stops the services.
			File.AppendAllText("servers", server.Id + " ");
			WaitFor(() => { try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); return true; } catch (Exception) { return false; } }, script);
			return server;
		}

		/// <summary>Runs body in the child; in the test host, starts the child and checks it passed.</summary>
		public static void Run(Action body, bool squidFiles = true, [CallerMemberName] string test = "", [CallerFilePath] string file = "") {
			if (Environment.GetEnvironmentVariable("KRAKEN_TEST_CHILD") != null) {
				body();
				return;
			}
			string root = Path.Combine(Path.GetTempPath(), "kraken-tests", test);
			if (Directory.Exists(root))
				Sh("rm -rf '" + root + "'");
			Directory.CreateDirectory(root);
			File.Delete(ConfigXml);
			File.Delete(LogXml);
			// As stubs/run.sh does for bin/: DataSet.ReadXml reads "bin\\krakenConfig.xml" as bin/krakenConfig.xml.
			Sh("ln -sfn '../bin\\krakenConfig.xml' '" + Bin + "/krakenConfig.xml'; ln -sfn '../bin\\log.xml' '" + Bin + "/log.xml'");
			Sh("'" + Repo + "/stubs/machine.sh' '" + root + "'" + (squidFiles ? " --squid" : ""));
			ProcessStartInfo info = new ProcessStartInfo("mono", "--debug '" + Path.Combine(Bin, "KrakenConfig.Tests.exe") + "' " + Path.GetFileNameWithoutExtension(file) + "." + test);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.WorkingDirectory = root;
			info.EnvironmentVariables["KRAKEN_TEST_CHILD"] = "1";
			info.EnvironmentVariables["MACHINE_ROOT"] = root;
			info.EnvironmentVariables["PATH"] = Repo + "/stubs/host:" + Environment.GetEnvironmentVariable("PATH");
			// Nothing may leave loopback: web requests go to a proxy port where nothing listens,
			// unless a test starts the update-server stand-in there.
			info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:8089/";
			string output = "", errors = "";
			try {
				using (Process child = Process.Start(info)) {
					child.ErrorDataReceived += (s, e) => errors += e.Data + "\n";
					child.BeginErrorReadLine();
					output = child.StandardOutput.ReadToEnd();
					if (!child.WaitForExit(600000))
						child.Kill();
					Assert.True(child.ExitCode == 0, output + errors);
				}
			} finally {
				// Every server and service that the test left running is stopped.
				Sh("kill $(cat '" + root + "/servers' 2>/dev/null) 2>/dev/null; for p in '" + root + "'/services/*/pid; do kill $(cat \"$p\") 2>/dev/null && while grep -qv '^[^)]*) Z' /proc/$(cat \"$p\")/stat 2>/dev/null; do sleep 0.2; done; done; true");
			}
		}

		public static string Sh(string command) {
			ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info)) {
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		// Closes each message box as a user would with its first button, and records its text.
		static void AnswerMessageBoxes() {
			while (true) {
				Thread.Sleep(100);
				foreach (Form form in Forms()) {
					if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
						continue;
					string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
					Button[] buttons = (Button[])form.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
					lock (Messages)
						Messages.Add(text);
					Console.WriteLine("MessageBox: " + text);
					try {
						form.Invoke(new Action(() => { if (buttons[0] != null) buttons[0].PerformClick(); else form.Close(); }));
					} catch (Exception) {
					}
				}
			}
		}

		public static Form[] Forms() {
			try {
				System.Collections.Generic.List<Form> forms = new System.Collections.Generic.List<Form>();
				foreach (Form form in Application.OpenForms)
					forms.Add(form);
				return forms.ToArray();
			} catch (Exception) {
				return new Form[0];
			}
		}

		/// <summary>Waits up to a minute for condition.</summary>
		public static void WaitFor(Func<bool> condition, string what, int seconds = 60) {
			for (int i = 0; i < seconds * 10; i++) {
				if (condition())
					return;
				Thread.Sleep(100);
			}
			throw new TimeoutException("Timed out waiting for " + what);
		}

		// Waits until the form's thread owns it: before that, Mono's Invoke runs on the caller's thread.
		public static T WaitForForm<T>() where T : Form {
			T found = null;
			WaitFor(() => (found = (T)Array.Find(Forms(), f => f is T && f.Visible && f.InvokeRequired)) != null, typeof(T).Name);
			return found;
		}

		/// <summary>
		/// Counts the ticks of a wizard's commit steps and the relabellings of its Next button that
		/// happen off the form's own thread.
		/// </summary>
		public static Func<int> CountOffThread(Form wizard) {
			int count = 0;
			On(wizard, () => {
				Thread own = Thread.CurrentThread;
				Field<CheckedListBox>(wizard, "clbxCommit").ItemCheck += (s, e) => { if (Thread.CurrentThread != own) count++; };
				Field<Button>(wizard, "cmdNext").TextChanged += (s, e) => { if (Thread.CurrentThread != own) count++; };
			});
			return () => count;
		}

		public static bool Said(string text) {
			lock (Messages)
				return Messages.Exists(m => m.Contains(text));
		}

		/// <summary>Starts work on a new UI thread, as a program's Main would.</summary>
		public static Thread Ui(Action work) {
			Thread t = new Thread(() => work());
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground = true;
			t.Start();
			return t;
		}

		// A form's private field (a control, or a value that the form keeps).
		public static T Field<T>(object owner, string name) {
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
		}

		public static void On(Control control, Action action) {
			control.Invoke(action);
		}

		public static void Click(Form form, string button) {
			On(form, () => Show(Field<Button>(form, button)).PerformClick());
		}

		// Clicks a button that opens a dialog, without waiting for it.
		public static void ClickAsync(Form form, string button) {
			form.BeginInvoke(new Action(() => Show(Field<Button>(form, button)).PerformClick()));
		}

		// Brings forward the tab that holds control, as a user does before using it.
		static T Show<T>(T control) where T : Control {
			if (control.Parent is TabPage page && page.Parent is TabControl tabs && tabs.Appearance == TabAppearance.Normal)
				tabs.SelectedTab = page;
			return control;
		}

		public static void Set<T>(Form form, string control, Action<T> change) where T : Control {
			On(form, () => change(Show(Field<T>(form, control))));
		}

		public static R Get<T, R>(Form form, string control, Func<T, R> read) where T : Control {
			R result = default(R);
			On(form, () => result = read(Field<T>(form, control)));
			return result;
		}
	}
}
