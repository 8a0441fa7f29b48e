using Cognito;
using Facebook.Unity;
using Rebar.Saving;
using PlayerHost;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J4 and J25 through the Cognito sync bridge's stand-in (stubs/CognitoBridge): the save game kept and synced in its datasets, conflicts and sign-out.</summary>
public class CognitoTests : EngineTest
{
	[Fact]
	public void TheSaveGameIsKeptAndSyncedInTheCognitoDatasetAndTheNextStartReadsIt()
	{
		var menu = Start();
		Assert.IsType<CognitoPlatformPluginSaveBacking>(TelratraSaveManager.Instance.Backing);
		menu.SaveGame.GameData.SetPlayerTeamIdentifier(7);
		Restart();
		Start();
		Assert.Equal(7, TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerTeamIdentifier);
		Assert.False(TelratraSaveManager.Instance.Backing.HasUnsynchronizedData);
		Assert.Empty(exceptions);
	}

	/// <summary>The dialog shown from the prefab of that name, if any.</summary>
	static Dialog Shown(string prefab) => Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.name.StartsWith(prefab) && !d.Dismissed);

	/// <summary>Answers "Yes" on the dialog that the game shows from the prefab of that name.</summary>
	static void PressYes(string prefab)
	{
		Assert.True(EngineHost.RunUntil(() => Shown(prefab) != null, 100), prefab + " is not shown");
		Tap.On(((DialogOld)Shown(prefab)).Buttons[0].name, Shown(prefab));   // its first button answers Yes
		EngineHost.RunFrames(30);
	}

	/// <summary>The player signs in with Facebook from the main menu's button (the stand-in's test user).</summary>
	static void SignIn(MainMenuSceneController menu)
	{
		FB.TestLogIn("1001", "Test Skater", null, DateTime.Now.AddDays(1));
		Tap.On("button_signin");
		PressYes("SignInDialog");
		Assert.Equal("1001", TelratraSaveManager.Instance.CurrentSaveGame.Identity.ID);
		// The main menu then logs in to team play behind a wait dialog; where that fails, the player closes its error.
		var until = DateTime.Now.AddSeconds(10);
		while (MessageQueue.GameMessages.HasQueuedMessages && DateTime.Now < until)
		{
			if (Shown("genericdialog_") is DialogOld error && error.Buttons.Length > 0) Tap.On(error.Buttons[0].name, error);
			EngineHost.RunFrame();
		}
	}

	[Theory, InlineData(1), InlineData(0)]
	public void ARecoveryConflictResolvedWithEitherGameReloadsTheChosenGameAndReturnsToTheMainMenu(int choice)
	{
		var menu = Start();
		try
		{
			SignIn(menu);
			var manager = TelratraSaveManager.Instance;
			manager.CurrentSaveGame.Currency.Basic.AwardInGame(250);
			manager.SaveData();
			var recovered = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());
			recovered.Identity.Provider = IdentityProviderFacebook.Instance.ProviderKey;
			recovered.Identity.ID = "1001";
			recovered.Currency.Basic.AwardInGame(900);
			int chosen = choice == 1 ? recovered.Currency.Basic.Balance : manager.CurrentSaveGame.Currency.Basic.Balance;

			// The recovery link's data, as RecoveryManager hands it over once downloaded.
			Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(manager.SaveDataToString(recovered), false).Code);
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<ConflictSceneController>() != null, 100));
			var conflict = Object.FindObjectOfType<ConflictSceneController>();
			Tap.On("button_keep", choice == 1 ? conflict.RemoteDisplayer : conflict.LocalDisplayer);
			if (choice == 0) PressYes("genericdialog_");   // "You are keeping your local game ... Are you sure?"

			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<MainMenuSceneController>() != null, 100));
			Assert.Equal(chosen, manager.CurrentSaveGame.Currency.Basic.Balance);
			Assert.Equal(chosen, Object.FindObjectOfType<MainMenuSceneController>().SaveGame.Currency.Basic.Balance);
			Assert.False(MessageQueue.GameMessages.HasQueuedMessages);   // no "error occurred resolving the conflict"
			Assert.False(manager.Backing.HasUnsynchronizedData);
			Assert.Empty(exceptions);
		}
		finally
		{
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}

	[Fact]
	public void FacebookSignInThenSwitchAccountSignsOutAndStartsANewGame()
	{
		var menu = Start();
		try
		{
			SignIn(menu);
			var backing = TelratraSaveManager.Instance.Backing;
			Assert.Equal(1, backing.ProviderCount);   // the Facebook login is linked to the sync service

			Tap.On("button_switchaccount");
			PressYes("SwitchAccountDialog");

			Assert.Equal(IdentityProvider.State.NotAuthenticated, IdentityProviderFacebook.Instance.AuthenticationState);
			Assert.Equal(0, backing.ProviderCount);
			Assert.True(string.IsNullOrEmpty(TelratraSaveManager.Instance.CurrentSaveGame.Identity.ID));
			Assert.Contains(Object.FindObjectsOfType<Dialog>(), d => d.name.StartsWith("SignInDialog"));   // offered to sign in again
			Assert.Empty(exceptions);
		}
		finally
		{
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}
}
