// Stand-in for Unity's UnityEngine.AssetBundle (not the engine): a folder; its files load as TextAssets, clips as blank one-second clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly string folder;
		readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

		internal AssetBundle(string folder)
		{
			this.folder = folder;
		}

		public static AssetBundle LoadFromFile(string path)
		{
			return Directory.Exists(path) ? new AssetBundle(path) { name = Path.GetFileName(path) } : null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			if (typeof(T) == typeof(AudioClip))
			{
				AudioClip clip;
				// Any name gives a clip, even with no such file, where Unity returns null; a
				// repeated name gets the same clip.
				if (!clips.TryGetValue(name, out clip))
					clips[name] = clip = new AudioClip { name = Path.GetFileNameWithoutExtension(name) };
				return (T)(Object)clip;
			}
			if (folder == null || !typeof(T).IsAssignableFrom(typeof(TextAsset)))
				return null;
			string want = name.Replace('\\', '/').ToLowerInvariant();
			string file = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f).FirstOrDefault(f =>
			{
				string rel = f.Replace('\\', '/').ToLowerInvariant();
				return rel.EndsWith("/" + want) || Path.GetFileName(rel) == Path.GetFileName(want);
			});
			return file == null ? null : (T)(Object)new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			AssetBundleRequest r = new AssetBundleRequest(LoadAsset<T>(name));
			r.done = true;
			return r;
		}

		/// <summary>
		/// Does nothing here, unlike Unity.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
