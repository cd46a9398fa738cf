// Stand-in for the game's level server (not the real service): command-line entry; serves until killed.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace LevelServer
{
	public static class Program
	{
		// Options --port, --client-version, --server-version, --private-key, --token-key; env LEVELSERVER_PORT etc. as fallbacks.
		public static void Main(string[] args)
		{
			LevelServer server = new LevelServer(int.Parse(Option(args, "port") ?? "5080"));
			server.MinClientVersion = int.Parse(Option(args, "client-version") ?? server.MinClientVersion.ToString());
			server.ServerVersion = int.Parse(Option(args, "server-version") ?? server.ServerVersion.ToString());
			server.PrivateKey = Option(args, "private-key") ?? server.PrivateKey;
			server.TokenKey = Option(args, "token-key") ?? server.TokenKey;
			server.Start();
			AddMoreApps(server);
			Console.WriteLine("listening on http://127.0.0.1:" + server.Port + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		// The More Apps screen's content, the data files under moreapps/ beside the server; "{host}" in them is this server's address.
		static void AddMoreApps(LevelServer server)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "moreapps");
			string host = "http://127.0.0.1:" + server.Port + "/moreapps/";
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				byte[] content = File.ReadAllBytes(file);
				if (file.EndsWith(".json"))
				{
					content = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(content).Replace("{host}", host));
				}
				server.AddFile("moreapps/" + Path.GetRelativePath(folder, file).Replace('\\', '/'), content);
			}
		}

		static string Option(string[] args, string name)
		{
			int i = Array.IndexOf(args, "--" + name);
			if (i >= 0 && i + 1 < args.Length)
			{
				return args[i + 1];
			}
			return Environment.GetEnvironmentVariable("LEVELSERVER_" + name.Replace('-', '_').ToUpperInvariant());
		}
	}
}
