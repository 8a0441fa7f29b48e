/// <summary>
/// Sets up, once at start, the banners that report game-service events over the game (the
/// team-play points banner); they show only while BannerOverlays.AllowBanners is set.
/// </summary>
public static class GameServicesBannerDisplayer
{
	private static bool initialized;

	public static void Initialize()
	{
		if (initialized)
			return;
		initialized = true;
		TeamPlayPointsContributedBanner.Initialize();
	}
}
