/*
 * Turns play-service quest events into in-game rewards and notifications for a save game. A game
 * calls IncrementEvent with one of the event ID constants. That records the instance in the shared
 * static LastUsed and then forwards the event to QuestsManager. The static constructor subscribes
 * to QuestsManager's accepted and completed events once for the whole type. A completed quest's
 * award JSON is paid into LastUsed's game by ParseReward, and a notification then carries the
 * award and the quest data. Completions that arrive while LastUsed is still null are neither paid
 * nor announced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;

public class GameQuests
{
    /// <summary>
    /// Event IDs meant to be passed to IncrementEvent.
    /// </summary>
    public const string DrinkEnergy = "PLAY_GAMES_EVENT_ID_DRINK_ENERGY";
    public const string LevelUp = "PLAY_GAMES_EVENT_ID_LEVEL_UP";
    public const string LevelUpSkill = "PLAY_GAMES_EVENT_ID_LEVEL_UP_SKILL";
    public const string BreakRecord = "PLAY_GAMES_EVENT_ID_BREAK_RECORD";

    /// <summary>
    /// Notification names posted by the two quest handlers, and the keys under which their
    /// user-info dictionaries hold the quest args and the award.
    /// </summary>
    public const string QuestCompletedNotification = "GameQuestsCompleted";
    public const string QuestAcceptedNotification = "GameQuestsAccepted";
    public const string QuestKey = "quest";
    public const string AwardKey = "award";
    
	/// <summary>
	/// Shared by every instance. It is set on each accepted increment and read by QuestCompleted to
	/// choose which save game is paid. It stays null until the first IncrementEvent call with a
	/// positive step count and a non-empty ID.
	/// </summary>
	private static GameQuests LastUsed = null;
	private readonly SaveGame Game = null;

    public GameQuests(SaveGame game)
    {
        this.Game = game;
    }

	// ----- Increment Event -----
	public void IncrementEvent(string eventId, int steps = 1)
	{
        // Zero or negative step counts and null or empty IDs are ignored entirely, so they neither
        // reach QuestsManager nor change LastUsed.
        if(steps > 0 && !string.IsNullOrEmpty(eventId))
        {
            // Recorded before forwarding, so any completion handled from this point on is paid
            // into this instance's game.
            GameQuests.LastUsed = this;
            QuestsManager.IncrementEvent(eventId, steps);
        }
	}

    /// <summary>
    /// A static constructor runs once per type, so the handlers are attached a single time however
    /// many save games exist. They are attached only when the type is first used.
    /// </summary>
    static GameQuests()
    {
        QuestsManager.QuestAccepted += QuestAccepted;
        QuestsManager.QuestCompleted += QuestCompleted;
    }

    static void QuestCompleted(object sender, QuestEventArgs e)
    {
        // we only care about games managed by LastUsed for now.
        // this doesn't cause an issue since only the current game
        // can increment quests.
        if(GameQuests.LastUsed != null)
        {

            // When parsing gives null, nothing is paid and no notification is posted.
            JSONObject awardData = JSONObject.Parse(e.AwardData);

            if(awardData != null)
            {
                // The reward is paid before the notification is posted, so listeners see the game
                // already updated. The award may be null when no change produced one.
                GameServicesAward award = GameQuests.LastUsed.ApplyAward(awardData, e);
                bool hasTitle = awardData.ContainsKey("title");
                bool hasDescr = awardData.ContainsKey("description");

                // The award JSON's optional title and description replace the quest's own in the
                // posted args, while the raw award data passes through unchanged. For example,
                // award data with only a title keeps e.Description.
                if(hasTitle || hasDescr)
                {
                    e = new QuestEventArgs((hasTitle ? awardData.GetString("title") : e.Name),
                                           (hasDescr ? awardData.GetString("description") : e.Description),
                                           e.AwardData);
                }

                // Listeners find the award, possibly null, under AwardKey and the possibly
                // rewritten args under QuestKey.
                NotificationCenter.DefaultCenter.PostNotification(GameQuests.QuestCompletedNotification, typeof(GameQuests),
                                                                  new Dictionary<string, object> { { GameQuests.AwardKey, award }, { GameQuests.QuestKey, e }});
            }

        }
    }

    static void QuestAccepted(object sender, QuestEventArgs e)
    {
        // Acceptance pays nothing and does not depend on LastUsed; the args are posted as they
        // arrived.
        NotificationCenter.DefaultCenter.PostNotification(GameQuests.QuestAcceptedNotification, typeof(GameQuests),
                                                          new SerializableDictionary<string, object> { { GameQuests.QuestKey, e }});
    }

    /// <summary>
    /// Delegates to ParseReward; the event args play no part in the payout.
    /// </summary>
    private GameServicesAward ApplyAward(JSONObject reward, QuestEventArgs e)
    {
        return this.ParseReward(reward);
    }

    /// <summary>
    /// Pays each change as it is read and returns the last award made; experience is written
    /// directly and makes no award.
    /// </summary>
    private GameServicesAward ParseReward(JSONObject reward)
    {
        GameServicesAward award = null;

        // A reward without an awd key pays nothing and returns null.
        if(reward.ContainsKey("awd"))
        {
            JSONValue awardList = reward["awd"];
            JSONArray awardChanges = awardList.Array;

            // A single change object under awd is wrapped into a one-element array, so the loop
            // handles both shapes. Any other non-array value returns null with nothing paid.
            if(awardChanges == null &&
               awardList.Type == JSONValueType.Object)
            {
                awardChanges = new JSONArray();
                awardChanges.Add(awardList);
            }

            if(awardChanges == null)
            {
                return award;
            }

            int changeCount = awardChanges.Length;
            for(int i = 0; i < changeCount; i++)
            {
                // Each change runs in its own try, so an exception is logged and the remaining
                // changes are still paid.
                try
                {
                    JSONObject change = awardChanges[i].Obj;

                    if(change == null)
                    {
                        continue;
                    }

                    string awardType = change.GetString("typ");
                    // Only one operator is used per change: = takes precedence over +, and + over
                    // -. A change carrying both + and - is therefore treated as an addition.
                    bool isAbsolute = change.ContainsKey("=");
                    bool isPositive = change.ContainsKey("+");
                    bool isNegative = change.ContainsKey("-");
                    int amount = 0;
                    bool isNumberAmount = false;

                    if(isAbsolute)
                    {
                        isPositive = isNegative = false;
                        isNumberAmount = (change["="].Type == JSONValueType.Number);
                        if(isNumberAmount)
                        {
                            // Amounts are truncated to int and clamped at zero, so a - operand of
                            // -5 gives 0 rather than an addition. A non-number operand leaves
                            // isNumberAmount false, which skips currency and experience changes.
                            amount = Math.Max(0, (int)change.GetNumber("="));
                        }
                    }
                    else if(isPositive)
                    {
                        isNegative = false;
                        isNumberAmount = (change["+"].Type == JSONValueType.Number);
                        if(isNumberAmount)
                        {
                            amount = Math.Max(0, (int)change.GetNumber("+"));
                        }
                    }
                    else if(isNegative)
                    {
                        isNumberAmount = (change["-"].Type == JSONValueType.Number);
                        if(isNumberAmount)
                        {
                            amount = Math.Max(0, (int)change.GetNumber("-"));
                        }
                    }

                    bool isDifferential = (isPositive || isNegative);
                    if(isNegative)
                    {
                        // negative amount is handled via differential
                        // from previous value
                        amount = -amount;
                    }

                    // Currency changes only ever add. An absolute value is first turned into the
                    // difference from the current balance, and only a positive result is paid. For
                    // example, = 500 against a premium balance of 350 pays 150, while against 600
                    // it gives -100 and pays nothing. A - change is likewise never paid here.
                    if("shld".Equals(awardType) && isNumberAmount)
                    {
                        if(isAbsolute)
                        {
                            amount -= this.Game.Currency.Premium.Balance;
                        }
                        
                        if(amount > 0)
                        {
                            award = new GameServicesAward(GameServicesAwardType.PremiumCurrency, 0, amount);
                            award.ApplyAward(this.Game, GameServicesAwardSource.Quest);
                        }
                    }
                    else if("puck".Equals(awardType) && isNumberAmount)
                    {
                        if(isAbsolute)
                        {
                            amount -= this.Game.Currency.Basic.Balance;
                        }
                        
                        if(amount > 0)
                        {
                            award = new GameServicesAward(GameServicesAwardType.BasicCurrency, 0, amount);
                            award.ApplyAward(this.Game, GameServicesAwardSource.Quest);
                        }
                    }
                    else if("exp".Equals(awardType) && isNumberAmount)
                    {
                        if(isAbsolute)
                        {
                            // Experience follows the same rule but is added to PlayerAttributes
                            // directly, so it never becomes the returned award.
                            amount -= (int)this.Game.GameData.PlayerAttributes.Experience;
                        }
                        
                        if(amount > 0)
                        {
                            Debug.LogWarning("Awarding experience directly. Not showing banner.");
                            
                            PlayerAttributeData pa = this.Game.GameData.PlayerAttributes;
                            pa.Experience = (SecureValue)((int)pa.Experience + amount);
                        }
                    }
                    else if("inv".Equals(awardType) && isDifferential)
                    {
                        // Inventory changes must use + or -; an absolute inventory change falls to
                        // the ignored branch. The operand may be an array, a single item object or
                        // a bare item ID, and the latter two are wrapped into a one-element array.
                        // Any other operand type skips the change.
                        JSONValue inv = change[(isPositive ? "+" : "-")];
                        JSONArray items;
                        if(inv.Type == JSONValueType.Array)
                        {
                            items = inv.Array;
                        }
                        else if(inv.Type == JSONValueType.Object ||
                                inv.Type == JSONValueType.Number)
                        {
                            items = new JSONArray();
                            items.Add(inv);
                        }
                        else
                        {
                            continue;
                        }

                        bool hadValidItem = false;
                        foreach(JSONValue item in items)
                        {
                            int itemID, itemQuantity;
                            // An item object needs a numeric id and may give a numeric amt, which
                            // defaults to 1; a bare number is an item ID with quantity 1. Items
                            // failing these checks are skipped without stopping the others. For
                            // example, [7, {"id": 9, "amt": 3}] under - pays quantities of -1 and
                            // -3.
                            if(item.Type == JSONValueType.Object)
                            {
                                JSONObject itemObj = item.Obj;
                                JSONValue iid = itemObj["id"];
                                if(iid != null && iid.Type == JSONValueType.Number)
                                {
                                    itemID = (int)iid.Number;
                                }
                                else
                                {
                                    continue;
                                }

                                JSONValue iq = itemObj["amt"];
                                if(iq != null && iq.Type == JSONValueType.Number)
                                {
                                    itemQuantity = (int)iq.Number;
                                }
                                else
                                {
                                    itemQuantity = 1;
                                }
                            }
                            else if(item.Type == JSONValueType.Number)
                            {
                                itemID = (int)item.Number;
                                itemQuantity = 1;
                            }
                            else
                            {
                                continue;
                            }
	                        
                            if(!isPositive)
                            {
                                // inventory items subtracted via a negative number
                                itemQuantity = -itemQuantity;
                            }
                            hadValidItem = true;
                            
                            // The award type comes from the catalog item's class. An item that is
                            // not a Stick, Puck or StaminaItem is logged and skipped.
                            InventoryItem invItem = Belvaren.Instance.Inventory.Get(itemID); 
                            GameServicesAwardType type;
                            if(invItem is Stick)
                            {
                                type = GameServicesAwardType.Stick;
                            }
                            else if(invItem is Puck)
                            {
                                type = GameServicesAwardType.Puck;
                            }
                            else if(invItem is StaminaItem) 
                            {
                                type = GameServicesAwardType.Stamina;
                            }
                            else
                            {
                                Debug.Log("Not awarding unrecognized inventory item type " + invItem + "(" + itemID + ")");
                                continue;
                            }
                            
                            // Each item is paid; award keeps the last one.
                            award = new GameServicesAward(type, itemID, itemQuantity);
                            award.ApplyAward(this.Game, GameServicesAwardSource.Quest);
                            
						}

                        if(!hadValidItem)
                        {
                            continue;
                        }
                        
                    }
                    else
                    {
                        // unrecognized change, just ignore and go on.
                        continue;
                    }
                }
                catch(Exception ex)
                {
                    Debug.LogError("Error applying changes: " + ex);
                }
            }

        }

        // Returns the last award built across all changes, or null when only experience or nothing
        // was paid.
        return award;
    }
}
