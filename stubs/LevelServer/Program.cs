// Stand-in for the game's level server (not the real service): command-line entry; serves until killed.
using System;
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

		// The More Apps screen's content: two apps with blank images and their strings.
		static void AddMoreApps(LevelServer server)
		{
			string host = "http://127.0.0.1:" + server.Port + "/moreapps/";
			string manifest = "";
			foreach (string name in new[] { "Drops", "Tiles" })
			{
				manifest += (manifest == "" ? "" : ",") + "{\"name\":\"" + name + "\",\"image\":\"" + host + name + ".png\",\"text\":\"" + name + "-text\",\"ioslink\":\"" + host + name
					+ "\",\"androidlink\":\"" + host + name + "\",\"bgcolor\":\"40,40,40\",\"fgcolor\":\"255,255,255\",\"fadecolor\":\"0,0,0\"}";
				byte[] png = new byte[33];
				new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 1, 0, 0, 0, 1, 0 }.CopyTo(png, 0);
				server.AddFile("moreapps/" + name + ".png", png);
			}
			server.AddFile("moreapps/Manifest.json", Encoding.UTF8.GetBytes("[" + manifest + "]"));
			server.AddFile("moreapps/strings/en_strings.json", Encoding.UTF8.GetBytes("{\"Drops-text\":\"Fill every drop.\",\"Tiles-text\":\"Slide the tiles home.\"}"));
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
