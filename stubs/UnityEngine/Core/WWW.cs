// Stand-in for Unity's UnityEngine.WWW (not the engine): real HTTP through HttpClient, or a local file; results show at a frame start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		static readonly List<WWW> pending = new List<WWW>();

		readonly Task work;
		bool done;
		byte[] body = new byte[0];
		string err;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url.StartsWith("http://") || url.StartsWith("https://"))
				work = Task.Run(() => Send(postData, headers));
			else
				ReadFile(url.StartsWith("file://") ? url.Substring(7) : url);
			pending.Add(this);
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		/// <summary>
		/// Unity reports partial download progress; here it jumps from 0 to 1 only when Settle
		/// marks the request done.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public override bool keepWaiting { get { return !done; } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		/// <summary>
		/// Unity builds the bundle from the downloaded bytes; this stub ignores them and makes a
		/// new AssetBundle from null.
		/// </summary>
		public AssetBundle assetBundle { get { return done && err == null ? new AssetBundle(null) : null; } }

		void ReadFile(string path)
		{
			if (Directory.Exists(path))
				return;
			if (File.Exists(path))
				body = File.ReadAllBytes(path);
			else
				err = "Couldn't open file " + path;
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							if (req.Content != null)
								req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
						}
						else
							req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (HttpResponseMessage res = await client.SendAsync(req))
				{
					body = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode)
						err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		// Frame start: waits (real time, up to maxSeconds) for requests in flight, then shows every finished one.
		internal static void Settle(double maxSeconds)
		{
			Task[] tasks = pending.Where(w => w.work != null).Select(w => w.work).ToArray();
			if (tasks.Length > 0)
				Task.WaitAll(tasks, TimeSpan.FromSeconds(maxSeconds));
			foreach (WWW w in pending.ToArray())
				if (w.work == null || w.work.IsCompleted)
				{
					w.done = true;
					pending.Remove(w);
				}
		}

		internal static void Clear()
		{
			pending.Clear();
		}

		/// <summary>
		/// Unity's Dispose aborts a running download; this empty body leaves the request running
		/// and still listed for Settle.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
