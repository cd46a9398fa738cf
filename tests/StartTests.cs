/*
 * Boots a fresh world and, after three simulated seconds, checks it rests on the Login scene
 * alone, with the login panel up, the splash seen and menu music playing.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartWaitsOnTheLoginPanelWithMenuMusic()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Engine.Run(3f);
			Assert.Equal(new[] { "Login" }, Engine.LoadedScenes.ToArray());
			Assert.True(LoginUIManager.instance.LoginPanel.gameObject.activeInHierarchy);
			Assert.True(SaveManager.DidSeeSplash);
			AudioSource music = CuriousSound.instance.GetMusicSource();
			Assert.True(music.isPlaying);
			Assert.Equal("menu-music", music.clip.name);
		}
	}
}
