/*
 * Grants armor on activation. The constructor picks the armor type from the "armor" entry, and
 * Activate queues an event that later upgrades the period stats' armor to that type. Because it is
 * built as instantaneous, it reads no deactivation conditions.
 */
using System.Collections.Generic;

using Rebar.Util;

public class PerkActivateArmor : Perk
{
    private PeriodStats.ArmorType type;

    public PerkActivateArmor( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true ) {
        var armorTypeStr = dict.Get( "armor", "perk" );
        // Only "unbreakable" chooses unbreakable armor; any other or missing value gives perk
        // armor.
        switch( armorTypeStr ) {
            case "unbreakable":
                type = PeriodStats.ArmorType.UnbreakableArmor;
                break;
            case "perk": default:
                type = PeriodStats.ArmorType.PerkArmor;
                break;
        }
    }
    
    public override void Activate( TargetSmashGame game ) {
        game.AddGameplayEvent( new ActivateArmorEvent( type ) );
    }
    
    public class ActivateArmorEvent : GameplayEvent {
        PeriodStats.ArmorType type;
        public ActivateArmorEvent( PeriodStats.ArmorType armorType ) { type = armorType; }
        public override void UpdateGameState( PeriodStats stats ) {
            stats.UpgradeArmor( type );
        }
    }
}
