/*
 * Holds a player's experience, three skill-point slots and a difficulty modifier, and compares,
 * describes and validates them for save handling. Awake must run before SetAllocatedSkillPoints is
 * called for the stamina skill, because that path reads the game data reference that Awake stores.
 * A Skill value is cast straight to an index into the slot array, so only Skill values 0 to 2 fit.
 */
using System;
using System.Text;
using System.Collections.Generic;

[System.Serializable]
public class PlayerAttributeData
{
	public PlayerAttributeData() {}
	
	// experience the user has.
	private SecureValue experience = 0;
	/// <summary>
	/// Set only by Awake. It is read when the stamina skill changes.
	/// </summary>
	private GameData gameData;

	//skills experience
	private SecureValue[] AllocatedSkillPoints = { 0, 0, 0 };

	[System.Runtime.Serialization.OptionalFieldAttribute(VersionAdded = 2)]
	public float DifficultyModifier = 1f;
		
	public SecureValue Experience
	{ 
		get { return experience; }
		set { experience = value; }
	}
	
	/// <summary>
	/// Only experience is compared, so skill points and the difficulty modifier are ignored here. A
	/// null other counts as different.
	/// </summary>
	public bool DiffersFrom( PlayerAttributeData other )
	{
		if( other == null ||
			(int)this.Experience != (int)other.Experience )
		{
			return true;
		}
		
		return false;
	}

	public bool HasNontrivialData()
	{
		if( (int)Experience > 0 )
		{
			return true;
		}

		return false;
	}

	public void CollectDifferences( PlayerAttributeData originalPlayerAttributes, List<Difference> differences, string prefix )
	{
		Difference.AddNewIfDifferent( differences, prefix, "Experience",
			originalPlayerAttributes.experience,
			this.experience,
			( SaveGame g, SecureValue exp ) => exp + " (lvl " + ExperienceManager.LevelForExperience( exp ) + ")" );

		// Each index from 0 to 2 is cast to Skill to label its slot, so 0 is reported under the
		// first Skill name.
		for ( int i = 0; i < 3 ; ++i )
		{
			Difference.AddNewIfDifferent( differences, prefix, ( (Skill)i ).ToString(),
				originalPlayerAttributes.AllocatedSkillPoints[ i ],
				this.AllocatedSkillPoints[ i ] );
		}
	}
	
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendFormat( "[PlayerAttributeData: Experience={0}, Skills=[", Experience );
		for ( int i = 0; i < 3; ++i )
		{
			builder.AppendFormat( "{0}={1}{2}", ( (Skill)i ).ToString(), AllocatedSkillPoints[ i ],
				i + 1 < 3 ? ", " : string.Empty );
		}
		builder.Append( "]]" );
		return builder.ToString();
	}

	public bool Validate()
	{
		if( AllocatedSkillPoints.Length != 3 )
		{
			return false;
		}

		for( int i=0; i < 3; i++ )
		{
			if( AllocatedSkillPoints[ i ] < 0 )
			{
				return false;
			}
		}

		// Validate changes state here: a modifier of 0 becomes 1 before the experience check
		// decides the result.
		if( DifficultyModifier == 0.0f )
		{
			DifficultyModifier = 1.0f;
		}

		return Experience >= 0;
	}

	public int GetAllocatedSkillPoints( Skill skill )
	{
		return (int)AllocatedSkillPoints[ (int)skill ];
	}
	
	public void SetAllocatedSkillPoints( Skill skill, int value, SaveGame saveGame )
	{
		AllocatedSkillPoints[ (int)skill ] = value;

		switch ( skill )
		{
		case Skill.MorePoints:
			AnalyticsVariables.SetScore_skill_pointsBecauseGameplay( value );
			break;

		case Skill.MoreStamina:
			AnalyticsVariables.SetStamina_skill_pointsBecauseGameplay( value );
			// Max stamina is 5 plus the level SkillManager returns for the new point count, so a
			// level of 2 gives 7. Current stamina is refilled only when the maximum actually
			// changes.
			int maxStamina = 5 + SkillManager.GetLevel( Skill.MoreStamina, GetAllocatedSkillPoints( Skill.MoreStamina ) );
			// when stamina skill changes, reset stamina to its maximum.
			if ( gameData.Stamina.MaxStamina != maxStamina )
			{
				gameData.Stamina.MaxStamina = maxStamina;
				gameData.Stamina.Stamina = maxStamina;
			}
			break;

		case Skill.MoreTime:
			AnalyticsVariables.SetTime_skill_pointsBecauseGameplay( value );
			break;
		}
	}

	public void Awake( GameData gameData )
	{
		// update Game Data
		this.gameData = gameData;

		// Uses the same formula as SetAllocatedSkillPoints, but current stamina is left as it is.
		gameData.Stamina.MaxStamina = 5 + SkillManager.GetLevel( Skill.MoreStamina, GetAllocatedSkillPoints( Skill.MoreStamina ) );
	}
}
