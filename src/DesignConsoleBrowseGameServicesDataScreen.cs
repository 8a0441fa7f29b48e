/*
 * Edits achievement counters and fires simulated game services events for testing. The constructor
 * reads the save's AchievementsData once to build the sliders, and the slider delegates write
 * straight into that data. It also adds one lock button per unlocked achievement id and one unlock
 * button per id from GameAchievements. The simulate buttons post GameQuestsAccepted,
 * GameQuestsCompleted and GameAchievementsEarned notifications on
 * NotificationCenter.DefaultCenter. Each carries an award plus a quest or metadata entry, so
 * observers of those names can be exercised without a real service.
 */
using System.Collections.Generic;
using Rebar.Util;

public class DesignConsoleBrowseGameServicesDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleBrowseGameServicesDataScreen(SaveGame saveGame) : base("Achievements/Quest Data")
    {
        this.SaveGame = saveGame;

        AchievementsData achievements = saveGame.GameData.Achievements;
        // Each slider top is the larger of a floor and 110% of the current value, which leaves
        // headroom: a streak of 20 gives max(10, 22) = 22, and a streak of 3 gives 10.
        AddIntSlider("Fired Period Streak", 0, UnityEngine.Mathf.Max(10, (int)(achievements.FiredPeriodStreak * 1.1)), achievements.FiredPeriodStreak,
            delegate(float newValue) { achievements.FiredPeriodStreak = (int)newValue; });
        AddIntSlider("Checked Defensemen", 0, UnityEngine.Mathf.Max(200, (int)(achievements.CheckedDefensemen * 1.1)), achievements.CheckedDefensemen,
            delegate(float newValue) { achievements.CheckedDefensemen = (int)newValue; });
        AddIntSlider("Five Holes Scored", 0, UnityEngine.Mathf.Max(200, (int)(achievements.FiveHolesScored * 1.1)), achievements.FiveHolesScored,
            delegate(float newValue) { achievements.FiveHolesScored = (int)newValue; });

        AddButton("Reset Achievements", ResetAchievements);

        // Only achievements already unlocked when the screen is built get a lock button; myIndex
        // gives each delegate its own id.
        foreach (int id in saveGame.GameData.Achievements.UnlockedAchievements)
        {
            int myIndex = id;
            AddButton("Lock Cognito Achievement " + myIndex, delegate { this.SaveGame.GameData.Achievements[myIndex] = false; });
        }

        // Reads and writes the static BannerOverlays.AllowBanners rather than save data.
        AddToggle("Banners Allowed", BannerOverlays.AllowBanners, delegate(bool value) { BannerOverlays.AllowBanners = value; });

        AddButton("Simulate Quest Acceptance", delegate
        {
            NotificationCenter.DefaultCenter.PostNotification("GameQuestsAccepted", typeof(GameQuests), new Dictionary<string, object>
            {
                { "award", new GameServicesAward(GameServicesAwardType.PremiumCurrency, 0, 10) },
                { "quest", new QuestEventArgs("Arbitrary Quest", "Pull 100 rabbits out of hats for some reason", null) }
            });
        });

        AddButton("Simulate Quest Completion", delegate
        {
            // Same payload as the acceptance event, except that the last QuestEventArgs argument
            // is an empty string instead of null.
            NotificationCenter.DefaultCenter.PostNotification("GameQuestsCompleted", typeof(GameQuests), new Dictionary<string, object>
            {
                { "award", new GameServicesAward(GameServicesAwardType.PremiumCurrency, 0, 10) },
                { "quest", new QuestEventArgs("Arbitrary Quest", "Pull 100 rabbits out of hats for some reason", string.Empty) }
            });
        });

        AddButton("Simulate Achievements", SimulateAchievements);

        foreach (string achievementID in GameAchievements.GetAchievementIDs())
        {
            string id = achievementID;
            // Unlocking goes through SaveGame.Achievements.UnlockAchievement rather than through
            // the GameData indexer that the lock buttons use.
            AddButton("Unlock Achievement " + id, delegate { this.SaveGame.Achievements.UnlockAchievement(id); });
        }
    }

    private void ResetAchievements()
    {
        // Iterates over a copy of the unlocked ids, so clearing entries through the indexer does
        // not alter the collection being enumerated.
        int[] unlocked = new List<int>(this.SaveGame.GameData.Achievements.UnlockedAchievements).ToArray();
        foreach (int achievement in unlocked)
        {
            this.SaveGame.GameData.Achievements[achievement] = false;
        }
    }

    private void SimulateAchievements()
    {
        // Posts twenty-one achievement events in a row, each with a fixed id, title, description
        // and point value.
        SimulateAchievement("CgkIqPS5554DEAIQDA", "10 Quick", "Played a total of 10 games in one hour", 5);
        SimulateAchievement("CgkIqPS5554DEAIQAw", "Super Quick", "Played a total of 25 games in one hour", 5);
        SimulateAchievement("CgkIqPS5554DEAIQBA", "10 Win Streak", "Won 10 games in a row without a single loss", 5);
        SimulateAchievement("CgkIqPS5554DEAIQBQ", "UNDEFEATED!", "Won every single game in a regular season", 5);
        SimulateAchievement("CgkIqPS5554DEAIQBg", "Western Champion", "Won a Clarence S. Campbell Bowl", 5);
        SimulateAchievement("CgkIqPS5554DEAIQGA", "Eastern Champion", "Won a Prince of Wales Trophy", 5);
        SimulateAchievement("CgkIqPS5554DEAIQBw", "Top Rookie", "Won a Stanley Cup in your rookie season", 5);
        SimulateAchievement("CgkIqPS5554DEAIQCA", "Double Double", "Won Back-to-Back Stanley Cups", 5);
        SimulateAchievement("CgkIqPS5554DEAIQCQ", "The Silver", "Won 25 Stanley Cups", 25);
        SimulateAchievement("CgkIqPS5554DEAIQCg", "The Gold", "Won 50 Stanley Cups", 50);
        SimulateAchievement("CgkIqPS5554DEAIQCw", "The Platinum", "Won 100 Stanley Cups", 100);
        SimulateAchievement("CgkIqPS5554DEAIQDQ", "2.5K", "Got over 2,500 points in a Game", 5);
        SimulateAchievement("CgkIqPS5554DEAIQDg", "10K", "Got over 10,000 points in a Game", 10);
        SimulateAchievement("CgkIqPS5554DEAIQDw", "20K", "Got over 20,000 points in a Game", 20);
        SimulateAchievement("CgkIqPS5554DEAIQEA", "Storied", "Beat another team by 1,000 points", 5);
        SimulateAchievement("CgkIqPS5554DEAIQEQ", "Fabled", "Beat another team by 5,000 points", 10);
        SimulateAchievement("CgkIqPS5554DEAIQEg", "Legen...(wait for it)... dary!", "Beat another team by 10,000 points", 25);
        SimulateAchievement("CgkIqPS5554DEAIQEw", "For Fire Six", "Had a puck on fire for 6 straight periods", 5);
        SimulateAchievement("CgkIqPS5554DEAIQFA", "Two-Four", "Had a puck on fire for 24 straight periods", 10);
        SimulateAchievement("CgkIqPS5554DEAIQFQ", "Rink Rat", "Knocked down the defenseman 100 times", 20);
        SimulateAchievement("CgkIqPS5554DEAIQFg", "Cento 5 Five Holes", "Made a Goal in the 5-hole 100 times", 5);
    }

    private void SimulateAchievement(string achievementID, string achievementTitle, string achievedDescription, int points)
    {
        // The last constructor argument is a fixed 100 for every simulated achievement.
        AchievementMetadata achievement = new AchievementMetadata(achievementID, achievementTitle, achievedDescription, points, 100);

        // The sender is this screen, whereas the quest simulations pass typeof(GameQuests); the
        // award is looked up from GameAchievements by id.
        NotificationCenter.DefaultCenter.PostNotification("GameAchievementsEarned", this, new Dictionary<string, object>
        {
            { "award", GameAchievements.GetAchievementAward(achievementID) },
            { "metadata", achievement }
        });
    }
}
