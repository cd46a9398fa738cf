/*
 * Exercises the persistent UI's banner queue, the sound manager and the analytics, push and share
 * hooks. Each test runs in a fresh TestWorld and advances simulated time with Engine.Run and
 * Engine.RunUntil. LoggedIn boots to the Login scene and logs in through NetworkManager so banners
 * that need server data can show. The banner tests sample which banner GameObject is active on
 * each tick and compare the recorded order with the expected one. Tracks samples the music
 * source's clip the same way.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

public class ServiceTests
{
	/// <summary>
	/// Read anew on every use, so it always returns the singleton the current TestWorld built.
	/// </summary>
	static PersistantUI Ui { get { return PersistantUI.instance; } }

	// Logged in on the Login scene: the server's level cap is known, as banners need.
	static TestWorld LoggedIn()
	{
		TestWorld world = new TestWorld();
		world.Server.AddUser("ann", "pw", "ann@example.com");
		world.Boot();
		NetworkManager net = world.Network();
		// Call runs the login coroutine to its end and returns what OnLoginSuccess handed over; a
		// null result means the success callback never fired.
		Assert.NotNull(world.Call<JSONNode>(net.Login("ann", "pw"), a => net.OnLoginSuccess += a));
		// One more simulated second passes after the login before the test queues any banner.
		Engine.Run(1f);
		return world;
	}

	static string Label(GameObject banner, string path)
	{
		// Find takes a slash-separated child path; a missing child makes Find return null, and
		// GetComponent then throws and fails the test.
		return banner.transform.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void BannersShowInTurnAndASceneLoadAskedMeanwhileWaits()
	{
		using (TestWorld world = LoggedIn())
		{
			// Only the first active banner in this array is recorded on each tick, so the array
			// order decides which one counts if two overlap.
			GameObject[] banners = { Ui.SpendDrops, Ui.SpendKeys, Ui.EarnedKeys, Ui.MissionComplete, Ui.AchievementEarned, Ui.EarnedDrops, Ui.LevelUp, Ui.Loader };
			bool keysSpent = false;
			Ui.OnSpendKeyQueueComplete += () => keysSpent = true;
			Ui.AddSpendDropQueue();
			Ui.AddSpendKeyQueue();
			// A second spend while the first banner runs lengthens it rather than queueing another.
			Ui.AddSpendDropQueue();
			Ui.AddEarnKeyQueue(3);
			Ui.AddMissionQueue(4, "play", 1, 2, 2);
			Ui.AddAchievementQueue("FIRST BUILD", "Make a level.");
			Ui.AddEarnDropQueue(30, 0, 90);
			// Asked for while banners are still queued; the expected order puts Loader after every
			// banner, so the scene load waits its turn.
			Ui.LoadScene("Credits");

			List<GameObject> shown = new List<GameObject>();
			Assert.True(Engine.RunUntil(() =>
			{
				GameObject now = banners.FirstOrDefault(b => b.activeSelf);
				// A banner is appended only when it differs from the last one recorded: a banner
				// held active over many ticks counts once, and a banner shown again after another
				// counts twice.
				if (now != null && (shown.Count == 0 || shown.Last() != now))
				{
					shown.Add(now);
				}
				// Sampling stops once Credits is loaded, and the whole queue gets 40 simulated
				// seconds.
				return Engine.LoadedScenes.Contains("Credits");
			}, 40f));
			Assert.True(keysSpent);
			// EarnedDrops is expected on both sides of LevelUp, so LevelUp cuts in between two
			// showings of the drop banner.
			Assert.Equal(new[] { "SpendDrops", "SpendKeys", "EarnedKeys", "MissionComplete", "AchievementEarned", "EarnedDrops", "LevelUp", "EarnedDrops", "Loader" }, shown.Select(b => b.name).ToArray());
			Assert.Equal(CuriousLocalization.GetLocalizedString("progress/mission-complete", -1), Label(Ui.MissionComplete, "Box/Title"));
			Assert.Equal("FIRST BUILD", Label(Ui.AchievementEarned, "Achievement/Text/Title"));
			Assert.Equal("1", Label(Ui.LevelUp, "Level/Text"));
			// The new mechanic slid in after the level.
			Assert.Equal(-1210f, Ui.LevelUp.transform.localPosition.x);
			// The mechanic title is localized entry 2 of "mechanics", upper-cased as the banner
			// shows it.
			Assert.Equal(CuriousLocalization.GetLocalizedString("mechanics", 2).ToUpper(), Label(Ui.LevelUp, "Mechanic/Title"));
		}
	}

	[Fact]
	public void ABannerQueuedWhileTheLastOneRisesWaitsItsTurn()
	{
		using (TestWorld world = LoggedIn())
		{
			bool done = false;
			Ui.OnQueueComplete += () => done = true;
			Ui.AddAchievementQueue("FIRST BUILD", "Make a level.");
			// The achievement banner has ended and is rising when the keys come.
			Assert.True(Engine.RunUntil(() => !TestWorld.Field<bool>(Ui, "canSkip"), 5f));
			Ui.AddEarnKeyQueue(3);
			Engine.Run(0.5f);
			// Input stays off and completion has not been reported, so the key banner is pending
			// rather than dropped.
			Assert.False(tk2dUIManager.Instance.InputEnabled);
			Assert.False(done);
			// A tap skips the keys banner, and an achievement that comes while it rises waits too.
			Input.SetMouseButton(0, true);
			Engine.Run(0.1f);
			Input.SetMouseButton(0, false);
			// Queued right after the tap, while the skipped key banner is still rising.
			Ui.AddAchievementQueue("FIRST PLAY", "Play a level.");
			Engine.Run(0.5f);
			Assert.False(tk2dUIManager.Instance.InputEnabled);
			Assert.False(done);
			Assert.True(Engine.RunUntil(() => done, 5f));
			// The title shows the second achievement, so the late banner was played rather than
			// dropped.
			Assert.Equal("FIRST PLAY", Label(Ui.AchievementEarned, "Achievement/Text/Title"));
			// Input comes back only once the queue has reported completion.
			Assert.True(tk2dUIManager.Instance.InputEnabled);
		}
	}

	/// <summary>
	/// Records each game-music track as it starts playing, over the given simulated seconds. The
	/// predicate always returns false, so RunUntil runs the full time and its result is ignored.
	/// The same clip name twice in a row is recorded once.
	/// </summary>
	static List<string> Tracks(float seconds)
	{
		List<string> tracks = new List<string>();
		Engine.RunUntil(() =>
		{
			AudioClip clip = CuriousSound.instance.GetMusicSource().clip;
			if (clip != null && clip.name.StartsWith("game-music") && CuriousSound.instance.GetMusicSource().isPlaying && (tracks.Count == 0 || tracks.Last() != clip.name))
			{
				tracks.Add(clip.name);
			}
			return false;
		}, seconds);
		return tracks;
	}

	[Fact]
	public void GameSceneLoadsItsSoundSetsAndPlaysThePlaylistInTurn()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			// Game's sound sets are absent before the scene loads, so the later checks show that
			// loading Game added them.
			Assert.False(CuriousSound.instance.StoredSFXSets.ContainsKey("Game"));
			Ui.LoadScene("Game");
			Assert.True(world.WaitScene("Game"));
			Assert.NotNull(CuriousSound.instance.StoredSFXSets["Game"]["blop-hit"]);
			Assert.NotNull(CuriousSound.instance.StoredVOSets["Game"].Values.First());
			// 12 seconds must cover three tracks and the start of a fourth; the list wraps back to
			// the first track, so the playlist loops in order.
			Assert.Equal(new[] { "game-music", "game-music-2", "game-music-3", "game-music" }, Tracks(12f).Take(4).ToArray());
		}
	}

	[Fact]
	public void EffectsAndVoiceLinesPlayOutUnlessMuted()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			CuriousSound sound = CuriousSound.instance;
			sound.PlaySoundOverride("click-1", CuriousSoundSFX.All);
			Assert.True(sound.IsSoundPlaying("click-1", CuriousSoundSFX.All));

			string done = null;
			sound.OnVOComplete += id => done = id;
			// SetID tags the voice line, so that IsVOIDPlaying and the OnVOComplete callback can
			// refer to it by that id.
			sound.PlayVO("shop-1", CuriousSoundVO.All).SetID("shop");
			Assert.True(sound.IsVOIDPlaying("shop"));
			Assert.True(Engine.RunUntil(() => done != null, 2f));
			Assert.Equal("shop", done);

			sound.SetMuteSFX(true);
			sound.PlaySoundOverride("click-1", CuriousSoundSFX.All);
			// With effects muted, the same call leaves nothing playing.
			Assert.False(sound.IsSoundPlaying("click-1", CuriousSoundSFX.All));
		}
	}

	[Fact]
	public void AnalyticsPushAndShareReachTheirNativeServices()
	{
		using (TestWorld world = new TestWorld())
		{
			// FB's event log and activation count are static, so they are cleared before boot and
			// the counts below start from zero.
			FB.LoggedEvents.Clear();
			FB.ActivateAppCount = 0;
			world.Boot();
			Assert.Equal(1, FB.ActivateAppCount);
			// A pause followed by a resume adds one more app activation.
			AnalyticsManager.instance.OnApplicationPause(true);
			AnalyticsManager.instance.OnApplicationPause(false);
			Assert.Equal(2, FB.ActivateAppCount);
			Ui.LoadScene("Credits");
			Assert.True(world.WaitScene("Credits"));
			// Loading a scene logs a Viewed Screen event whose Screen parameter is the scene's
			// name.
			Assert.Contains(FB.LoggedEvents, e => e.Name == "Viewed Screen" && (string)e.Parameters["Screen"] == "Credits");

			Assert.Equal(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound, NPBinding.NotificationService.RegisteredTypes);
			Assert.True(NPBinding.NotificationService.RegisteredForRemoteNotifications);

			// The second argument asks for a screenshot on the share sheet.
			ShareManager.Share("Play my level!", true);
			ShareSheet sheet = NPBinding.Sharing.SharedSheets.Last();
			Assert.Equal("Play my level!", sheet.Text);
			Assert.True(sheet.ScreenShotAttached);
		}
	}
}
