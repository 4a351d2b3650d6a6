// Stand-in for the .NET Framework's installutil.exe: "installutil [/u] <assembly>" registers (or
// with /u removes) in the service-manager stand-in each service that the assembly's
// [RunInstaller(true)] installers describe. The registered command runs the service under
// mono-service from a link beside the assembly, so that the service's Application.StartupPath is
// its own folder; it runs in the machine root, with Mono's polling file watcher.
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

class InstallUtil
{
	static int Main(string[] args)
	{
		bool uninstall = Array.IndexOf(args, "/u") >= 0;
		// The parts pass a Windows path: its backslashes are folder separators here.
		string exe = Path.GetFullPath(args[args.Length - 1].Replace('\\', '/'));
		string root = Environment.GetEnvironmentVariable("MACHINE_ROOT") ?? Environment.CurrentDirectory;
		foreach (Type type in Assembly.LoadFrom(exe).GetTypes())
		{
			RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
			if (run == null || !run.RunInstaller)
				continue;
			foreach (Installer installer in ((Installer)Activator.CreateInstance(type)).Installers)
			{
				ServiceInstaller service = installer as ServiceInstaller;
				if (service == null)
					continue;
				string name = string.IsNullOrEmpty(service.DisplayName) ? service.ServiceName : service.DisplayName;
				string dir = Path.Combine(root, "services", name);
				if (uninstall)
				{
					Stop(dir);
					if (Directory.Exists(dir))
						Directory.Delete(dir, true);
					Console.WriteLine("Removed service " + name);
					continue;
				}
				string host = Path.Combine(Path.GetDirectoryName(exe), "mono-service.exe");
				if (!File.Exists(host))
					Process.Start("ln", "-s /usr/lib/mono/4.5/mono-service.exe \"" + host + "\"").WaitForExit();
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, "folder"), root + "\n");
				// mono-service will not start while its lock file is there, which a service stopped
				// before it set up its signal handling leaves behind.
				File.WriteAllText(Path.Combine(dir, "command"), "sh -c 'rm -f \"$1\"; exec env MONO_MANAGED_WATCHER=1 mono \"$0\" \"-l:$1\" \"$2\"' '" +
					host + "' '" + Path.Combine(dir, "lock") + "' '" + exe + "'\n");
				Console.WriteLine("Installed service " + name);
			}
		}
		return 0;
	}

	// A running service is ended before it is removed, as it would be on the next restart.
	static void Stop(string dir)
	{
		string pidFile = Path.Combine(dir, "pid");
		if (!File.Exists(pidFile))
			return;
		string pid = File.ReadAllText(pidFile).Trim();
		Process.Start("sh", "-c \"kill " + pid + " && while [ -d /proc/" + pid + " ] && ! grep -q '^[^)]*) Z' /proc/" + pid + "/stat; do sleep 0.2; done\"").WaitForExit();
	}
}
