using System;
using System.IO;
using System.Reflection.Emit;
using SimpleJSON;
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
		ResetStatics();
		Server = new LevelServer.LevelServer(0);
		Server.Start();
		Environment.SetEnvironmentVariable("LEVELS_API_URL", "http://127.0.0.1:" + Server.Port + "/");
	}

	// Each test starts as a fresh launch: the game's static fields back at their first values.
	static void ResetStatics()
	{
		foreach (Type t in typeof(SaveManager).Assembly.GetTypes())
		{
			if (t.ContainsGenericParameters)
			{
				continue;
			}
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
			{
				if (!f.IsLiteral && !f.IsInitOnly)
				{
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				}
			}
			if (t.TypeInitializer != null)
			{
				DynamicMethod rerun = new DynamicMethod("Rerun" + t.Name, null, Type.EmptyTypes, t.Module, true);
				ILGenerator il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, t.TypeInitializer);
				il.Emit(OpCodes.Ret);
				((Action)rerun.CreateDelegate(typeof(Action)))();
			}
		}
	}

	// The start: the scenes registered and the first scene loaded.
	public void Boot()
	{
		Scenes.RegisterAll();
		Engine.LoadScene("Login");
		Engine.Run(1f);
	}

	public void SaveLogin(string username, string password)
	{
		PlayerPrefs.SetString("lastUsername", username);
		NetworkManager.SavePassword(password);
	}

	// A saved login's auto-login, through to Title.
	public void EnterTitle(string username, string password)
	{
		SaveLogin(username, password);
		Boot();
		Assert.True(WaitScene("Title"));
	}

	// Another player logs in through the game's own calls and uploads levels; hands back their ids.
	public int[] UploadAs(string maker, params JSONNode[] levels)
	{
		Server.AddUser(maker, "pw", maker + "@example.com");
		NetworkManager net = Network();
		Call<JSONNode>(net.Login(maker, "pw"), a => net.OnLoginSuccess += a);
		return Array.ConvertAll(levels, l => Call<JSONNode>(net.UploadLevel(l), a => net.OnUploadLevelSuccess += a)["id"].AsInt);
	}

	// The player logs in on the Login screen and reaches the Title.
	public void LogIn(string name)
	{
		LoginUIManager.instance.LoginInputName.text = name;
		LoginUIManager.instance.LoginInputPass.text = "pw";
		LoginUIManager.instance.SubmitButton.Press();
		Assert.True(WaitScene("Title"));
		Engine.Run(1f);
	}

	public bool WaitScene(string name, float seconds = 30f)
	{
		return Engine.RunUntil(() => Engine.LoadedScenes.Contains(name), seconds);
	}

	public static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
	}

	// Input is on and the mascot is not playing a tutorial.
	public static bool Idle()
	{
		return tk2dUIManager.Instance.InputEnabled && !LazloController.instance.GetIsAnimating();
	}

	// What the mascot's hand points at while a tutorial plays.
	public static Transform Hand()
	{
		return Field<Transform>(LazloController.instance.LazloArmContainer, "currTarget");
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
		Network();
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
		if (Environment.GetEnvironmentVariable("GAME_TEST_LOG") != null)
		{
			File.WriteAllLines(Environment.GetEnvironmentVariable("GAME_TEST_LOG"), Engine.Log);
		}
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
