/*
 * Scene controller for the locker room. On Awake it loads team logos for the character editor,
 * connects the skill displays to the save game and shows season number and progress, refreshing
 * that display whenever the editor reports a team change. Start scrolls the page in and reports
 * the level load. Both exits close open text fields, save the chosen team and report it to
 * analytics if it differs from the team at scene entry. They then update the team-play profile
 * when registered and load the main menu, the ladder, or, before the tutorial has been played, a
 * tutorial game.
 */
using System.Collections.Generic;
using Rebar.Ui;
using UnityEngine.SceneManagement;
using Rebar.Util;
using UnityEngine;

public class LockerRoomController : SceneController
{
    public const string LockerRoomSceneLoadedNotification = "LockerRoomSceneLoaded";

    public LockerRoomCharacterEditor CharacterEditor;
    public InventoryCountDisplayer AvailableSkillPointDisplayer;
    public SkillBar[] Skills;
    public TextBox SeasonNumber;
    public TextBox SeasonProgress;
    public ProgressBar SeasonProgressBar;
    public ScrollController scrollController;

    private TeamLogos logos;
    /// <summary>
    /// Team at scene entry, compared on exit to decide whether a team-change analytics event is
    /// sent.
    /// </summary>
    private int previousSelectedTeam;

	TutorialGame tutorialGame;

    protected override string NotificationName
    {
        get { return LockerRoomSceneLoadedNotification; }
    }

    protected override void Awake()
    {
        base.Awake();

        MenuMusic.Instance.MenuSituation = MenuMusic.Situation.Menu;        

        previousSelectedTeam = SaveGame.GameData.PlayerTeamIdentifier;

        // The logos prefab is instantiated, its TeamLogos handed to the editor, and the instance's
        // game object destroyed; the editor reads Logos in its Start.
        PrefabLoader.Load("CommonTeamResources", (obj) => {
            obj = Object.Instantiate(obj);
            logos = obj.GetComponent<TeamLogos>();
            CharacterEditor.Logos = logos;
            Destroy(logos.gameObject);
        });

        AvailableSkillPointDisplayer.SaveGame = SaveGame;
        AvailableSkillPointDisplayer.InventoryItemID = SkillManager.SkillPointInventoryID;

        foreach (var skill in Skills)
        {
            skill.SaveGame = SaveGame;
        }

        // Sender filter: only team changes from this scene's editor refresh the season display.
        NotificationCenter.DefaultCenter.AddObserver(TeamChanged, LockerRoomCharacterEditor.TeamChangedNotification, CharacterEditor);

        UpdateSeasonData();
        CheckIfSelectedTeamIsTeamPlay();
    }

    private void TeamChanged(Notification note)
    {
        UpdateSeasonData();
        CheckIfSelectedTeamIsTeamPlay();
    }

    private void CheckIfSelectedTeamIsTeamPlay()
    {
    }

    private void UpdateSeasonData()
    {
        // The season number is shown one-based. Progress is a fraction, so 0.375 shows as "37%"
        // because the int cast truncates.
        SeasonNumber.Text = (SaveGame.GameData.Season.SeasonNumber + 1).ToString();
        SeasonProgress.Text = string.Format("{0}%", (int)(SaveGame.GameData.Season.Progress * 100));
        SeasonProgressBar.Progress = SaveGame.GameData.Season.Progress;
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void Start()
    {
        IntroScrollAnimation();

        AnalyticsEvents.TelratraLevelLoaded("LockerRoom");
    }

    private void IntroScrollAnimation()
    {
        // Jumps without animation to page 8, then animates back to page 0, giving a scroll-in on
        // entry.
        scrollController.SetTargetPageY(8, animate: false);
        scrollController.SetTargetPageY(0, animate: true);
    }

    public void GotoLadderScene()
    {
        // Any open text field is closed before the team is read and saved.
        CancelEditTexts();

        if (previousSelectedTeam != CharacterEditor.TeamIdentifier)
        {
            AnalyticsEvents.TelratraTeamSelected(CharacterEditor.TeamIdentifier, previousSelectedTeam);
        }

        SaveGame.GameData.SetPlayerTeamIdentifier(CharacterEditor.TeamIdentifier);
        AnalyticsVariables.SetCareer_teamBecauseGameplay(CharacterEditor.TeamIdentifier);

        if (SaveGame.TeamPlay.RegisteredForTeamPlay)
        {
            SaveGame.TeamPlay.UpdateProfileIfNecessary(null, false);
        }

		if (SaveGame.PreferencesData.PlayedTutorial)
		{
			SceneLoadHelper.LoadWithBusyIndicator("LadderScene", "LadderSceneLoaded", SaveGame, null);
		}
		else
		{
			// Before the tutorial has been played, the locker room leads into a tutorial game. Its
			// instance and logos are passed to the game scene as load parameters.
			tutorialGame = new TutorialGame (SaveGame);
			var parameters = new Dictionary<string, object> ();
			parameters ["GameInstance"] = tutorialGame;
			parameters ["PlayerLogo"] = logos.UILogos [SaveGame.GameData.PlayerTeamIdentifier];
			parameters ["OpponentLogo"] = logos.UILogos [SaveGame.GameData.PlayerTeamIdentifier];
			SceneLoadHelper.LoadWithBusyIndicator ("GameScene", "GameSceneLoaded", SaveGame, parameters);
		}
	}

    public void GotoMainMenu()
    {
        CancelEditTexts();

        if (previousSelectedTeam != CharacterEditor.TeamIdentifier)
        {
            AnalyticsEvents.TelratraTeamSelected(CharacterEditor.TeamIdentifier, previousSelectedTeam);
        }

        if (SaveGame.TeamPlay.RegisteredForTeamPlay)
        {
            SaveGame.TeamPlay.UpdateProfileIfNecessary(null, false);
        }

        SaveGame.GameData.SetPlayerTeamIdentifier(CharacterEditor.TeamIdentifier);
        AnalyticsVariables.SetCareer_teamBecauseGameplay(CharacterEditor.TeamIdentifier);

        // The load callback is registered before LoadScene is called.
        SceneLoadHelper.RunOnLoad("MainMenuLoaded", SaveGame, null);
        SceneManager.LoadScene("MainMenu");
    }

    private void CancelEditTexts()
    {
        // Unity's bool conversion makes this false for a missing or destroyed field.
        if (EditText.CurrentEditText && EditText.CurrentEditText.IsEditing())
        {
            EditText.CurrentEditText.ToggleEdit();
        }
    }

    /// <summary>
    /// Back navigation behaves like the main menu button.
    /// </summary>
    public override void NavigateBack()
    {
        GotoMainMenu();
    }
}
