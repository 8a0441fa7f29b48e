/*
 * Lists the stick or puck inventory items shown in a scroll view: those the player owns, those
 * with a store entry, and the default puck and stick. The list is built on first request and then
 * cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Ui;
using Rebar.Util;

public class DynamicContentInventoryView : DynamicContentScrollView
{
	public GameSceneController Controller;
	private InventoryItem[] items;
	public string Type;

	protected override object[] Items
	{
		get { return GetItems(); }
	}

	private System.Type GetSystemType()
	{
		switch (Type)
		{
			case "Stick":
				return typeof(Stick);
			case "Puck":
				return typeof(Puck);
		}

		// Any Type other than "Puck", including null or an unknown string, falls back to sticks.
		return typeof(Stick);
	}

	public InventoryItem[] GetItems()
	{		
		// The array is built once, and later calls return the same array even if the inventory or
		// store has changed.
		if(items == null)
		{
			var searchedType = GetSystemType();
            var familyItems = Belvaren.Inventory.GetItems(searchedType);
            
            var list = new List<InventoryItem>();
            
            var saveGame = Controller.SaveGame;
            var game = Controller.Game;
            var inventory = saveGame.Inventory;
            
            var defaultPuck = Puck.DefaultPuck;
            var defaultStick = Stick.DefaultStick;

			foreach(InventoryItem item in familyItems)
			{
				// An item is kept if any one test passes, so an unowned stick that has a store
				// entry is still listed.
				if (inventory[item.ID] > 0 || 
					item.GetStoreItem(Belvaren, saveGame, game) != null ||
					item == defaultPuck ||
					item == defaultStick)
				{
					list.Add(item);
				}
			}

			items = list.ToArray();
		}
		
		return items;
	}
}
