// Stand-in for the Chartboost SDK's ChartboostSDK.Chartboost (not the SDK): records ad calls and rewards nothing; only a test's CompleteRewardedVideo completes a video.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		public static event Action<CBLocation, int> didCompleteRewardedVideo;

		public static readonly List<CBLocation> CachedRewardedVideos = new List<CBLocation>();
		public static readonly List<CBLocation> ShownRewardedVideos = new List<CBLocation>();

		public static void cacheRewardedVideo(CBLocation location)
		{
			CachedRewardedVideos.Add(location);
		}

		// No video plays here, so nothing completes.
		public static void showRewardedVideo(CBLocation location)
		{
			ShownRewardedVideos.Add(location);
		}

		// Test-only: a rewarded video at the location was watched to the end.
		public static void CompleteRewardedVideo(CBLocation location, int reward)
		{
			if (didCompleteRewardedVideo != null)
			{
				didCompleteRewardedVideo(location, reward);
			}
		}
	}
}
