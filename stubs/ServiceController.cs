// Stand-in for the Windows service manager, in place of Mono's ServiceController (which throws
// NotImplementedException on Linux): the members that the parts call. Each registered service is
// a folder services/<display name>/ under the machine root ($MACHINE_ROOT, else the current
// directory) holding "command" (the command line that runs it) and "folder" (where it runs);
// the squid.exe and installutil.exe stand-ins write them. Start runs the command in the
// background, detached, and records its process in "pid" (its output goes to "log"); the service is Running
// while that process lives and Stopped otherwise; Stop ends it with SIGTERM.
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

	public class ServiceController
	{
		private readonly string dir;
		private ServiceControllerStatus? status;

		private ServiceController(string dir) { this.dir = dir; }

		[DllImport("libc", SetLastError = true)]
		private static extern int kill(int pid, int sig);

		public static ServiceController[] GetServices()
		{
			string registry = Path.Combine(Environment.GetEnvironmentVariable("MACHINE_ROOT") ?? Environment.CurrentDirectory, "services");
			if (!Directory.Exists(registry))
				return new ServiceController[0];
			return Array.ConvertAll(Directory.GetDirectories(registry), d => new ServiceController(d));
		}

		public string DisplayName => Path.GetFileName(dir);

		public ServiceControllerStatus Status
		{
			get
			{
				if (status == null)
					status = Pid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
				return status.Value;
			}
		}

		public void Refresh() { status = null; }

		// The recorded process, while it lives (a zombie counts as ended); else 0.
		private int Pid()
		{
			try
			{
				int pid = int.Parse(File.ReadAllText(Path.Combine(dir, "pid")).Trim());
				string stat = File.ReadAllText("/proc/" + pid + "/stat");
				return stat.Substring(stat.LastIndexOf(')') + 2, 1) == "Z" ? 0 : pid;
			}
			catch (Exception) { return 0; }
		}

		public void Start()
		{
			if (Pid() > 0)
				throw new InvalidOperationException("Cannot start service " + DisplayName + ": it is already running.");
			// The command runs detached (its parent shell ends at once), so it is no child of this
			// program: Mono would name its own children after the file it started.
			ProcessStartInfo info = new ProcessStartInfo("/bin/sh",
				"-c \"(exec </dev/null >>\\\"$1\\\" 2>&1; eval \\\"exec $(cat \\\"$0\\\")\\\") & echo $! >\\\"$2\\\"\" \"" +
				Path.Combine(dir, "command") + "\" \"" + Path.Combine(dir, "log") + "\" \"" + Path.Combine(dir, "pid") + "\"");
			info.UseShellExecute = false;
			info.WorkingDirectory = File.ReadAllText(Path.Combine(dir, "folder")).Trim();
			Process.Start(info).WaitForExit();
			Refresh();
		}

		public void Stop()
		{
			int pid = Pid();
			if (pid == 0)
				throw new InvalidOperationException("Cannot stop service " + DisplayName + ": it is not running.");
			kill(pid, 15);
			Refresh();
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			for (Refresh(); Status != desiredStatus; Refresh())
				Thread.Sleep(250);
		}
	}
}
