/*
 * Checks core pieces with no screens involved. SimpleAES must decrypt what it encrypts and produce
 * MD5 hex digests. A game saved to the test server must come back intact through LoadGame. A
 * FateAnimator layer whose keyframe is marked hidden must have its renderer switched off. Each
 * world-based test builds a TestWorld inside a using block and moves simulated time on with
 * Engine.Run or Engine.RunUntil.
 */
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void SimpleAESRoundTripsAndHashes()
	{
		// The key string is 32 ASCII characters, so the key is 32 bytes.
		SimpleAES aes = new SimpleAES(Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef"));
		string secret = aes.Encrypt("hunter2");
		Assert.NotEqual("hunter2", secret);
		Assert.Equal("hunter2", aes.Decrypt(secret));
		// MD5Sum is expected to return the digest as lowercase hex text.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SimpleAES.MD5Sum("abc"));
	}

	[Fact]
	public void SaveGameIsReadBackByLoadGame()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			NetworkManager net = world.Network();
			// An account must exist before anything can be saved to the cloud. The lambda
			// subscribes the handler to OnCreateSuccess, and the NotNull check asserts that a JSON
			// answer came back through it.
			Assert.NotNull(world.Call<JSONNode>(net.Create("saver", "secret1", "saver@example.com"), a => net.OnCreateSuccess += a));
			// Resetting first means only the values set next differ from a new game.
			SaveManager.ResetGame();
			SaveManager.ThemeColor = new Color(1f, 0.5f, 0f, 1f);
			SaveManager.Form = "Cube";
			SaveManager.Blocks[SaveManager.BlockTarpit] = 7;
			SaveManager.PurchasedForms.Add("Cube");
			SaveManager.ShareFriends = new List<string> { "pal" };
			SaveManager.CompletedStoryLevels["level3"] = 2;
			bool saved = false;
			// The flag is only set when the server confirms the save, and RunUntil advances
			// simulated time for up to 30 seconds waiting for it.
			net.OnCloudSaveSuccess += r => saved = true;
			SaveManager.SaveGame();
			Assert.True(Engine.RunUntil(() => saved, 30f));

			// A second reset clears every field. The checks after LoadGame therefore pass only if
			// the values came back from the server's copy.
			SaveManager.ResetGame();
			JSONNode loaded = world.Call<JSONNode>(net.CloudLoad(), a => net.OnCloudLoadSuccess += a);
			SaveManager.LoadGame(loaded["savedata"]);
			// The colours are compared as hex text rather than as Color values.
			Assert.Equal(CuriousUtilities.ColorToHex(new Color(1f, 0.5f, 0f, 1f)), CuriousUtilities.ColorToHex(SaveManager.ThemeColor));
			Assert.Equal("Cube", SaveManager.Form);
			Assert.Equal(7, SaveManager.Blocks[SaveManager.BlockTarpit]);
			Assert.Contains("Cube", SaveManager.PurchasedForms);
			Assert.Equal(new List<string> { "pal" }, SaveManager.ShareFriends);
			Assert.Equal(2, SaveManager.CompletedStoryLevels["level3"]);
		}
	}

	[Fact]
	public void AKeyframeMarkedHiddenIsNotDrawn()
	{
		using (TestWorld world = new TestWorld())
		{
			// The shared keyframe prefix stops just after "visible":. Each layer below appends
			// true or false and closes its own braces, so the two layers differ only in that flag.
			string frame = "{\"frameIndex\":0,\"id\":1,\"loop\":\"single\",\"firstFrame\":0,\"alpha\":1,\"x\":0,\"y\":0,\"scaleX\":1,\"scaleY\":1,\"skewX\":0,\"skewY\":0,\"visible\":";
			FateAnimator fate = new GameObject("Fate").AddComponent<FateAnimator>();
			fate.jsonText = new TextAsset("{\"library\":[{\"id\":1,\"name\":\"blank\",\"frames\":1,\"offsetX\":0,\"offsetY\":0}],\"sequences\":[{\"name\":\"blink\",\"fps\":24,\"frames\":12,"
				+ "\"layers\":[{\"name\":\"open\",\"frames\":[" + frame + "true}]},{\"name\":\"shut\",\"frames\":[" + frame + "false}]}]}]}");
			fate.Rebuild();
			// A tenth of a simulated second lets the animator lay out its layers before they are
			// inspected.
			Engine.Run(0.1f);
			// Layer children are named from their index and layer name, "0-open" and "1-shut".
			Assert.True(fate.transform.Find("0-open").GetComponent<Renderer>().enabled);
			Assert.False(fate.transform.Find("1-shut").GetComponent<Renderer>().enabled);
		}
	}
}
