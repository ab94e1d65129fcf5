// Stand-in for the game's Android bindings (version name, package name, moving the task to the back): plain stand-in of the device.
using System;
using System.Linq;
using System.Reflection;

public static class BundleVersionBindings
{
	// The build's own assembly: the game's, else the program that runs it.
	static AssemblyName Build {
		get {
			var game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game");
			return (game ?? Assembly.GetEntryAssembly() ?? typeof(BundleVersionBindings).Assembly).GetName();
		}
	}

	public static string BundleVersion {
		get { return Build.Version.ToString(); }
	}

	public static string PackageName {
		get { return Build.Name; }
	}

	public static void MoveTaskToBack() {
		Console.WriteLine("[device] task moved to the back");
	}
}
