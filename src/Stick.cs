/*
 * Represents a stick inventory item built from a configuration dictionary. The constructor
 * validates power, requires the game-resource and full-icon names, and builds perks through the
 * given evaluator. DefaultStick looks up a fixed ID in the global inventory and falls back to a
 * locally built stick if it is missing. LoadFullIcon and UnloadFullIcon load and release the full
 * icon resource by name, and FullIcon reads it by that same name.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class Stick : InventoryItem
{
	private const int BenchwarmerID = 1000;

	public const string FullIconLoadedNotification = "StickFullIconLoaded";

	public const int MinStickPower = 1;
	public const int MaxStickPower = 3;

	public readonly string FullStickIconResourceName;

	public readonly string ResourceName;
	public readonly int Power;
	public readonly Perk[] Perks;

	public Stick(Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator) : base(dict, sortOrder)
	{
		Power = dict.Get<int, string, object>("power", 0);
		// An out-of-range power, such as 0 (the default when "power" is absent) or 5, is logged
		// and reset to 1 instead of rejected.
		if (Power < MinStickPower || Power > MaxStickPower)
		{
			Debug.LogWarning("Stick " + Name + " (" + ID + ") has an invalid power");
			Power = MinStickPower;
		}

		// A missing resource name or full icon name throws, so these two keys are mandatory.
		ResourceName = dict.Get<string, string, object>("gameResources", null);
		if (ResourceName == null)
		{
			throw new ArgumentException("Stick " + Name + " (" + ID + ") has no resources");
		}

		FullStickIconResourceName = dict.Get<string, string, object>("fullIcon", null);
		if (FullStickIconResourceName == null)
		{
			throw new ArgumentException("Stick " + Name + " (" + ID + ") has no full icon");
		}

		Perks = Perk.MakePerks(dict.GetList<string>("perks", '\0'), expressionValidator);
	}

	public override int AnalyticsItemType { get { return 2; } }
	
	public static Stick DefaultStick
	{
		get
		{
			// The default stick is the inventory item with BenchwarmerID.
			Stick stick = Belvaren.Instance.Inventory.Get<Stick>(BenchwarmerID);
			if (stick == null)
			{
				// Kind of a hack, but the Benchwarmer should never be deleted. However, if it is somehow, create a new one
				// locally so the game doesn't crash.
				Debug.LogError("Missing default stick");
				// The fallback supplies both mandatory resource keys and a power of 1, so this
				// constructor call passes its own checks.
				return new Stick(new Dictionary<string, object>()
				{
					{"id", BenchwarmerID},
					{"name", "The Benchwarmer"},
					{"icon", "StickIconBenchwarmer"},
					{"fullIcon", "StickIconFullBenchwarmer"},
					{"description", "Standard equipment"},
					{"power", MinStickPower},
					{"gameResources", "StickBenchwarmer"},
				}, 0, new Evaluator());
			}
			return stick;
		}
	}

	/// Returns a value between 0 and 1 representing how powerful this stick is compared to other sticks. 1 being the
	/// max power, and 0 being the lowest.
	public float PowerFrom0To1 { get { return Mathf.InverseLerp(MinStickPower, MaxStickPower, Power); } }

	/// <summary>
	/// Only the default stick reports unlimited use.
	/// </summary>
	public override bool UnlimitedUse { get { return ID == BenchwarmerID; } }

	public Sprite FullIcon { get { return GetResource<Sprite>(FullStickIconResourceName); } }
	public void LoadFullIcon()
	{
		LoadResource(FullStickIconResourceName, FullIconLoadedNotification, loadedObject =>
		{
			// The loaded object must carry an ItemResources component with an Icon; otherwise the
			// callback logs an error and yields null.
			var resources = loadedObject.GetComponent<ItemResources>();
			if (resources == null || resources.Icon == null)
			{
				Debug.LogError("Stick " + Name + " (" + ID + ") is missing its full icon resource.");
				return null;
			}
			return resources.Icon;
		});
	}
	public void UnloadFullIcon()
	{
		UnloadResource(FullStickIconResourceName);
	}
}
