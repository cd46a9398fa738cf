// Stand-in for the game's content host (not the real service): GET /moreapps/<file> answers the bytes put there with AddFile, else 404.
using System.Collections.Generic;
using System.Net;

namespace LevelServer
{
	public partial class LevelServer
	{
		readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		// Content for the More Apps screen (manifests, strings, images), e.g. AddFile("moreapps/Manifest.json", bytes).
		public void AddFile(string path, byte[] content)
		{
			lock (sync)
			{
				files[path] = content;
			}
		}

		bool ServeFile(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath.Trim('/');
			if (!path.StartsWith("moreapps/"))
			{
				return false;
			}
			byte[] content;
			lock (sync)
			{
				files.TryGetValue(path, out content);
			}
			try
			{
				ctx.Response.StatusCode = content == null ? 404 : 200;
				content = content ?? new byte[0];
				ctx.Response.ContentLength64 = content.Length;
				ctx.Response.OutputStream.Write(content, 0, content.Length);
				ctx.Response.Close();
			}
			catch (HttpListenerException)
			{
			}
			return true;
		}
	}
}
