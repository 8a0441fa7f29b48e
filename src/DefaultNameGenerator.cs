/*
 * Builds a random two-word display name by joining one random entry from each word list with a
 * space. The public overload keeps drawing candidates until the supplied SwearFilter's Check
 * accepts one, with the spaces removed. After a fixed number of failed draws it returns a fresh
 * name without checking it.
 */
using UnityEngine;
using System;
using Rebar.Util;

public static class DefaultNameGenerator
{
	private static readonly string[] FirstParts = new string[]
	{
		"Admiral", "Amphibian", "Angelic", "Avalanche", "Baron", "Bow", "Burn", "Chiller", "Cinder", "Daring",
		"Dragon", "Ebony", "Explosive", "Fighter", "Fire", "Flamer", "Flare", "Flash", "Freezing", "Frigid",
		"Frost", "Frozen", "Giggle", "Hawk", "Hero", "Hippo", "Hunting", "Ice", "Karma", "Lance",
		"Melting", "Mist", "Mutant", "Mystery", "Oblivion", "Pleasant", "Prince", "Rock", "Sheriff", "Sir",
		"Slash", "Snare", "Snow", "Sports", "Subzero", "Super", "Tank", "Trouble", "Twin", "Whip",
		"Wolf", "Zombie"
	};

	private static readonly string[] SecondParts = new string[]
	{
		"Alien", "Aquarius", "Aries", "Boxer", "Brain", "Capricorn", "Circle", "Claw", "Cloak", "Cloud",
		"Cow", "Crusader", "Defender", "Diamond", "Eraser", "Fever", "Gem", "Gemini", "Goalie", "Gold",
		"Jackal", "Judge", "Knuckle", "Lion", "Lynx", "Ninja", "Ogre", "Omen", "Paper", "Pond",
		"Prayer", "Puck", "Racer", "Refrain", "Riddle", "Ruby", "Ruler", "Scorpion", "Seeker", "Silver",
		"Sphinx", "Spy", "Square", "Steel", "Stranger", "Triangle", "Tsunami", "Vortex", "Warp", "Wig", "Wood"
	};

	/// <summary>
	/// Caps the filtered attempts at 100, so the loop always ends even if Check never accepts a
	/// name.
	/// </summary>
	private const int maxTrials = 100;

	public static string GenerateRandomName(SwearFilter badWords)
	{
		for (int i = 0; i < maxTrials; i++)
		{
			string result = GenerateRandomName();
			// Check sees the name without its space, so "Ice Ninja" is tested as "IceNinja" and
			// the two words are judged joined together.
			if (badWords.Check(result.Replace(" ", string.Empty)))
			{
				return result;
			}
		}
		// Reached only when all 100 candidates failed; this final draw is not passed through the
		// filter.
		return GenerateRandomName();
	}

	private static string GenerateRandomName()
	{
		// Unity's integer Random.Range excludes its upper bound, so the indexes run from 0 to
		// Length-1. That gives 52 × 51 = 2652 possible names.
		return FirstParts[UnityEngine.Random.Range(0, FirstParts.Length)] + " " + SecondParts[UnityEngine.Random.Range(0, SecondParts.Length)];
	}
}
