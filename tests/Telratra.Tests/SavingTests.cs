/*
 * Tests of the save manager's saving, loading, refusal of newer data, conflict resolution and
 * Facebook sign-in flow. Each test begins with Launch, which ends the engine run and constructs a
 * new TelratraSaveManager, then reads it back from TelratraSaveManager.Instance. The stored record
 * outlives a launch in the manager's Backing, so a later Launch loads what an earlier one saved.
 * Dialogs are observed through the message queue's will-display notification filtered to one
 * queue, and each test removes its observer receipt when done.
 */
using Facebook.Unity;
using PlayerHost;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>J4 saving, loading and conflicts, and J25 Facebook sign-in, through TelratraSaveManager as the game's start makes it.</summary>
public class SavingTests : EngineTest
{
	/// <summary>The save manager of a new run, as TelratraInitializationScript makes it.</summary>
	static TelratraSaveManager Launch()
	{
		// Ending the run first makes each Launch act as a fresh start of the game, while the
		// stored record remains for the new manager to load.
		EndGameRun();
		new TelratraSaveManager(false);
		return TelratraSaveManager.Instance;
	}

	/// <summary>The messages a queue comes to show, in order (a queue above every other one shows each in turn).</summary>
	static List<IQueueableMessage> Shown(MessageQueue queue, out object receipt)
	{
		var shown = new List<IQueueableMessage>();
		// Only notifications whose sender is this queue are kept; the caller must pass the receipt
		// to RemoveObserver once finished.
		receipt = NotificationCenter.DefaultCenter.AddObserver(n => shown.Add((IQueueableMessage)n.UserInfo[MessageQueue.MessageKey]),
			MessageQueue.WillDisplayMessageNotification, queue);
		return shown;
	}

	[Fact]
	public void NewGameIsSavedAndLoadedBackInBothEncodings()
	{
		var manager = Launch();
		manager.CurrentSaveGame.PreferencesData.PlayerName = "Skater";
		manager.CurrentSaveGame.Currency.Basic.AwardInGame(250);
		Assert.Equal(SaveManager<MainData, SaveGame>.SaveResult.Success, manager.SaveData());
		// The record's prefix differs by encoding, and the third Launch reads the Base116 record,
		// so loading accepts either form.
		Assert.StartsWith("Mk01a", manager.Backing.GetData());

		manager = Launch();
		Assert.Equal("Skater", manager.CurrentSaveGame.PreferencesData.PlayerName);
		// The balance is taken after the reload so the later +100 is checked against what was
		// actually loaded.
		int balance = manager.CurrentSaveGame.Currency.Basic.Balance;
		manager.Encoding = SaveManager<MainData, SaveGame>.SaveEncoding.Base116;
		manager.CurrentSaveGame.Currency.Basic.AwardInGame(100);
		Assert.Equal(SaveManager<MainData, SaveGame>.SaveResult.Success, manager.SaveData());
		Assert.StartsWith("Mk01b", manager.Backing.GetData());

		manager = Launch();
		Assert.Equal("Skater", manager.CurrentSaveGame.PreferencesData.PlayerName);
		Assert.Equal(balance + 100, manager.CurrentSaveGame.Currency.Basic.Balance);
	}

	[Fact]
	public void GameOfANewerVersionIsRefusedAndNotOverwritten()
	{
		var manager = Launch();
		var newer = new SaveGame(new GameData(), new PreferencesData { PlayerName = "Future" }, new IdentityData(), new MergedTransactionData());
		// Builds a record the loader will refuse and stores it directly in the backing, bypassing
		// SaveData.
		string record = manager.SaveDataToString(newer, new Metadata(20000, 20000));
		manager.Backing.PutData(record);
		// Cleared so the first message observed comes from the next Launch.
		MessageQueue.SystemMessages.Clear();
		var shown = Shown(MessageQueue.SystemMessages, out var receipt);

		manager = Launch();

		Assert.NotEqual("Future", manager.CurrentSaveGame.PreferencesData.PlayerName);
		var message = Assert.IsType<DialogMessage>(shown.First());
		Assert.Equal("Upgrade Required", message.Title);
		Assert.Contains("at least version 2.0.0", message.Message);
		// Even a forced save fails while the refused record is present, and the backing still
		// holds that record byte for byte.
		Assert.Equal(SaveManager<MainData, SaveGame>.SaveResult.Error, manager.SaveData(forceSave: true));
		Assert.Equal(record, manager.Backing.GetData());
		NotificationCenter.DefaultCenter.RemoveObserver(receipt);
	}

	[Fact]
	public void ConflictIsShownInTheConflictSceneAndResolvedWithTheChosenGame()
	{
		GameScenes.Register();
		var manager = Launch();
		manager.CurrentSaveGame.Currency.Basic.AwardInGame(250);
		manager.SaveData();
		string local = manager.Backing.GetData();
		var remoteGame = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());
		remoteGame.Currency.Basic.AwardInGame(900);
		// The remote record differs from the local one only in its balance of 900 awarded coins.
		string remote = manager.SaveDataToString(remoteGame);
		int remoteBalance = remoteGame.Currency.Basic.Balance;

		// The backing's sync finds the two records apart: the user has to choose.
		Assert.Equal(ConflictResolutionType.Cancel, manager.Backing.ConflictHandler(local, remote, "sync:1").Type);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<ConflictSceneController>() != null, 20));
		// While the conflict is unresolved, even a forced save returns Error.
		Assert.Equal(SaveManager<MainData, SaveGame>.SaveResult.Error, manager.SaveData(forceSave: true));

		// The user keeps the remote game; the next sync resolves to it, and the backing reports success.
		Tap.On("button_keep", Object.FindObjectOfType<ConflictSceneController>().RemoteDisplayer);
		// The same call with the same records now resolves to the remote data because the user
		// chose it in the scene.
		var resolution = manager.Backing.ConflictHandler(local, remote, "sync:1");
		Assert.Equal(ConflictResolutionType.NewData, resolution.Type);
		// The test stores the resolved record and reloads it itself, as the sync would after a
		// NewData resolution.
		manager.Backing.PutData(resolution.NewData);
		TelratraSaveManager.LoadDataForTest();

		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);   // no "error resolving" message
		Assert.Equal(remoteBalance, manager.CurrentSaveGame.Currency.Basic.Balance);
		Assert.Equal(SaveManager<MainData, SaveGame>.SaveResult.Success, manager.SaveData(forceSave: true));
	}

	[Fact]
	public void FacebookSignInWithoutAUserEndsCancelledAndOffersSignInAgain()
	{
		var manager = Launch();
		var queue = new MessageQueue(int.MaxValue);
		var shown = Shown(queue, out var receipt);

		// No Facebook test login is made in this test, so the flow finds no user and ends without
		// authenticating.
		new FacebookSigninFlow(manager.CurrentSaveGame, queue, FacebookSigninFlow.Style.Normal, null).StartFlowAfterUserChoosesToSignIn();
		EngineHost.RunFrames(30);

		Assert.Equal(IdentityProvider.State.NotAuthenticated, IdentityProviderFacebook.Instance.AuthenticationState);
		// The wait dialog is followed by the sign-in dialog being offered again, and the game's
		// identity stays empty.
		Assert.Equal(new[] { "WaitDialog", "SignInDialog" }, shown.Select(m => m.ID));
		Assert.True(string.IsNullOrEmpty(manager.CurrentSaveGame.Identity.ID));
		queue.Clear();
		NotificationCenter.DefaultCenter.RemoveObserver(receipt);
	}

	[Fact]
	public void FacebookSignInOfALoggedInUserLinksTheGame()
	{
		var manager = Launch();
		// The test login carries the ID and name that the flow is expected to copy into the game's
		// identity; it expires a day later.
		FB.TestLogIn("1001", "Test Skater", null, DateTime.Now.AddDays(1));
		try
		{
			new FacebookSigninFlow(manager.CurrentSaveGame, new MessageQueue(int.MaxValue), FacebookSigninFlow.Style.Normal, null)
				.StartFlowAfterUserChoosesToSignIn();
			EngineHost.RunFrames(30);

			Assert.Equal(IdentityProvider.State.Authenticated, IdentityProviderFacebook.Instance.AuthenticationState);
			Assert.Equal("1001", manager.CurrentSaveGame.Identity.ID);
			Assert.Equal("Test Skater", manager.CurrentSaveGame.Identity.IdentityName);
		}
		finally
		{
			// Both the identity provider and the Facebook session are logged out so later tests
			// start signed out.
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}
}
