using System.Collections.Generic;

using Rebar.Util;

/// <summary>
/// This adds rather than sets. Assuming a streak of 1 at period start, a "streak" of 5 adds 4 to
/// reach 5. A value of 1 adds nothing.
/// </summary>
public class PerkStartingStreak : Perk
{
    private readonly int StartingStreak;
    
    /// <summary>
    /// A PerkStartingStreak instance sets the current player's streak to the value of the streak element.
    /// </summary>
    /// <param name="dict"></param>
    /// <param name="evaluator"></param>
    public PerkStartingStreak( Dictionary<string, object> dict, Evaluator evaluator ) : base( dict, evaluator, true )
    {
        StartingStreak = dict.Get( "streak", 1 );
    }

    /// <summary>
    /// Add an IncreaseStreakEvent to the game's gameplay events.  Any positive increase that occurs will override any streak that has already occured.
    /// </summary>
    /// <param name="game"></param>
    public override void Activate( TargetSmashGame game )
    {
        // The subtraction of 1 is the assumed baseline streak. If the streak is not 1 when this
        // applies, the result is not "streak".
        game.AddGameplayEvent( new IncreaseStreakEvent( StartingStreak - 1 ) );
    }

    /// <summary>
    /// There is currently no reason for a player to collect multiple copies of this perk, so the basic Check
    /// is sufficient.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="game"></param>
    /// <returns></returns>
    public override string CheckUsage( Item item, TargetSmashGame game )
    {
        return null;
    }

}
