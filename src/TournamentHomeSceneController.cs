/*
 * Builds the tournament home screen: after logging in to team play and synchronizing tournaments,
 * it sorts them, clones a hidden entry prototype for each one, and scrolls to the first active
 * tournament. DataLoading is raised before the login and lowered when synchronization calls back.
 * Errors from either step are shown but do not stop the list from being built when tournaments
 * arrive.
 */
using Rebar.Sauron.TeamPlay;
using System;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class TournamentHomeSceneController : TournamentSceneController
{
	public const string LoadedNotification = "TournamentHomeSceneLoaded";

	public ScrollRect Scroller;
	public GameObject EntryPrototype;

	protected override string NotificationName
	{
		get { return LoadedNotification; }
	}

	private void Start()
	{
		// The prototype stays hidden and serves only as a template; clones are placed under the
		// same parent.
		EntryPrototype.SetActive(false);

		this.DataLoading++;
		this.SaveGame.TeamPlay.Login(delegate(Error error)
		{
			if(!this) { return; }
		
			if(error != null)
			{
				DisplayTeamPlayError(error, null);
			}
			
			this.SaveGame.TeamPlay.SynchronizeTournaments(delegate(Error syncError, TelratraTournament[] tournaments)
			{
				if(!this) { return; }
				
				if(syncError != null)
				{
					DisplayTeamPlayError(syncError, null);
				}
				
				if(tournaments != null)
				{
					SetTournaments(tournaments);
				}
				
				this.DataLoading--;
			});
		});
	}
	
	private void SetTournaments(TelratraTournament[] tournaments)
	{
		RectTransform firstActiveTournamentTransform = null;

		Array.Sort(tournaments, CompareTournaments);
		foreach(TelratraTournament tournament in tournaments)
		{
			GameObject entryGameObject = GameObject.Instantiate(EntryPrototype);
			entryGameObject.transform.SetParent(EntryPrototype.transform.parent, false);
			entryGameObject.SetActive(true);

			TournamentHomeEntry entry = entryGameObject.GetComponent<TournamentHomeEntry>();
			entry.Tournament = tournament;
			
			if(firstActiveTournamentTransform == null && tournament.State == TournamentState.Active)
			{
				firstActiveTournamentTransform = entry.GetComponent<RectTransform>();
			}
		}

		if(firstActiveTournamentTransform != null)
		{
			ThreadingUtil.Instance.RunLater(() =>
			                                               {
				Scroller.ScrollChildToVisible(firstActiveTournamentTransform, ScrollRectExtensions.ScrollAlignment.Top);

				// Clamp it so we don't scroll too far in, which would show part of the next tournament.
				float scrollableWidth = Scroller.content.rect.width - Scroller.GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.width;
				if (scrollableWidth > 0)
				{
					// Steps back 60 units, expressed as a fraction of the scrollable width: with
					// 600 scrollable, 60 / 600 = 0.1, so position 0.5 becomes 0.4, clamped to 0–1.
					Scroller.horizontalNormalizedPosition = Mathf.Clamp01(Scroller.horizontalNormalizedPosition - 60 / scrollableWidth);
				}
			}, 0.0f);
		}
	}

	/// <summary>
	/// Returns 1 when t1 belongs after t2: a higher RawState comes first, and later end dates come
	/// first. Within a state, active tournaments put unregistered ones first, while other states
	/// put registered ones first. For two active tournaments where only t1 is registered, the
	/// result is 1, so t1 follows t2.
	/// </summary>
	static int CompareTournaments(Rebar.Sauron.TeamPlay.Tournament t1, Rebar.Sauron.TeamPlay.Tournament t2)
	{
		// Sort first by state
		if(t1.RawState < t2.RawState)
		{
			return 1;
		}
		else if(t1.RawState > t2.RawState)
		{
			return -1;
		}
		else
		{
			// Sort active tournaments first by whether or not we're registered
			if(t1.Registered && !t2.Registered)
			{
				return t1.State == TournamentState.Active ? 1 : -1;
			}
			else if(!t1.Registered && t2.Registered)
			{
				return t1.State == TournamentState.Active ? -1 : 1;
			}
			else
			{
				// Sort by time for other states
				if(t1.EndDate < t2.EndDate)
				{
					return 1;
				}
				else if(t1.EndDate > t2.EndDate)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}
	}

	public override void NavigateBack()
	{
		SceneLoadHelper.LoadWithBusyIndicator("MainMenu", "MainMenuLoaded", this.SaveGame, null);
	}
}
