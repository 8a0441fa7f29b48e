/*
 * Defines a fixed catalog of analytics event schemas, each paired with one static method that logs
 * it. Each private static EventMetadata field holds a numeric event ID, a display name, and two
 * parallel arrays: parameter names, and type labels such as "String", "int" or "long". Each public
 * method takes the same values in the same order. It hands its field and those values to LogEventI
 * on whatever Analytics.GetAnalytics() returns at call time. Fields and methods are linked only by
 * position, so the compiler cannot catch a reordered or retyped argument.
 */
using Rebar.Analytics;

/// <summary>
/// Every member is static and nothing here holds per-instance data. All event IDs in this class are
/// distinct: 1 through 282 with gaps. A new schema needs a number not already used here; otherwise
/// two fields would carry the same ID.
/// </summary>
public class AnalyticsEvents {

    /// <summary>
    /// EventMetadata takes, in order, the event ID, the display name, the parameter names and their
    /// type labels. Entry i of the type array describes entry i of the name array. Here
    /// "adDisplayType" is "String" and "adTypeName" is "String". Both arrays must have the same
    /// length as the values the matching method passes.
    /// </summary>
    private static EventMetadata AdRequestedMetadata =
        new EventMetadata(1,
                          "Ad Requested",
                          new [] { "adDisplayType", "adTypeName" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same two-string layout as ID 1, differing only in ID and name. Calling AdFilled where
    /// AdRequested was meant compiles cleanly and records the event under the other ID.
    /// </summary>
    private static EventMetadata AdFilledMetadata =
        new EventMetadata(2,
                          "Ad Filled",
                          new [] { "adDisplayType", "adTypeName" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Extends the ID 2 layout with a third string, "error", in the last position. The first two
    /// positions keep the same order as IDs 1 and 2.
    /// </summary>
    private static EventMetadata AdNotFilledMetadata =
        new EventMetadata(3,
                          "Ad Not Filled",
                          new [] { "adDisplayType", "adTypeName", "error" },
                          new [] { "String", "String", "String" }
                         );

    /// <summary>
    /// adTypeName comes first and adDisplayType second, the reverse of IDs 1–3. Both are strings,
    /// so a caller reusing arguments from AdRequested must swap them; the compiler will not notice
    /// if they don't.
    /// </summary>
    private static EventMetadata AdDisplayedMetadata =
        new EventMetadata(4,
                          "Ad Displayed",
                          new [] { "adTypeName", "adDisplayType", "publishedAdConfigID", "adPointName" },
                          new [] { "String", "String", "int", "String" }
                         );

    /// <summary>
    /// Identical name and type layout to ID 4 and ID 281. The three events differ only by which ID
    /// and name are logged.
    /// </summary>
    private static EventMetadata AdClickedMetadata =
        new EventMetadata(5,
                          "Ad Clicked",
                          new [] { "adTypeName", "adDisplayType", "publishedAdConfigID", "adPointName" },
                          new [] { "String", "String", "int", "String" }
                         );

    /// <summary>
    /// Single-string schema. The same "source" name also appears in ID 224 and at position 2 of IDs
    /// 211, 216 and 237.
    /// </summary>
    private static EventMetadata InboxOpenedMetadata =
        new EventMetadata(6,
                          "Inbox Opened",
                          new [] { "source" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Three strings logged as given, with no transformation in this class. "key" is the only
    /// position shared with ID 12, which logs the start of the same flow with that value alone.
    /// </summary>
    private static EventMetadata InAppPurchaseCompletedMetadata =
        new EventMetadata(8,
                          "In App Purchase Completed",
                          new [] { "key", "transaction", "receipt" },
                          new [] { "String", "String", "String" }
                         );

    /// <summary>
    /// Three string positions in a fixed order: first choice, second choice, then mail result.
    /// Passing them out of order still compiles because all three are strings.
    /// </summary>
    private static EventMetadata RatePromptCompletedMetadata =
        new EventMetadata(9,
                          "Rate Prompt Completed",
                          new [] { "firstPromptChoice", "secondPromptChoice", "mailResult" },
                          new [] { "String", "String", "String" }
                         );

    /// <summary>
    /// fromScene precedes sceneName. With both typed String, a swapped call logs the destination as
    /// the origin without any error.
    /// </summary>
    private static EventMetadata SceneShownMetadata =
        new EventMetadata(10,
                          "Scene Shown",
                          new [] { "fromScene", "sceneName" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Holds only "key", the value that ID 8 also records first. Matching the two events by key
    /// depends on callers passing the same string to both.
    /// </summary>
    private static EventMetadata InAppPurchaseStartedMetadata =
        new EventMetadata(12,
                          "In App Purchase Started",
                          new [] { "key" },
                          new [] { "String" }
                         );

    /// <summary>
    /// "identifier" is typed "int" here, while IDs 221, 225, 229 and 230 declare an "identifier" of
    /// type "String". A same-named field does not imply the same type across events.
    /// </summary>
    private static EventMetadata InboxMessageClickedMetadata =
        new EventMetadata(30,
                          "Inbox Message Clicked",
                          new [] { "identifier" },
                          new [] { "int" }
                         );

    /// <summary>
    /// Uses "adPoint" and "adName" rather than the "adPointName" and "adTypeName" names of IDs 4, 5
    /// and 281. This schema has only two strings and no config ID.
    /// </summary>
    private static EventMetadata ConcreteAdDisplayedMetadata =
        new EventMetadata(31,
                          "Concrete Ad Displayed",
                          new [] { "adPoint", "adName" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same first two positions as ID 31, plus a trailing "action" string. A caller moving from
    /// ConcreteAdDisplayed to ConcreteAdClicked only appends a value.
    /// </summary>
    private static EventMetadata ConcreteAdClickedMetadata =
        new EventMetadata(32,
                          "Concrete Ad Clicked",
                          new [] { "adPoint", "adName", "action" },
                          new [] { "String", "String", "String" }
                         );

    /// <summary>
    /// Order is name, previousValue, then value: the old value comes before the new one. ID 221
    /// uses the opposite order, value then previousValue.
    /// </summary>
    private static EventMetadata SettingChangedMetadata =
        new EventMetadata(136,
                          "Setting Changed",
                          new [] { "name", "previousValue", "value" },
                          new [] { "String", "String", "String" }
                         );

    /// <summary>
    /// One of two schemas in this class that declare a "long", the other being ID 216 at position
    /// 14. The matching method's parameter is typed long to suit.
    /// </summary>
    private static EventMetadata EventTestedMetadata =
        new EventMetadata(201,
                          "Event Tested",
                          new [] { "smallnumber", "bignumber", "venuename" },
                          new [] { "int", "long", "String" }
                         );

    /// <summary>
    /// The only "String" is "source", at position 3; the other five are ints. currencyTypePaid and
    /// currencyAmountPaid sit next to each other and share a type, so a swap compiles.
    /// </summary>
    private static EventMetadata StoreItemPurchasedMetadata =
        new EventMetadata(211,
                          "Store Item Purchased",
                          new [] { "itemID", "itemType", "source", "currencyTypePaid", "currencyAmountPaid", "precedingIAP" },
                          new [] { "int", "int", "String", "int", "int", "int" }
                         );

    /// <summary>
    /// All seven positions are ints, so the compiler cannot catch any reordering of arguments.
    /// goodType precedes goodID here, as in IDs 213 and 214.
    /// </summary>
    private static EventMetadata VirtualGoodAcquiredMetadata =
        new EventMetadata(212,
                          "Virtual Good Acquired",
                          new [] { "goodType", "goodID", "totalAcquired", "quantity", "storeItemID", "storeItemType", "actionID" },
                          new [] { "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Four ints. totalUsed comes before quantity, mirroring totalAcquired before quantity in ID
    /// 212.
    /// </summary>
    private static EventMetadata VirtualGoodUsedMetadata =
        new EventMetadata(213,
                          "Virtual Good Used",
                          new [] { "goodType", "goodID", "totalUsed", "quantity" },
                          new [] { "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Carries both running totals, acquired then used, followed by an int "reason". It has no
    /// quantity field, unlike IDs 212 and 213.
    /// </summary>
    private static EventMetadata VirtualGoodUpdatedMetadata =
        new EventMetadata(214,
                          "Virtual Good Updated",
                          new [] { "goodType", "goodID", "totalAcquired", "totalUsed", "reason" },
                          new [] { "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Eight ints. season, series and game appear in that order, as in most of the game-context
    /// schemas below. precedingIAP is last, as in ID 211.
    /// </summary>
    private static EventMetadata TelratraMulliganTakenMetadata =
        new EventMetadata(215,
                          "Telratra Mulligan Taken",
                          new [] { "price", "currencyType", "confirmDialogCount", "mulliganCount", "season", "series", "game", "precedingIAP" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// 15 positions. Position 2 is "String" and position 14, previousIAPTime, is "long"; all others
    /// are ints. consecutiveLosses precedes consecutiveWins here, the reverse of ID 219.
    /// </summary>
    private static EventMetadata TelratraInAppPurchaseCompletedMetadata =
        new EventMetadata(216,
                          "Telratra In App Purchase Completed",
                          new [] { "identifier", "source", "price", "playerLevel", "season", "series", "game", "consecutiveLosses", "consecutiveWins", "premiumBalance", "basicBalance", "purchaseCount", "previousIAPIdentifier", "previousIAPTime", "sessionCount" },
                          new [] { "int", "String", "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "long", "int" }
                         );

    /// <summary>
    /// Eleven ints, with the same context block as ID 216: playerLevel, season, series, game,
    /// consecutiveLosses, consecutiveWins, premiumBalance, basicBalance. It ends with offerCount
    /// and sessionCount.
    /// </summary>
    private static EventMetadata TelratraOfferCompletedMetadata =
        new EventMetadata(217,
                          "Telratra Offer Completed",
                          new [] { "amountEarned", "playerLevel", "season", "series", "game", "consecutiveLosses", "consecutiveWins", "premiumBalance", "basicBalance", "offerCount", "sessionCount" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Eight ints. premiumBalance precedes basicBalance, as in IDs 216 and 217. storeItem is last
    /// and typed int, not a string key.
    /// </summary>
    private static EventMetadata TelratraCurrencyWasInsufficientMetadata =
        new EventMetadata(218,
                          "Telratra Currency Was Insufficient",
                          new [] { "currencyType", "playerLevel", "season", "series", "game", "premiumBalance", "basicBalance", "storeItem" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Nine ints, with consecutiveWins before consecutiveLosses. IDs 216, 217 and 236 use the
    /// opposite order, so argument lists cannot be copied between them without swapping.
    /// </summary>
    private static EventMetadata TelratraGameFinishedMetadata =
        new EventMetadata(219,
                          "Telratra Game Finished",
                          new [] { "outcome", "playerScore", "opponentScore", "season", "series", "game", "forfeit", "consecutiveWins", "consecutiveLosses" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// 13 positions: twelve ints, then "voiceOverComment" as the only string. The four "previous"
    /// values come before the current scores.
    /// </summary>
    private static EventMetadata TelratraPeriodStartMetadata =
        new EventMetadata(220,
                          "Telratra Period Start",
                          new [] { "previousOutcome", "previousPlayerScore", "previousOpponentScore", "previousLongestStreak", "playerScore", "opponentScore", "stickIdentifier", "puckIdentifier", "season", "series", "game", "period", "voiceOverComment" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "int", "String" }
                         );

    /// <summary>
    /// value comes before previousValue. A new record of 12 replacing 9 is logged as (identifier,
    /// 12, 9).
    /// </summary>
    private static EventMetadata RecordSetMetadata =
        new EventMetadata(221,
                          "Record Set",
                          new [] { "identifier", "value", "previousValue" },
                          new [] { "String", "int", "int" }
                         );

    /// <summary>
    /// The new team comes first and the previous team second, both ints.
    /// </summary>
    private static EventMetadata TelratraTeamSelectedMetadata =
        new EventMetadata(222,
                          "Telratra Team Selected",
                          new [] { "team", "previousTeam" },
                          new [] { "int", "int" }
                         );

    /// <summary>
    /// A string step name followed by an int failure count.
    /// </summary>
    private static EventMetadata TelratraTutorialStepCompletedMetadata =
        new EventMetadata(223,
                          "Telratra Tutorial Step Completed",
                          new [] { "stepName", "failureCount" },
                          new [] { "String", "int" }
                         );

    /// <summary>
    /// Single string "source", the same one-position layout as ID 6.
    /// </summary>
    private static EventMetadata StoreNavigatedMetadata =
        new EventMetadata(224,
                          "Store Navigated",
                          new [] { "source" },
                          new [] { "String" }
                         );

    /// <summary>
    /// playerLevel comes last here, after season, series and game. IDs 216, 217 and 218 place
    /// playerLevel before season.
    /// </summary>
    private static EventMetadata TelratraAchievementCompletedMetadata =
        new EventMetadata(225,
                          "Telratra Achievement Completed",
                          new [] { "identifier", "season", "series", "game", "playerLevel" },
                          new [] { "String", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// One-string schema with ID 229; ID 230 has the identical layout, so only the chosen ID
    /// separates the two.
    /// </summary>
    private static EventMetadata FacebookAuthenticationChangedMetadata =
        new EventMetadata(229,
                          "Facebook Authentication Changed",
                          new [] { "identifier" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Same single "identifier" string as ID 229, under ID 230.
    /// </summary>
    private static EventMetadata CognitoAuthenticationChangedMetadata =
        new EventMetadata(230,
                          "Cognito Authentication Changed",
                          new [] { "identifier" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Single "buttonName" string, passed through unchanged by the matching method.
    /// </summary>
    private static EventMetadata TelratraButtonPressedMetadata =
        new EventMetadata(231,
                          "Telratra Button Pressed",
                          new [] { "buttonName" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Single string whose parameter name, "levelLoaded", repeats the event's own wording.
    /// </summary>
    private static EventMetadata TelratraLevelLoadedMetadata =
        new EventMetadata(232,
                          "Telratra Level Loaded",
                          new [] { "levelLoaded" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Seven ints, with no season, series or game context, unlike most other event schemas in this
    /// class.
    /// </summary>
    private static EventMetadata TelratraDailySmashCompletedMetadata =
        new EventMetadata(233,
                          "Telratra Daily Smash Completed",
                          new [] { "day", "prizesAvailable", "prizesWon", "secondsRemaining", "wristShots", "slapShots", "playsToday" },
                          new [] { "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Three ints: the notification ID, then seen, then opened.
    /// </summary>
    private static EventMetadata TelratraLocalNotificationLaunchedAppMetadata =
        new EventMetadata(234,
                          "Telratra Local Notification Launched App",
                          new [] { "notificationID", "seen", "opened" },
                          new [] { "int", "int", "int" }
                         );

    /// <summary>
    /// Compared with ID 220, this drops previousOpponentScore, previousLongestStreak and
    /// voiceOverComment. It keeps the remaining ten positions in the same relative order.
    /// </summary>
    private static EventMetadata TelratraPeriodStartUnityMetadata =
        new EventMetadata(235,
                          "Telratra Period Start Unity",
                          new [] { "previousOutcome", "previousPlayerScore", "playerScore", "opponentScore", "stickIdentifier", "puckIdentifier", "season", "series", "game", "period" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Same as ID 217 with "game" removed, leaving ten ints. An eleven-argument call copied from
    /// TelratraOfferCompleted does not compile against this method.
    /// </summary>
    private static EventMetadata TelratraOfferCompletedUnityMetadata =
        new EventMetadata(236,
                          "Telratra Offer Completed Unity",
                          new [] { "amountEarned", "playerLevel", "season", "series", "consecutiveLosses", "consecutiveWins", "premiumBalance", "basicBalance", "offerCount", "sessionCount" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Compared with ID 216, this drops game, consecutiveLosses, consecutiveWins,
    /// previousIAPIdentifier and previousIAPTime. It appends a "currencyCode" string, giving 11
    /// positions.
    /// </summary>
    private static EventMetadata TelratraInAppPurchaseCompletedUnityMetadata =
        new EventMetadata(237,
                          "Telratra In App Purchase Completed Unity",
                          new [] { "identifier", "source", "price", "playerLevel", "season", "series", "premiumBalance", "basicBalance", "purchaseCount", "sessionCount", "currencyCode" },
                          new [] { "int", "String", "String", "int", "int", "int", "int", "int", "int", "int", "String" }
                         );

    /// <summary>
    /// Names use snake_case, unlike every other schema here, and the matching method's parameters
    /// repeat them as written. All eight are ints.
    /// </summary>
    private static EventMetadata TelratraUpdateVariablesUnityMetadata =
        new EventMetadata(238,
                          "Telratra Update Variables Unity",
                          new [] { "best_shot_score", "best_target_streak", "shots_taken", "shots_made", "experience", "level", "games_played", "game_wins" },
                          new [] { "int", "int", "int", "int", "int", "int", "int", "int" }
                         );

    /// <summary>
    /// Order is spent, balance, gained, with the balance in the middle. Spending 50 and gaining
    /// nothing with 150 left is logged as (50, 150, 0).
    /// </summary>
    private static EventMetadata TelratraUpdateBasicCurrencyMetadata =
        new EventMetadata(239,
                          "Telratra Update Basic Currency",
                          new [] { "basicCurrencySpent", "basicCurrencyBalance", "basicCurrencyGained" },
                          new [] { "int", "int", "int" }
                         );

    /// <summary>
    /// Same spent, balance, gained order as ID 239, applied to the premium currency.
    /// </summary>
    private static EventMetadata TelratraUpdatePremiumCurrencyMetadata =
        new EventMetadata(240,
                          "Telratra Update Premium Currency",
                          new [] { "premiumCurrencySpent", "premiumCurrencyBalance", "premiumCurrencyGained" },
                          new [] { "int", "int", "int" }
                         );

    /// <summary>
    /// Both arrays are empty, so this event carries no values. The matching method passes only the
    /// metadata.
    /// </summary>
    private static EventMetadata FirstAppLaunchMetadata =
        new EventMetadata(241,
                          "First App Launch",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// Another zero-value schema; the event ID alone records the occurrence.
    /// </summary>
    private static EventMetadata TelratraTutorialFlowCompletedMetadata =
        new EventMetadata(242,
                          "Telratra Tutorial Flow Completed",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// Zero-value schema, like IDs 241 to 245 around it.
    /// </summary>
    private static EventMetadata TelratraLoadingScreenShownMetadata =
        new EventMetadata(243,
                          "Telratra Loading Screen Shown",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// Zero-value schema with ID 244.
    /// </summary>
    private static EventMetadata TelratraLegalScreenShownMetadata =
        new EventMetadata(244,
                          "Telratra Legal Screen Shown",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// Zero-value schema with ID 245, the last of the 241–245 run.
    /// </summary>
    private static EventMetadata TelratraMainMenuShownMetadata =
        new EventMetadata(245,
                          "Telratra Main Menu Shown",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// First of seven two-string schemas (IDs 254–257 and 260–262) that share the layout
    /// adDisplayType, error. Unlike ID 3 they carry no adTypeName: which ad source failed is
    /// encoded by the ID chosen, not by a logged value.
    /// </summary>
    private static EventMetadata AdNotFilledChartboostMetadata =
        new EventMetadata(254,
                          "Ad Not Filled Chartboost",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same two-string layout as ID 254, under ID 255.
    /// </summary>
    private static EventMetadata AdNotFilledConcreteMetadata =
        new EventMetadata(255,
                          "Ad Not Filled Concrete",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 254, under ID 256.
    /// </summary>
    private static EventMetadata AdNotFilledTapjoyMetadata =
        new EventMetadata(256,
                          "Ad Not Filled Tapjoy",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 254, under ID 257; the next ID in this group is 260.
    /// </summary>
    private static EventMetadata AdNotFilledInMobiMetadata =
        new EventMetadata(257,
                          "Ad Not Filled InMobi",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 254, under ID 260.
    /// </summary>
    private static EventMetadata AdNotFilledVungleMetadata =
        new EventMetadata(260,
                          "Ad Not Filled Vungle",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 254, under ID 261.
    /// </summary>
    private static EventMetadata AdNotFilledAdColonyMetadata =
        new EventMetadata(261,
                          "Ad Not Filled AdColony",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 254, under ID 262, the last of the "Ad Not Filled" group.
    /// </summary>
    private static EventMetadata AdNotFilledAdMobMetadata =
        new EventMetadata(262,
                          "Ad Not Filled AdMob",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Starts a second group of seven, IDs 263–269. It has the same adDisplayType, error layout and
    /// the same suffix order as IDs 254–262, so the Nth suffix in each group lines up.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureChartboostMetadata =
        new EventMetadata(263,
                          "Ad Misc Request Failure Chartboost",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 264.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureConcreteMetadata =
        new EventMetadata(264,
                          "Ad Misc Request Failure Concrete",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 265.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureTapjoyMetadata =
        new EventMetadata(265,
                          "Ad Misc Request Failure Tapjoy",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 266.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureInMobiMetadata =
        new EventMetadata(266,
                          "Ad Misc Request Failure InMobi",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 267.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureVungleMetadata =
        new EventMetadata(267,
                          "Ad Misc Request Failure Vungle",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 268.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureAdColonyMetadata =
        new EventMetadata(268,
                          "Ad Misc Request Failure AdColony",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 263, under ID 269, the last of the misc-failure group.
    /// </summary>
    private static EventMetadata AdMiscRequestFailureAdMobMetadata =
        new EventMetadata(269,
                          "Ad Misc Request Failure AdMob",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Third group of seven, IDs 270–276, with the same layout and suffix order as the two groups
    /// above. For example, the second entry of each group is 255, 264 and 271.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureChartboostMetadata =
        new EventMetadata(270,
                          "Ad Additional Request Failure Chartboost",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 271.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureConcreteMetadata =
        new EventMetadata(271,
                          "Ad Additional Request Failure Concrete",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 272.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureTapjoyMetadata =
        new EventMetadata(272,
                          "Ad Additional Request Failure Tapjoy",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 273.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureInMobiMetadata =
        new EventMetadata(273,
                          "Ad Additional Request Failure InMobi",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 274.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureVungleMetadata =
        new EventMetadata(274,
                          "Ad Additional Request Failure Vungle",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 275.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureAdColonyMetadata =
        new EventMetadata(275,
                          "Ad Additional Request Failure AdColony",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Same layout as ID 270, under ID 276, the last of the third group.
    /// </summary>
    private static EventMetadata AdAdditionalRequestFailureAdMobMetadata =
        new EventMetadata(276,
                          "Ad Additional Request Failure AdMob",
                          new [] { "adDisplayType", "error" },
                          new [] { "String", "String" }
                         );

    /// <summary>
    /// Records the redeemed code as a single string.
    /// </summary>
    private static EventMetadata TelratraPromoCodeRedeemedMetadata =
        new EventMetadata(277,
                          "Telratra Promo Code Redeemed",
                          new [] { "code" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Takes no values, so a failed redemption records only that it happened, not which code was
    /// tried.
    /// </summary>
    private static EventMetadata TelratraPromoCodeRedemptionFailedMetadata =
        new EventMetadata(278,
                          "Telratra Promo Code Redemption Failed",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// team is a string here, while TelratraTeamSelected (ID 222) logs team and previousTeam as
    /// ints. The two events are not interchangeable for the same value.
    /// </summary>
    private static EventMetadata TelratraTeamPlaySeasonJoinedMetadata =
        new EventMetadata(280,
                          "Telratra Team Play Season Joined",
                          new [] { "team" },
                          new [] { "String" }
                         );

    /// <summary>
    /// Same four-position layout and types as IDs 4 and 5: two strings, an int config ID, then a
    /// string.
    /// </summary>
    private static EventMetadata AdNotDisplayedMetadata =
        new EventMetadata(281,
                          "Ad Not Displayed",
                          new [] { "adTypeName", "adDisplayType", "publishedAdConfigID", "adPointName" },
                          new [] { "String", "String", "int", "String" }
                         );

    /// <summary>
    /// Zero-value schema with ID 282, the highest ID in this class. Its display name puts "Team
    /// Play" before "Unlocked".
    /// </summary>
    private static EventMetadata TelratraUnlockedTeamPlay =
        new EventMetadata(282,
                          "Team Play Unlocked",
                          new string[] { },
                          new string[] { }
                         );

    /// <summary>
    /// Every public method below follows this shape. It calls Analytics.GetAnalytics() on each
    /// invocation rather than caching the result, then passes its own field first and its arguments
    /// in schema order. None of them checks arguments or returns a value, so nulls and out-of-range
    /// numbers go to LogEventI as passed.
    /// </summary>
    public static void AdRequested(string adDisplayType, string adTypeName) {
        Analytics.GetAnalytics().LogEventI(AdRequestedMetadata, adDisplayType, adTypeName);
    }

    /// <summary>
    /// Parameters keep the ID 1 order, display type then type name.
    /// </summary>
    public static void AdFilled(string adDisplayType, string adTypeName) {
        Analytics.GetAnalytics().LogEventI(AdFilledMetadata, adDisplayType, adTypeName);
    }

    /// <summary>
    /// error is passed last to match its position in ID 3.
    /// </summary>
    public static void AdNotFilled(string adDisplayType, string adTypeName, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledMetadata, adDisplayType, adTypeName, error);
    }

    /// <summary>
    /// Parameters follow the ID 4 order, type name before display type, which is the reverse of
    /// AdRequested and AdFilled.
    /// </summary>
    public static void AdDisplayed(string adTypeName, string adDisplayType, int publishedAdConfigID, string adPointName) {
        Analytics.GetAnalytics().LogEventI(AdDisplayedMetadata, adTypeName, adDisplayType, publishedAdConfigID, adPointName);
    }

    /// <summary>
    /// Same signature as AdDisplayed and AdNotDisplayed; only the field passed differs.
    /// </summary>
    public static void AdClicked(string adTypeName, string adDisplayType, int publishedAdConfigID, string adPointName) {
        Analytics.GetAnalytics().LogEventI(AdClickedMetadata, adTypeName, adDisplayType, publishedAdConfigID, adPointName);
    }

    /// <summary>
    /// Forwards one string under ID 6.
    /// </summary>
    public static void InboxOpened(string source) {
        Analytics.GetAnalytics().LogEventI(InboxOpenedMetadata, source);
    }

    /// <summary>
    /// Forwards key, transaction and receipt unchanged in that order.
    /// </summary>
    public static void InAppPurchaseCompleted(string key, string transaction, string receipt) {
        Analytics.GetAnalytics().LogEventI(InAppPurchaseCompletedMetadata, key, transaction, receipt);
    }

    /// <summary>
    /// The three strings go through in schema order, with no value checks.
    /// </summary>
    public static void RatePromptCompleted(string firstPromptChoice, string secondPromptChoice, string mailResult) {
        Analytics.GetAnalytics().LogEventI(RatePromptCompletedMetadata, firstPromptChoice, secondPromptChoice, mailResult);
    }

    /// <summary>
    /// Origin comes first and destination second, matching ID 10.
    /// </summary>
    public static void SceneShown(string fromScene, string sceneName) {
        Analytics.GetAnalytics().LogEventI(SceneShownMetadata, fromScene, sceneName);
    }

    /// <summary>
    /// Forwards only the key, the same value InAppPurchaseCompleted logs first.
    /// </summary>
    public static void InAppPurchaseStarted(string key) {
        Analytics.GetAnalytics().LogEventI(InAppPurchaseStartedMetadata, key);
    }

    /// <summary>
    /// Takes an int, matching the "int" label for identifier in ID 30.
    /// </summary>
    public static void InboxMessageClicked(int identifier) {
        Analytics.GetAnalytics().LogEventI(InboxMessageClickedMetadata, identifier);
    }

    /// <summary>
    /// Two strings: adPoint, then adName.
    /// </summary>
    public static void ConcreteAdDisplayed(string adPoint, string adName) {
        Analytics.GetAnalytics().LogEventI(ConcreteAdDisplayedMetadata, adPoint, adName);
    }

    /// <summary>
    /// Appends action after the same two strings ConcreteAdDisplayed takes.
    /// </summary>
    public static void ConcreteAdClicked(string adPoint, string adName, string action) {
        Analytics.GetAnalytics().LogEventI(ConcreteAdClickedMetadata, adPoint, adName, action);
    }

    /// <summary>
    /// The old value comes before the new one. Changing a setting from "on" to "off" is logged as
    /// (name, "on", "off").
    /// </summary>
    public static void SettingChanged(string name, string previousValue, string value) {
        Analytics.GetAnalytics().LogEventI(SettingChangedMetadata, name, previousValue, value);
    }

    /// <summary>
    /// bignumber is declared long so it matches the "long" label at position 2 of ID 201.
    /// </summary>
    public static void EventTested(int smallnumber, long bignumber, string venuename) {
        Analytics.GetAnalytics().LogEventI(EventTestedMetadata, smallnumber, bignumber, venuename);
    }

    /// <summary>
    /// source is the only string parameter, at position 3. The others are ints in schema order.
    /// </summary>
    public static void StoreItemPurchased(int itemID, int itemType, string source, int currencyTypePaid, int currencyAmountPaid, int precedingIAP) {
        Analytics.GetAnalytics().LogEventI(StoreItemPurchasedMetadata, itemID, itemType, source, currencyTypePaid, currencyAmountPaid, precedingIAP);
    }

    /// <summary>
    /// Seven int parameters in schema order; all share one type, so only their position tells them
    /// apart.
    /// </summary>
    public static void VirtualGoodAcquired(int goodType, int goodID, int totalAcquired, int quantity, int storeItemID, int storeItemType, int actionID) {
        Analytics.GetAnalytics().LogEventI(VirtualGoodAcquiredMetadata, goodType, goodID, totalAcquired, quantity, storeItemID, storeItemType, actionID);
    }

    /// <summary>
    /// Four ints, ending with quantity after totalUsed.
    /// </summary>
    public static void VirtualGoodUsed(int goodType, int goodID, int totalUsed, int quantity) {
        Analytics.GetAnalytics().LogEventI(VirtualGoodUsedMetadata, goodType, goodID, totalUsed, quantity);
    }

    /// <summary>
    /// Passes both totals, acquired before used, then the int reason.
    /// </summary>
    public static void VirtualGoodUpdated(int goodType, int goodID, int totalAcquired, int totalUsed, int reason) {
        Analytics.GetAnalytics().LogEventI(VirtualGoodUpdatedMetadata, goodType, goodID, totalAcquired, totalUsed, reason);
    }

    /// <summary>
    /// Eight ints in schema order, ending with precedingIAP.
    /// </summary>
    public static void TelratraMulliganTaken(int price, int currencyType, int confirmDialogCount, int mulliganCount, int season, int series, int game, int precedingIAP) {
        Analytics.GetAnalytics().LogEventI(TelratraMulliganTakenMetadata, price, currencyType, confirmDialogCount, mulliganCount, season, series, game, precedingIAP);
    }

    /// <summary>
    /// The parameter order must stay in step with TelratraInAppPurchaseCompletedMetadata. With 15
    /// positional values, many of them ints, a reorder compiles and silently mislabels data.
    /// </summary>
    public static void TelratraInAppPurchaseCompleted(int identifier, string source, int price, int playerLevel, int season, int series, int game, int consecutiveLosses, int consecutiveWins, int premiumBalance, int basicBalance, int purchaseCount, int previousIAPIdentifier, long previousIAPTime, int sessionCount) {
        Analytics.GetAnalytics().LogEventI(TelratraInAppPurchaseCompletedMetadata, identifier, source, price, playerLevel, season, series, game, consecutiveLosses, consecutiveWins, premiumBalance, basicBalance, purchaseCount, previousIAPIdentifier, previousIAPTime, sessionCount);
    }

    /// <summary>
    /// Eleven ints in the ID 217 order, with losses before wins.
    /// </summary>
    public static void TelratraOfferCompleted(int amountEarned, int playerLevel, int season, int series, int game, int consecutiveLosses, int consecutiveWins, int premiumBalance, int basicBalance, int offerCount, int sessionCount) {
        Analytics.GetAnalytics().LogEventI(TelratraOfferCompletedMetadata, amountEarned, playerLevel, season, series, game, consecutiveLosses, consecutiveWins, premiumBalance, basicBalance, offerCount, sessionCount);
    }

    /// <summary>
    /// Eight ints, ending with storeItem.
    /// </summary>
    public static void TelratraCurrencyWasInsufficient(int currencyType, int playerLevel, int season, int series, int game, int premiumBalance, int basicBalance, int storeItem) {
        Analytics.GetAnalytics().LogEventI(TelratraCurrencyWasInsufficientMetadata, currencyType, playerLevel, season, series, game, premiumBalance, basicBalance, storeItem);
    }

    /// <summary>
    /// consecutiveWins comes before consecutiveLosses here. A caller copying values in the order
    /// TelratraOfferCompleted uses must swap them.
    /// </summary>
    public static void TelratraGameFinished(int outcome, int playerScore, int opponentScore, int season, int series, int game, int forfeit, int consecutiveWins, int consecutiveLosses) {
        Analytics.GetAnalytics().LogEventI(TelratraGameFinishedMetadata, outcome, playerScore, opponentScore, season, series, game, forfeit, consecutiveWins, consecutiveLosses);
    }

    /// <summary>
    /// Thirteen parameters; voiceOverComment is the only string and must stay last to match ID 220.
    /// </summary>
    public static void TelratraPeriodStart(int previousOutcome, int previousPlayerScore, int previousOpponentScore, int previousLongestStreak, int playerScore, int opponentScore, int stickIdentifier, int puckIdentifier, int season, int series, int game, int period, string voiceOverComment) {
        Analytics.GetAnalytics().LogEventI(TelratraPeriodStartMetadata, previousOutcome, previousPlayerScore, previousOpponentScore, previousLongestStreak, playerScore, opponentScore, stickIdentifier, puckIdentifier, season, series, game, period, voiceOverComment);
    }

    /// <summary>
    /// A new record of 12 replacing 9 is called as RecordSet(identifier, 12, 9): new value first.
    /// </summary>
    public static void RecordSet(string identifier, int value, int previousValue) {
        Analytics.GetAnalytics().LogEventI(RecordSetMetadata, identifier, value, previousValue);
    }

    /// <summary>
    /// Switching from team 3 to team 5 is logged as (5, 3): the new team comes first.
    /// </summary>
    public static void TelratraTeamSelected(int team, int previousTeam) {
        Analytics.GetAnalytics().LogEventI(TelratraTeamSelectedMetadata, team, previousTeam);
    }

    /// <summary>
    /// The step name comes first and its int failure count second.
    /// </summary>
    public static void TelratraTutorialStepCompleted(string stepName, int failureCount) {
        Analytics.GetAnalytics().LogEventI(TelratraTutorialStepCompletedMetadata, stepName, failureCount);
    }

    /// <summary>
    /// Forwards a single source string under ID 224.
    /// </summary>
    public static void StoreNavigated(string source) {
        Analytics.GetAnalytics().LogEventI(StoreNavigatedMetadata, source);
    }

    /// <summary>
    /// playerLevel is the last argument here, after game, matching ID 225.
    /// </summary>
    public static void TelratraAchievementCompleted(string identifier, int season, int series, int game, int playerLevel) {
        Analytics.GetAnalytics().LogEventI(TelratraAchievementCompletedMetadata, identifier, season, series, game, playerLevel);
    }

    /// <summary>
    /// Forwards one identifier string under ID 229.
    /// </summary>
    public static void FacebookAuthenticationChanged(string identifier) {
        Analytics.GetAnalytics().LogEventI(FacebookAuthenticationChangedMetadata, identifier);
    }

    /// <summary>
    /// Same shape as the method above but logs under ID 230.
    /// </summary>
    public static void CognitoAuthenticationChanged(string identifier) {
        Analytics.GetAnalytics().LogEventI(CognitoAuthenticationChangedMetadata, identifier);
    }

    /// <summary>
    /// Forwards the button name under ID 231.
    /// </summary>
    public static void TelratraButtonPressed(string buttonName) {
        Analytics.GetAnalytics().LogEventI(TelratraButtonPressedMetadata, buttonName);
    }

    /// <summary>
    /// Forwards the level string under ID 232.
    /// </summary>
    public static void TelratraLevelLoaded(string levelLoaded) {
        Analytics.GetAnalytics().LogEventI(TelratraLevelLoadedMetadata, levelLoaded);
    }

    /// <summary>
    /// Seven ints in schema order, starting with day.
    /// </summary>
    public static void TelratraDailySmashCompleted(int day, int prizesAvailable, int prizesWon, int secondsRemaining, int wristShots, int slapShots, int playsToday) {
        Analytics.GetAnalytics().LogEventI(TelratraDailySmashCompletedMetadata, day, prizesAvailable, prizesWon, secondsRemaining, wristShots, slapShots, playsToday);
    }

    /// <summary>
    /// Three ints: the notification ID, then seen, then opened.
    /// </summary>
    public static void TelratraLocalNotificationLaunchedApp(int notificationID, int seen, int opened) {
        Analytics.GetAnalytics().LogEventI(TelratraLocalNotificationLaunchedAppMetadata, notificationID, seen, opened);
    }

    /// <summary>
    /// Takes 10 ints. It is not an overload of TelratraPeriodStart, and the schemas differ, so
    /// values cannot be forwarded directly between the two.
    /// </summary>
    public static void TelratraPeriodStartUnity(int previousOutcome, int previousPlayerScore, int playerScore, int opponentScore, int stickIdentifier, int puckIdentifier, int season, int series, int game, int period) {
        Analytics.GetAnalytics().LogEventI(TelratraPeriodStartUnityMetadata, previousOutcome, previousPlayerScore, playerScore, opponentScore, stickIdentifier, puckIdentifier, season, series, game, period);
    }

    /// <summary>
    /// Has no game parameter, matching the ten positions of ID 236.
    /// </summary>
    public static void TelratraOfferCompletedUnity(int amountEarned, int playerLevel, int season, int series, int consecutiveLosses, int consecutiveWins, int premiumBalance, int basicBalance, int offerCount, int sessionCount) {
        Analytics.GetAnalytics().LogEventI(TelratraOfferCompletedUnityMetadata, amountEarned, playerLevel, season, series, consecutiveLosses, consecutiveWins, premiumBalance, basicBalance, offerCount, sessionCount);
    }

    /// <summary>
    /// price arrives as a string here, unlike the int price in TelratraInAppPurchaseCompleted. This
    /// matches the "String" type declared at that position in ID 237.
    /// </summary>
    public static void TelratraInAppPurchaseCompletedUnity(int identifier, string source, string price, int playerLevel, int season, int series, int premiumBalance, int basicBalance, int purchaseCount, int sessionCount, string currencyCode) {
        Analytics.GetAnalytics().LogEventI(TelratraInAppPurchaseCompletedUnityMetadata, identifier, source, price, playerLevel, season, series, premiumBalance, basicBalance, purchaseCount, sessionCount, currencyCode);
    }

    /// <summary>
    /// Parameter names repeat the snake_case schema names one for one.
    /// </summary>
    public static void TelratraUpdateVariablesUnity(int best_shot_score, int best_target_streak, int shots_taken, int shots_made, int experience, int level, int games_played, int game_wins) {
        Analytics.GetAnalytics().LogEventI(TelratraUpdateVariablesUnityMetadata, best_shot_score, best_target_streak, shots_taken, shots_made, experience, level, games_played, game_wins);
    }

    /// <summary>
    /// Called as (spent, balance, gained). Spending 50 from 200 with no gain is (50, 150, 0).
    /// </summary>
    public static void TelratraUpdateBasicCurrency(int basicCurrencySpent, int basicCurrencyBalance, int basicCurrencyGained) {
        Analytics.GetAnalytics().LogEventI(TelratraUpdateBasicCurrencyMetadata, basicCurrencySpent, basicCurrencyBalance, basicCurrencyGained);
    }

    /// <summary>
    /// Same spent, balance, gained order as TelratraUpdateBasicCurrency, logged under ID 240.
    /// </summary>
    public static void TelratraUpdatePremiumCurrency(int premiumCurrencySpent, int premiumCurrencyBalance, int premiumCurrencyGained) {
        Analytics.GetAnalytics().LogEventI(TelratraUpdatePremiumCurrencyMetadata, premiumCurrencySpent, premiumCurrencyBalance, premiumCurrencyGained);
    }

    /// <summary>
    /// Passes only the metadata, since ID 241 declares no parameters.
    /// </summary>
    public static void FirstAppLaunch() {
        Analytics.GetAnalytics().LogEventI(FirstAppLaunchMetadata);
    }

    /// <summary>
    /// Metadata-only call for ID 242.
    /// </summary>
    public static void TelratraTutorialFlowCompleted() {
        Analytics.GetAnalytics().LogEventI(TelratraTutorialFlowCompletedMetadata);
    }

    /// <summary>
    /// Metadata-only call for ID 243.
    /// </summary>
    public static void TelratraLoadingScreenShown() {
        Analytics.GetAnalytics().LogEventI(TelratraLoadingScreenShownMetadata);
    }

    /// <summary>
    /// Metadata-only call for ID 244.
    /// </summary>
    public static void TelratraLegalScreenShown() {
        Analytics.GetAnalytics().LogEventI(TelratraLegalScreenShownMetadata);
    }

    /// <summary>
    /// Metadata-only call for ID 245.
    /// </summary>
    public static void TelratraMainMenuShown() {
        Analytics.GetAnalytics().LogEventI(TelratraMainMenuShownMetadata);
    }

    /// <summary>
    /// The seven network-suffixed "not filled" methods take no adTypeName. The choice of method,
    /// and so the ID logged, identifies the source.
    /// </summary>
    public static void AdNotFilledChartboost(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledChartboostMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs the same two strings under ID 255.
    /// </summary>
    public static void AdNotFilledConcrete(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledConcreteMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 256.
    /// </summary>
    public static void AdNotFilledTapjoy(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledTapjoyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 257.
    /// </summary>
    public static void AdNotFilledInMobi(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledInMobiMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 260.
    /// </summary>
    public static void AdNotFilledVungle(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledVungleMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 261.
    /// </summary>
    public static void AdNotFilledAdColony(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledAdColonyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 262.
    /// </summary>
    public static void AdNotFilledAdMob(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdNotFilledAdMobMetadata, adDisplayType, error);
    }

    /// <summary>
    /// First of seven misc-failure methods (IDs 263–269). Each takes the display type and error
    /// string, in that order.
    /// </summary>
    public static void AdMiscRequestFailureChartboost(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureChartboostMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 264.
    /// </summary>
    public static void AdMiscRequestFailureConcrete(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureConcreteMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 265.
    /// </summary>
    public static void AdMiscRequestFailureTapjoy(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureTapjoyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 266.
    /// </summary>
    public static void AdMiscRequestFailureInMobi(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureInMobiMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 267.
    /// </summary>
    public static void AdMiscRequestFailureVungle(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureVungleMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 268.
    /// </summary>
    public static void AdMiscRequestFailureAdColony(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureAdColonyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 269.
    /// </summary>
    public static void AdMiscRequestFailureAdMob(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdMiscRequestFailureAdMobMetadata, adDisplayType, error);
    }

    /// <summary>
    /// First of seven additional-failure methods (IDs 270–276), with the same two-string signature
    /// as the groups above.
    /// </summary>
    public static void AdAdditionalRequestFailureChartboost(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureChartboostMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 271.
    /// </summary>
    public static void AdAdditionalRequestFailureConcrete(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureConcreteMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 272.
    /// </summary>
    public static void AdAdditionalRequestFailureTapjoy(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureTapjoyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 273.
    /// </summary>
    public static void AdAdditionalRequestFailureInMobi(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureInMobiMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 274.
    /// </summary>
    public static void AdAdditionalRequestFailureVungle(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureVungleMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 275.
    /// </summary>
    public static void AdAdditionalRequestFailureAdColony(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureAdColonyMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Logs under ID 276.
    /// </summary>
    public static void AdAdditionalRequestFailureAdMob(string adDisplayType, string error) {
        Analytics.GetAnalytics().LogEventI(AdAdditionalRequestFailureAdMobMetadata, adDisplayType, error);
    }

    /// <summary>
    /// Forwards the redeemed code string under ID 277.
    /// </summary>
    public static void TelratraPromoCodeRedeemed(string code) {
        Analytics.GetAnalytics().LogEventI(TelratraPromoCodeRedeemedMetadata, code);
    }

    /// <summary>
    /// Takes no arguments, so the attempted code is not part of this event.
    /// </summary>
    public static void TelratraPromoCodeRedemptionFailed() {
        Analytics.GetAnalytics().LogEventI(TelratraPromoCodeRedemptionFailedMetadata);
    }

    /// <summary>
    /// Forwards the team as a string under ID 280.
    /// </summary>
    public static void TelratraTeamPlaySeasonJoined(string team) {
        Analytics.GetAnalytics().LogEventI(TelratraTeamPlaySeasonJoinedMetadata, team);
    }

    /// <summary>
    /// Same four-parameter signature as AdDisplayed and AdClicked. Choosing among the three methods
    /// only changes the ID and name recorded.
    /// </summary>
    public static void AdNotDisplayed(string adTypeName, string adDisplayType, int publishedAdConfigID, string adPointName) {
        Analytics.GetAnalytics().LogEventI(AdNotDisplayedMetadata, adTypeName, adDisplayType, publishedAdConfigID, adPointName);
    }

    /// <summary>
    /// The method name leaves off the prefix and ordering used by the field it logs,
    /// TelratraUnlockedTeamPlay. A search by event name will not find it under the usual pattern.
    /// </summary>
    public static void UnlockedTeamPlay() {
        Analytics.GetAnalytics().LogEventI(TelratraUnlockedTeamPlay);
    }

}
