// The example: starts the game as a phone would and delivers the input steps given on the command line,
// printing the screen after the start settles and after each step.
//   dotnet run --project example -- [--platform Android|IPhonePlayer|Editor] [--server URL] [--data DIR] [--no-tutorial] [--no-social-account] [--channel NAME] [--app-version V] STEP...
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		RuntimePlatform platform = RuntimePlatform.Android;
		string server = null, data = null;
		bool tutorial = true;
		List<string> steps = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--platform": platform = Host.ParsePlatform(args[++i]); break;
				case "--server": server = args[++i]; break;
				case "--data": data = args[++i]; break;
				case "--no-tutorial": tutorial = false; break;
				case "--quiet": UnityEngine.Debug.echo = false; break;
				case "--no-social-account": Social.account = null; break;
				case "--channel": AndroidPlugin.channel = args[++i]; break;
				case "--app-version": Application.version = args[++i]; break;
				default: steps.Add(args[i]); break;
			}
		}
		data = Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "game-example-" + Guid.NewGuid().ToString("N")));
		Console.WriteLine("data: " + data);
		try
		{
			Host.Start(platform, server, data, tutorial);
			Console.WriteLine(Host.Screen());
			foreach (string step in steps)
			{
				if (Application.quitRequested) break;
				Console.WriteLine("> " + step);
				Host.Step(step);
				Console.WriteLine(Host.Screen());
			}
		}
		finally
		{
			Host.Stop();
		}
		return 0;
	}
}
