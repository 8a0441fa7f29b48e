/*
 * Turns the first pending Facebook app request into a tournament invitation dialog, triggered from
 * Start, on each resume, or by a direct call. FetchAppRequests chains asynchronous callbacks: it
 * fetches requests, then either warns about the app version or locked team play, or logs in to the
 * team play server, fetches the invited tournament and offers to open it. Each callback first
 * checks that this component still exists before touching its fields or queueing messages.
 * Answered or unusable requests are deleted, while login and lookup failures leave the request in
 * place, except a tournament-not-found error.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using Rebar.Analytics;
using Rebar.Sauron.TeamPlay;

/// <summary>
/// Responds to Facebook requests to play in tournaments.
/// </summary>
public class FacebookRequestHandler : MonoBehaviour
{
	/// <summary>
	/// Supplies the save game whose team play data decides unlocking, login, and the session used
	/// for the tournament lookup.
	/// </summary>
	public SceneController Controller;
	
	public bool AutoFetchRequestsOnResume;
	public bool AutoFetchRequestsOnStart;
	
	void Start()
	{
		if (AutoFetchRequestsOnStart)
			FetchAppRequests();

		// OnDestroy removes this handler unconditionally, which is harmless when it was never
		// added.
		if (AutoFetchRequestsOnResume)
			Aragog.Instance.OnResume += FetchAppRequests;
	}

	void OnDestroy()
	{
		Aragog.Instance.OnResume -= FetchAppRequests;
	}
	
	/// <summary>
	/// Fetches app requests from Facebook, queueing any not-yet-processed requests up as dialog messages.
	/// </summary>
	public void FetchAppRequests()
	{
		// If there's already a message queue active, don't do anything
		if (MessageQueue.ActiveQueue != null)
			return;
		
		// The callback runs later, so the checks inside repeat conditions that may have changed
		// since the call was made.
		FacebookRequests.GetRequests(requests =>
		{
			if (requests == null)
				return;
			
			// Make sure the object still exists
			if (!this)
				return;
			
			// Check if the active queue has changed
			if (MessageQueue.ActiveQueue != null)
				return;
			
			// Make sure there are results
			if (requests.Count == 0)
				// Leave the method
				return;
			
			// Only the first request is handled; any others are ignored by this call.
			FacebookRequests.Request request = requests[0];
			
			// Check they have the latest version of the app
			if (request.RequestVersion != 0)
			{
				// This branch does not delete the request; the dialog only offers the store, and
				// Yes opens it with no further handling.
				MessageQueue.GameMessages.QueueMessage(
					new DialogMessage("Your friend " + request.From.Name + 
						" has invited you, but you need to update to the latest version before you can accept.",
						"Update", "OK", "Cancel"),
					response =>
					{
						if (response.Result == Dialog.Result.Yes)
						{
							Rebar.Analytics.ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store.OpenStore(null);
						}
					});
			}
			
			// Check they have unlocked team play
			else if (!Controller.SaveGame.GameData.TeamPlay.UnlockedTeamPlay)
			{
				MessageQueue.GameMessages.QueueMessage(
					new DialogMessage("Your friend " + request.From.Name + 
					                  " has invited you to participate in a tournament, but you haven't unlocked tournaments! Play more games first.",
						"Invitation", "OK"));
				// The invitation cannot be accepted yet, so the request is removed after queueing
				// the notice.
				request.Delete();
			}
			
			// Otherwise login and join them!
			else
			{
				// Login must succeed before Session is used for the tournament lookup below.
				Controller.SaveGame.TeamPlay.Login(error =>
				{
					if (!this)
						return;
					
					// Check errors
					if (!Rebar.Sauron.TeamPlay.Error.IsNullOrNoError(error))
					{
						Debug.Log("Error logging in: " + error);
						MessageQueue.GameMessages.QueueMessage(
							new DialogMessage("Error communicating with the tournament server. Try again later.", "Error", "OK"));
						// Returns without deleting, so the request stays in place for a later
						// attempt.
						return;
					}
					
					Controller.SaveGame.TeamPlay.Session.TournamentFactory.Get(request.TournamentID, TeamPlaySession.NoTimeRequirement, null,
						(Response<Tournament> response, Tournament tournament) =>
						{
							if (!this)
								return;
							
							if (tournament == null)
							{
								Debug.Log("No tournament after fetching " + request.TournamentID + ": " + response);
								// Only a not-found error deletes the request; other failures keep
								// it but show the same error message.
								if (response != null && response.Error != null && response.Error.Type == ErrorType.TournamentsNotFound)
									request.Delete();
								MessageQueue.GameMessages.QueueMessage(
									new DialogMessage("Error communicating with the tournament server. Try again later.", "Error", "OK"));
								return;
							}
									
							// Already registered or no longer active: joining is not possible, so
							// the player is told and the request is deleted.
							if (tournament.Registered)
							{
								MessageQueue.GameMessages.QueueMessage(
									new DialogMessage("Your friend " + request.From.Name +
									                  " invited you to participate in a tournament that you're already playing in.",
									                  "Invitation", "OK"));
								request.Delete();
							}
							else if (tournament.State != TournamentState.Active)
							{
								MessageQueue.GameMessages.QueueMessage(
									new DialogMessage("Your friend " + request.From.Name +
									                  " invited you to participate in a tournament, but it has already ended.",
									                  "Invitation", "OK"));
								request.Delete();
							}
							else
							{
								MessageQueue.GameMessages.QueueMessage(
									new DialogMessage("Your friend " + request.From.Name + 
									                  " has invited you to participate in a tournament!", "Invitation", "Go", "Cancel"),
									result =>
									{
										if (result.Result == Dialog.Result.Yes)
										{
											// Players who are not yet registered go through the
											// registration scene first, which is given the prize
											// scene settings to load afterwards; existing players
											// go straight to the prizes for this tournament.
											if (Controller.SaveGame.TeamPlay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
											{

												SceneLoadHelper.LoadWithBusyIndicator("TournamentRegistrationScene", "TournamentRegistrationSceneLoaded", 
													Controller.SaveGame,
													TournamentRegistrationSceneController.Settings("TournamentPrizesScene", "TournamentPrizesSceneLoaded",
													TournamentPrizesSceneController.Settings(tournament)));
											}
											else
											{
												SceneLoadHelper.LoadWithBusyIndicator("TournamentPrizesScene", "TournamentPrizesSceneLoaded", Controller.SaveGame,
													TournamentPrizesSceneController.Settings(tournament));
											}
										}

										// Runs for Go and Cancel alike, so the request is deleted
										// whatever the player chooses.
										request.Delete();
									});
							}
						});
				});
			}
		});
	}
}
