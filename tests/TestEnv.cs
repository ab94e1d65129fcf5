using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestEnv
{
	// The game's and the stand-ins' statics as the process started, put back before each test (the engine's own are reset by Engine.Reset).
	static readonly List<(FieldInfo field, object value)> msStatics = typeof(GameScene).Assembly.GetTypes()
		.Concat(typeof(Engine).Assembly.GetTypes().Where(t => t.Namespace == null || !t.Namespace.StartsWith("UnityEngine")))
		.Where(t => !t.ContainsGenericParameters)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		.Where(f => !f.IsInitOnly && !f.IsLiteral)
		.Select(f => (f, f.GetValue(null))).ToList();

	// Every data folder of this run lies here, removed when the run ends.
	public static readonly string RunFolder = Path.Combine(Path.GetTempPath(), "gametest-" + Path.GetRandomFileName());

	static TestEnv()
	{
		Directory.CreateDirectory(RunFolder);
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(RunFolder, true); } catch (IOException) { } };
	}

	// A fresh world with its own empty data folder.
	public static string Fresh()
	{
		foreach (var (field, value) in msStatics) {
			if (value is IEnumerable && !(value is Array || value is string)) value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(value, null);
			field.SetValue(null, value);
		}
		string folder = Path.Combine(RunFolder, Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		Engine.Reset();
		Engine.DataFolder = folder;
		return folder;
	}

	// What the console shows while it runs, server threads' lines included.
	public static string Output(Action run)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(output));
		try { run(); } finally { Console.SetOut(console); }
		return output.ToString();
	}

	// The example's scene booted in a fresh world, run to the main menu.
	public static void Boot(string actionFile = null)
	{
		SceneBuilder.Boot(Fresh(), actionFile);
		Program.Frames(30);
	}
}
