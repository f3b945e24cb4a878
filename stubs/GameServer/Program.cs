// A stand-in for the game's HTTP server, started alone:
//   dotnet run --project stubs/GameServer -- --port N --data DIR [--resources DIR] [--no-tutorial]
// It serves on http://127.0.0.1:N/ until killed. The resources folder defaults to the src/Resources
// of the repository, looked for above the working directory and above the program.
namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string data = null;
			string resources = null;
			bool tutorial = true;
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--port":
						if (!int.TryParse(value, out port) || port < 0 || port > 65535)
							return Usage("--port needs a number from 0 to 65535");
						i++;
						break;
					case "--data":
						if (value == null)
							return Usage("--data needs a folder");
						data = value;
						i++;
						break;
					case "--resources":
						if (value == null)
							return Usage("--resources needs a folder");
						resources = value;
						i++;
						break;
					case "--no-tutorial":
						tutorial = false;
						break;
					default:
						return Usage("unknown argument " + args[i]);
				}
			}
			if (data == null)
				return Usage("--data is required");
			resources = resources ?? FindResources(Directory.GetCurrentDirectory()) ?? FindResources(AppContext.BaseDirectory);
			if (resources == null)
				return Usage("no src/Resources found; give --resources");

			StubServer server = new StubServer(Path.GetFullPath(data), Path.GetFullPath(resources), port);
			server.TutorialForNewPlayers = tutorial;
			server.Start();
			Console.WriteLine("stand-in game server on " + server.Url + " (data " + Path.GetFullPath(data) + ", resources " + Path.GetFullPath(resources) + ")");

			ManualResetEventSlim stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			stop.Wait();
			server.Stop();
			return 0;
		}

		static string FindResources(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "src", "Resources");
				// the repository's own src/Resources, even before its files are there
				if (Directory.Exists(candidate) || (Directory.Exists(Path.Combine(dir.FullName, "src")) && Directory.Exists(Path.Combine(dir.FullName, "stubs"))))
					return candidate;
			}
			return null;
		}

		static int Usage(string problem)
		{
			Console.Error.WriteLine(problem);
			Console.Error.WriteLine("usage: GameServer --port N --data DIR [--resources DIR] [--no-tutorial]");
			return 2;
		}
	}
}
