/*
 * Inventory puck read from config; it must name a game resource, and its perks are built with the
 * given evaluator. DefaultPuck looks up a fixed ID and builds a fallback in memory if the
 * inventory lacks it. Only that ID has unlimited use.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class Puck : InventoryItem
{
	private const int OlFaithfulID = 2000;

	public readonly string ResourceName;
	public readonly Perk[] Perks;

	public Puck( Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator ) : base(dict, sortOrder)
	{
		this.ResourceName = dict.Get<string>("gameResources", null);
		// A missing "gameResources" throws, so config holding such a puck fails to load.
		if ( this.ResourceName == null ) {
			throw new System.ArgumentException("Puck " + this.Name + " (" + this.ID + ") has no resources");
		}
		
		this.Perks = Perk.MakePerks(dict.GetList<string>("perks"), expressionValidator);
	}
	
	public override int AnalyticsItemType { get { return 3; } }
	
	public static Puck DefaultPuck {
		get {
			Puck puck = Belvaren.Instance.Inventory.Get<Puck>(OlFaithfulID);
			if ( puck == null ) {
				Debug.LogError("Missing default puck");
				// The fallback is built anew on each call and is not added to the inventory.
				return new Puck(new Dictionary<string, object>() {
					{ "id", OlFaithfulID },
					{ "name", "Ol' Faithful" },
					{ "icon", "PuckIconOlFaithful" },
					{ "description", "Standard equipment" },
					{ "gameResources", "PuckOlFaithful" }
				}, 0, new Evaluator());
			} else {
				return puck;
			}
		}
	}
	
	// The default puck can be used unlimitedly to avoid deadlocks when there are no other pucks available.
	public override bool UnlimitedUse { get { return this.ID == OlFaithfulID; } }
}
