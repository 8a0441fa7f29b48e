/*
 * Shows one tournament's prizes, its entry cost and the player's team, and runs the flow for
 * joining it. LoadScene takes the tournament from the userInfo built by Settings, and Start fills
 * the display from it. The friend-prize section loads in a separate asynchronous call. Each Enter
 * method logs in, checks registration, team and connectivity, and then collects the fee through
 * PayEntryFee. The fee is paid by video, by currency or by a Facebook invitation. The join request
 * runs only after payment. Payment hands back an optional refund action, which is invoked if the
 * join fails.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Facebook.Unity;
using System.Linq;
using Rebar.Util;

public class TournamentPrizesSceneController : TournamentSceneController
{
	public const string LoadedNotification = "TournamentPrizesSceneLoaded";

	private const string AdPointName = "tournamentEntryVideo";
	private const string TournamentKey = "tournament";

	/// <summary>
	/// Used as the charge when a currency is forced that the tournament's fee does not enable. It
	/// is also the premium price shown beside the invite option when no premium fee is set.
	/// </summary>
	private const int DefaultEntryFee = 100;
	private enum EntryFeeOption
	{
		WatchAVideo, Basic, Premium, InviteFriend
	}

	public GameObject FriendJoin; // whole FriendJoin assembly including button and display
	public Text FriendJoinAlternateOptionPremiumCost; // number of gold shields to join with premium

	public GameObject NonFriendJoin; // whole assembly containing button and prices

	public Text TournamentName;

	public Text TournamentCostText;
	public Image CostPremium;
	public Image CostBasic;
	public Image CostWatchAd;

	public Image TeamLogo;
	public Text TeamName;

	public TournamentPrizeDisplayer[] TeamPrizes;
	public TournamentPrizeDisplayer[] TeamMVPPrizes;
	public TournamentPrizeDisplayer[] LeagueMVPPrizes;
	public TournamentPrizeDisplayer[] FriendMVPPrizes;

	public GameObject NotEnoughFriends;
	public GameObject FriendPrizes;

	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	/// <summary>
	/// Builds the userInfo that LoadScene reads. The key must match TournamentKey.
	/// </summary>
	public static Dictionary<string, object> Settings(Tournament tournament)
	{
		return new Dictionary<string, object> { { TournamentKey, tournament }};
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		// The stored value is read as a TelratraTournament with a null fallback. A null Tournament
		// makes Start show the "- NO TOURNAMENT -" placeholders.
		this.Tournament = userInfo.Get(TournamentKey, (TelratraTournament) null);
	}

	public TelratraTournament Tournament { get; private set; }

	private void Start()
	{	
		if (Tournament == null)
		{
			TournamentName.text = "- NO TOURNAMENT -";

			foreach (var prizeDisplayer in TeamPrizes)
			{
				prizeDisplayer.DisplayPrize(null);
			}

			foreach (var prizeDisplayer in TeamMVPPrizes)
			{
				prizeDisplayer.DisplayPrize(null);
			}

			foreach (var prizeDisplayer in LeagueMVPPrizes)
			{
				prizeDisplayer.DisplayPrize(null);
			}

			NotEnoughFriends.SetActive(false);
			FriendPrizes.SetActive(false);
		} else
		{
			TournamentName.text = Tournament.Name;

			DisplayPrizes(TeamPrizes, Tournament.TeamPrizes);
			DisplayPrizes(TeamMVPPrizes, Tournament.TeamMVPPrizes);
			DisplayPrizes(LeagueMVPPrizes, Tournament.LeagueMVPPrizes);

			// Starts the asynchronous friend-prize lookup; its sections stay hidden until the
			// response arrives.
			UpdateFriendsDisplay();

			var entryFee = Tournament.EntryFee;

			// Every cost element is hidden first so that at most one cost indicator ends up
			// visible.
			CostPremium.gameObject.SetActive(false);
			CostBasic.gameObject.SetActive(false);
			CostWatchAd.gameObject.SetActive(false);
			TournamentCostText.gameObject.SetActive(false);

			int entryFeeAmount = 0;

			FriendJoin.SetActive(false);
			NonFriendJoin.SetActive(false);

			// The invite option takes precedence over the other entry methods. The alternative
			// premium price is formatted with group separators, so 1500 shows as "1,500" in an
			// English culture.
			if (entryFee.CanEnterByInvitingFriend)
			{
				FriendJoin.SetActive(true);

				int premiumEntryFee;
				if (entryFee.CanEnterUsingPremiumCurrency)
				{
					premiumEntryFee = (int) entryFee.PremiumCurrencyFee;
				} else
				{
					premiumEntryFee = DefaultEntryFee;
				}
				FriendJoinAlternateOptionPremiumCost.text = premiumEntryFee.ToString("N0");
			} else
			{
				NonFriendJoin.SetActive(true);

				// The options are tried in order: video, then basic currency, then premium. The
				// video branch leaves entryFeeAmount at 0, so the "WATCH" label is not overwritten
				// below.
				if (entryFee.CanEnterByWatchingVideo)
				{
					CostWatchAd.gameObject.SetActive(true);
					TournamentCostText.gameObject.SetActive(true);
					TournamentCostText.text = "WATCH";
				} else if (entryFee.CanEnterUsingBasicCurrency)
				{
					CostBasic.gameObject.SetActive(true);
					TournamentCostText.gameObject.SetActive(true);
					entryFeeAmount = (int) entryFee.BasicCurrencyFee;
				} else if (entryFee.CanEnterUsingPremiumCurrency)
				{
					CostPremium.gameObject.SetActive(true);
					TournamentCostText.gameObject.SetActive(true);
					entryFeeAmount = (int) entryFee.PremiumCurrencyFee;
				}

				if (entryFeeAmount > 0)
				{
					TournamentCostText.text = entryFeeAmount.ToString("N0");
				}
			}
		}

		// The team section is filled whether or not a tournament was loaded.
		Team team = Team.GetTeam(SaveGame.GameData.PlayerTeamIdentifier);
		if (team != null)
		{
			TeamName.text = team.Name;
			TeamLogo.sprite = TeamLogos.UILogos[team.Identifier];
		} else
		{
			TeamName.text = "- NO TEAM -";
			TeamLogo.sprite = null;
		}
	}

	/// <summary>
	/// Pairs displayers with prizes by index and clears any leftover displayers with null. With 3
	/// displayers and 2 prizes, slots 0 and 1 show prizes and slot 2 is cleared. Prizes beyond the
	/// number of displayers are not shown.
	/// </summary>
	private void DisplayPrizes(TournamentPrizeDisplayer[] displayers, TeamPlayPrizeGroup[] prizes)
	{
		var numberToDisplay = Mathf.Min(prizes.Length, displayers.Length);
		for (var i = 0; i < numberToDisplay; i++)
		{
			displayers[i].DisplayPrize(prizes[i]);
		}

		for (var i = numberToDisplay; i < displayers.Length; i++)
		{
			displayers[i].DisplayPrize(null);
		}
	}
	
	public override void NavigateBack()
	{
		SceneLoadHelper.LoadWithBusyIndicator("TournamentHomeScene", "TournamentHomeSceneLoaded", SaveGame, null);
	}

	/// <summary>
	/// With no explicit option, PayEntryFee picks the method from the tournament's fee settings.
	/// </summary>
	public void EnterTournament()
	{
		EnterTournament(null);
	}

	public void EnterTournamentByPayingPremium()
	{
		EnterTournament(EntryFeeOption.Premium);
	}

	public void EnterTournamentByInvitingAFriend()
	{
		EnterTournament(EntryFeeOption.InviteFriend);
	}

	private void EnterTournament(EntryFeeOption? explicitEntryFeeType)
	{
		if (Tournament == null)
		{
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("You can't join this tournament because it doesn't exist.", "Existential Error", "OK"));
			return;
		}

		SaveGame.TeamPlay.Login((error) => 
			{
				// Unity reports a destroyed component as equal to null. This makes the callback
				// stop if the scene was unloaded while the login was pending.
				if (this == null)
				{
					return;
				}

				// The login error itself is not examined here. Any state other than ExistingPlayer
				// shows the dialog, and the player is sent to the registration scene once it is
				// dismissed.
				if (SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
				{
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("You aren't registered yet. You need to register now.", "Registration", "OK"), 
					(MessageQueue.MessageResult result) => 
					{
						GotoRegistrationScene();
					});
					return;
				}

				if (SaveGame.GameData.PlayerTeamIdentifier == -1)
				{
					MessageQueue.GameMessages.QueueMessage(new DialogMessage("You need to select a team before you can register for a tournament.", "Team", "OK"));
					return;
				}

				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					MessageQueue.GameMessages.QueueMessage(new DialogMessage(
						"You need to be connected to the internet in order to join a tournament.", "No Connection", "OK"));
					return;
				}

				// The callback's argument is a refund action for currency payments, or null for
				// video and invitation entries.
				PayEntryFee(explicitEntryFeeType, (System.Action refundPayment) =>
				{
					if (this == null)
					{
						return;
					}

					ulong clanID = TeamFactory.TelratraTeamIdentifierToClanID(SaveGame.GameData.PlayerTeamIdentifier);

					Debug.Log("Joining Team " + clanID);
					var joiningMessage = new ScenePrefabDialogMessage("WaitDialog", (loadedObject) =>
					{
						var dialog = loadedObject.GetComponent<WaitDialog>();
						dialog.CancelButtonVisible = false;
						dialog.TitleText = "Tournaments";
						dialog.Message = "Joining Team...";
					}, false);
					MessageQueue.GameMessages.QueueMessage(joiningMessage);
					Tournament.Join(SaveGame.TeamPlay.TeamFactory.GetCached(clanID), (response, joinedTournament) =>
						{
							// The wait dialog is removed before the destroyed-object check so it
							// never stays up.
							MessageQueue.GameMessages.Remove(joiningMessage, Dialog.Result.Dismissed);

							if (this == null)
							{
								return;
							}

							if (joinedTournament == null)
							{
								DisplayTeamPlayError(response, "The tournament can't be joined right now. Try again later.");

								// A failed join returns the currency just spent. Free entries pass
								// null and get nothing back.
								if (refundPayment != null)
								{
									refundPayment();
								}
							} else
							{
								SaveGame.TeamPlay.JoinTournament(joinedTournament, clanID);

								AnalyticsEvents.TelratraTeamPlaySeasonJoined(clanID.ToString());

								if (this)
								{
									SceneLoadHelper.LoadWithBusyIndicator("TournamentStandingsScene", "TournamentStandingsSceneLoaded", SaveGame, TournamentStandingsSceneController.Settings(Tournament));
								}
							}
						});
				});
			});
	}

	/// <summary>
	/// Routes the fee to the handler for an explicit option. With no option, it uses video if the
	/// tournament allows it and currency otherwise. onPaymentReceived is called only when the
	/// payment actually happens.
	/// </summary>
	private void PayEntryFee(EntryFeeOption? explicitEntryFeeType, System.Action<System.Action> onPaymentReceived)
	{
		if (explicitEntryFeeType != null)
		{
			switch (explicitEntryFeeType.Value)
			{
			case EntryFeeOption.InviteFriend:
				// The invitation counts as payment only once a verified invitation completes. No
				// refund is possible, so null is passed.
				InviteFriends(() =>
					{
						onPaymentReceived(null);
					});
				break;
			case EntryFeeOption.Basic:
			case EntryFeeOption.Premium:
				// The explicit option is passed on so this currency is charged even when the other
				// one is also enabled.
				PayMoneyToEnterTournament(onPaymentReceived, explicitEntryFeeType);
				break;
			case EntryFeeOption.WatchAVideo:
				WatchVideoToEnterTournament(onPaymentReceived);
				break;
			}
		} else
		{
			var entryFee = Tournament.EntryFee;

			if (entryFee.CanEnterByWatchingVideo)
			{
				WatchVideoToEnterTournament(onPaymentReceived);
			} else
			{
				PayMoneyToEnterTournament(onPaymentReceived);
			}
		}
	}

	/// <summary>
	/// Plays a rewarded video. A completed video counts as payment with no refund. If no video is
	/// available, the player is offered the currency fee instead. Any other result queues nothing
	/// and never calls onPaymentReceived.
	/// </summary>
	private void WatchVideoToEnterTournament(System.Action<System.Action> onPaymentReceived)
	{
		var fee = Tournament.EntryFee;

		new IncentivizedVideoLoader(SaveGame, AdPointName, (result) => 
			{
				var completed = result == IncentivizedAdResult.Completed;
				if (completed)
				{
					onPaymentReceived(null);
				} else if (result == IncentivizedAdResult.ContentUnavailable)
				{
					// give them an option to spend money instead
					string currencyAskString = null;
					if (fee.CanEnterUsingBasicCurrency)
					{
						// For a basic fee of 50, the prompt reads "pay 50 silver pucks".
						currencyAskString = fee.BasicCurrencyFee + " silver pucks";
					} else if (fee.CanEnterUsingPremiumCurrency)
					{
						currencyAskString = fee.PremiumCurrencyFee + " gold shields";
					}

					if (currencyAskString != null)
					{
						MessageQueue.GameMessages.QueueMessage(new DialogMessage("A video is not available at this time. Would you like to pay " + currencyAskString + " to enter the tournament instead?", "Entry Fee", "Yes", "No"),
							(MessageQueue.MessageResult dialogResult) => 
							{
								if (dialogResult.Result == Dialog.Result.Yes)
								{
									// Called without an explicit option, so it uses the same
									// basic-before-premium choice that built the prompt.
									PayMoneyToEnterTournament(onPaymentReceived);
								}
							});
					} else
					{
						MessageQueue.GameMessages.QueueMessage(new DialogMessage("A video is not available at this time. Please try again later.", "Video Unavailable", "OK"));
					}
				}
			});
	}

	// explicitEntryFeeType can be used to force a currency, even if the other one is available
	private void PayMoneyToEnterTournament(System.Action<System.Action> onPaymentReceived, EntryFeeOption? explicitEntryFeeType = null)
	{
		// Example: forcing Premium on a tournament with no premium fee charges DefaultEntryFee,
		// that is 100 of the premium currency. Without a forced option, basic is used before
		// premium.
		var fee = Tournament.EntryFee;

		Currency currency = null;
		int amount = 0;

		if (explicitEntryFeeType != null)
		{
			if (explicitEntryFeeType.Value == EntryFeeOption.Basic)
			{
				currency = SaveGame.Currency.Basic;
				amount = fee.CanEnterUsingBasicCurrency ? (int) fee.BasicCurrencyFee : DefaultEntryFee;
			} else if (explicitEntryFeeType.Value == EntryFeeOption.Premium)
			{
				currency = SaveGame.Currency.Premium;
				amount = fee.CanEnterUsingPremiumCurrency ? (int) fee.PremiumCurrencyFee : DefaultEntryFee;
			}
		}

		if (currency == null)
		{
			if (fee.CanEnterUsingBasicCurrency)
			{
				currency = SaveGame.Currency.Basic;
				amount = (int) fee.BasicCurrencyFee;
			} else if (fee.CanEnterUsingPremiumCurrency)
			{
				currency = SaveGame.Currency.Premium;
				amount = (int) fee.PremiumCurrencyFee;
			}
		}

		// Neither currency is enabled and nothing was forced, so the entry cannot be paid.
		if (currency == null)
		{
			MessageQueue.GameMessages.QueueMessage(
				new DialogMessage("It is not possible to enter this tournament", "Error", "OK"));
			return;
		}

		var sufficientCurrency = false;
		// Spend is attempted only when the balance covers the amount. If Spend also reports
		// failure, the purchase-error path runs. The shortfall is amount minus balance, so a 100
		// fee with a balance of 30 reports 70.
		if (currency.Balance >= amount)
		{
			sufficientCurrency = currency.Spend(amount, good: -1, goodQuantity: 1, saveGame: SaveGame, source: "Tournament Entry Screen");
		}

		if (sufficientCurrency == false)
		{
			var error = new PurchaseResultError(currency.CurrencyType, amount - currency.Balance, "Tournament Entry Screen");
			error.HandlePurchaseResult(SaveGame);
		} else
		{
			// The refund action awards the same currency and amount that were spent.
			onPaymentReceived(() =>
				{
					currency.AwardInGame(amount);
				});
		}
	}

	/// <summary>
	/// With no success callback, a completed invitation does not lead on to joining.
	/// </summary>
	public void InviteFriends()
	{
		InviteFriends(null);
	}

	public void InviteFriends(System.Action onSuccess)
	{
		// Facebook permissions are requested first, if needed. The invitation runs only after they
		// are granted.
		FacebookSigninDialogManager.AskForPermissionsIfNecessary(SaveGame, MessageQueue.GameMessages, FacebookFriendsList.RequiredPermissions,
			() => 
			{
				Tournament.InviteUsingFacebook((result) => 
					{
						if (onSuccess != null && VerifySuccessfulFacebookInvitation(result))
						{
							onSuccess();
						}
					});
			});
	}

	private bool VerifySuccessfulFacebookInvitation(IAppRequestResult result)
	{
		// An invitation counts as successful only if it was not cancelled and it lists at least
		// one non-empty recipient.
		return !result.Cancelled && result.To != null && result.To.Any(e => !string.IsNullOrEmpty(e));
	}

	private void UpdateFriendsDisplay()
	{
		NotEnoughFriends.SetActive(false);
		FriendPrizes.SetActive(false);

		// DataLoading is decremented only if the scene still exists when the response arrives.
		DataLoading++;
		Tournament.GetFriendScores((response, tournament, scores) =>
			{
				if (this == null)
				{
					return;
				}

				DataLoading--;

				if (tournament == null)
				{
					DisplayTeamPlayError(response, "Couldn't find your friends");
					return;
				}

				// The tournament picks the friend-prize group for the number of registered
				// friends. A null group means too few friends, so the "not enough friends" section
				// is shown instead.
				var friendGroup = ((TelratraTournament)tournament).GetFriendPrizesForFriendCount(tournament.NumberOfFriendsRegistered);

				if (friendGroup == null)
				{
					NotEnoughFriends.SetActive(true);
				} else
				{
					FriendPrizes.SetActive(true);

					DisplayPrizes(FriendMVPPrizes, friendGroup.Prizes);
				}
			});
	}

	/// <summary>
	/// Passes this scene and the same tournament as the return target. Once registration is done,
	/// NavigateBack in the registration scene reopens these prizes.
	/// </summary>
	public void GotoRegistrationScene()
	{
		SceneLoadHelper.LoadWithBusyIndicator("TournamentRegistrationScene", "TournamentRegistrationSceneLoaded", SaveGame,
			TournamentRegistrationSceneController.Settings("TournamentPrizesScene", LoadedNotification, TournamentPrizesSceneController.Settings(Tournament)));
	}
}
