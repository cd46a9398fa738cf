using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh engine, data folder and server stand-in for one test.
public class TestWorld : IDisposable
{
	public LevelServer.LevelServer Server;
	public string DataPath;

	public TestWorld()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Engine.DataPath = DataPath;
		Engine.Reset();
		Server = new LevelServer.LevelServer(0);
		Server.Start();
		Environment.SetEnvironmentVariable("LEVELS_API_URL", "http://127.0.0.1:" + Server.Port + "/");
	}

	public NetworkManager Network()
	{
		if (NetworkManager.instance == null)
		{
			new GameObject("NetworkManager").AddComponent<NetworkManager>();
		}
		return NetworkManager.instance;
	}

	// Runs a NetworkManager call to its end and hands back what its success callback got.
	public T Call<T>(System.Collections.IEnumerator call, Action<Action<T>> success) where T : class
	{
		T result = null;
		bool done = false;
		success(r => { result = r; done = true; });
		Network().StartCoroutine(Wrap(call, () => done = true));
		Assert.True(Engine.RunUntil(() => done, 30f), "the call did not finish");
		if (result == null) Console.WriteLine(string.Join("\n", Engine.Log));
		return result;
	}

	static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator call, Action end)
	{
		yield return call;
		end();
	}

	public void Dispose()
	{
		Engine.Reset();
		Server.Stop();
		try
		{
			Directory.Delete(DataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
