using Facebook.Unity;
using Prime31;
using Rebar.Saving;
using Rebar.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J20 and J25 for a signed-in test player: Play Games quests and achievements, Facebook friends and requests.</summary>
public class SocialTests : StartedGameTest
{
	public override void Dispose()
	{
		IdentityProviderFacebook.Instance.Logout(null);
		FB.LogOut();
		base.Dispose();
	}

	/// <summary>A test player on the device signs in to Google Play Games from the main menu's game services button.</summary>
	internal static void SignInToPlayGames()
	{
		PlayGameServices.TestSignIn("g1001", GameAchievements.GetAchievementIDs());
		Tap.On("button_gameservices");
		EngineHost.RunFrames(2);
		Tap.On("Button0");   // "LOG IN": Log In
		Assert.True(GameServices.IsLoggedIn());
	}

	[Fact]
	public void AQuestCompletedByDrinkingPaysItsRewardOnce()
	{
		SignInToPlayGames();
		PlayGameServices.TestAcceptQuest("Refuel", "Drink an energy drink", "YOUR_PLAY_GAMES_EVENT_ID", 1, "{\"awd\":{\"typ\":\"shld\",\"+\":10}}");
		Tap.On("button_gameservices");   // signed in, the button opens the game services menu
		Tap.On("Quests");
		Tap.On("CloseMenu");
		Assert.Null(Object.FindObjectOfType<GameServicesMenu>());
		Tap.On("BasicCurrency", Hud.ActiveHud);
		EngineHost.RunFrames(3);
		Object.FindObjectOfType<StoreController>().Screens.Single(s => s.Tab.TagToDisplay == "stamina").Tab.Click();
		Save.GameData.Stamina.Stamina = Save.GameData.Stamina.MaxStamina - 2;
		EngineHost.RunFrames(2);
		Tap.On("DrinkButton");
		EngineHost.RunFrames(3);
		Tap.On("DrinkButton");   // the quest is done: a second drink pays nothing
		EngineHost.RunFrames(3);
		Assert.Equal(10, Save.Currency.Premium.Balance);
		Assert.Single(Shown, "Quest CompleteRefuel");
		Assert.Empty(exceptions);
	}

	[Fact]
	public void AnAchievementEarnedTwicePaysOnce()
	{
		SignInToPlayGames();
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does; the opener shows from the next scene on
		SceneLoadHelper.LoadWithBusyIndicator("MainMenu", MainMenuSceneController.LoadedNotification, Save);
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("button_console") != null, 300));
		GameSceneAndDesignConsoleTests.OpenConsole();
		foreach (var title in new[] { "User Data", "Browse Data", "Game Data", "Achievements/Quest" }) DesignConsoleTests.Press(title);
		for (int i = 0; i < 2; i++) DesignConsoleTests.Press("Unlock Achievement " + GameAchievements.TenWinStreak);
		DesignConsoleTests.Press("Close");
		EngineHost.RunFrames(3);
		Assert.Equal(100, Save.Currency.Basic.Balance);
		Assert.Single(Shown, "Achievement Unlocked" + GameAchievements.TenWinStreak);
		Assert.Empty(exceptions);
	}

	/// <summary>The player signs in with Facebook from the main menu's button (the stand-in's test user).</summary>
	internal static void SignInToFacebook()
	{
		Tap.On("button_signin");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Dialog>().Any(d => d.name.StartsWith("SignInDialog")), 100));
		Tap.On("button_confirm");
		EngineHost.RunFrames(30);
		Assert.Equal(IdentityProvider.State.Authenticated, IdentityProviderFacebook.Instance.AuthenticationState);
	}

	[Fact]
	public void FacebookFriendsAreListedInPages()
	{
		var friends = Enumerable.Range(1, 30).ToDictionary(i => (2000 + i).ToString(), i => "Friend " + i);   // two pages of 25
		FB.TestLogIn("1001", "Test Skater", new[] { "public_profile", "user_friends" }, DateTime.Now.AddDays(1), friends);
		SignInToFacebook();
		Assert.True(EngineHost.RunUntil(() => FacebookFriendsList.FriendsList?.Count == 30, 100));
		Assert.Equal(friends.Values, FacebookFriendsList.FriendsList.Select(f => f.Name));
		var menu = Object.FindObjectOfType<MainMenuSceneController>();
		Assert.NotSame(menu.DefaultProfileImage, menu.FacebookProfileDisplayer.sprite);   // the player's picture
		Assert.Empty(exceptions);
	}

	[Fact]
	public void AFriendsTournamentRequestIsReceivedThenDeleted()
	{
		FB.TestLogIn("1001", "Test Skater", new[] { "public_profile", "user_friends" }, DateTime.Now.AddDays(1), new Dictionary<string, string> { { "2001", "Pat" } });
		FB.TestReceiveRequest("2001", "Play a tournament with me!", "{\"trn\":5}");
		SignInToFacebook();
		// a new player has not unlocked tournaments: told so, the request is deleted
		Assert.Contains("InvitationYour friend Pat has invited you to participate in a tournament, but you haven't unlocked tournaments! Play more games first.", Shown);
		List<FacebookRequests.Request> left = null;
		FacebookRequests.GetRequests(requests => left = requests);
		Assert.Empty(left);
		Assert.Empty(exceptions);
	}
}
