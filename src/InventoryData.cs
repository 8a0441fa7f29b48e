using System;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

/// <summary>
/// A record of the items that the player possesses.
/// </summary>
[ System.Serializable ]
public class InventoryData : ISerializable
{
	/// <summary>
	/// Item 1 starts with 6 earned. HasNontrivialData treats exactly this single entry as the
	/// untouched starting state.
	/// </summary>
	private const int InitialItemID = 1;
	private const int InitialItemCount = 6;

	private SerializableDictionary<int,SecureValue> inventoryEarned;
	private SerializableDictionary<int,SecureValue> inventorySpent;

	/// <summary>
	/// Initializes a new instance of the <see cref="InventoryData"/> class.
	/// </summary>
	public InventoryData()
	{
		inventoryEarned = new SerializableDictionary<int,SecureValue>
		{
			{ InitialItemID, InitialItemCount }
		};
		inventorySpent = new SerializableDictionary<int,SecureValue>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="InventoryData"/> class
	/// from the given serialization info.
	/// </summary>
	/// <param name="info">Serialization info.</param>
	/// <param name="context">Context.</param>
	public InventoryData (SerializationInfo info, StreamingContext context)
	{
		// Seeded with the same default before reading, so stored pairs overwrite it. A save whose
		// arrays lack item 1 still ends up with 6 of it.
		inventoryEarned = new SerializableDictionary<int,SecureValue>
		{
			{ InitialItemID, InitialItemCount }
		};
		inventorySpent = new SerializableDictionary<int,SecureValue>();
		// ReadDict throws SerializationException when an array is null or the two lengths differ,
		// so a damaged save fails to load instead of loading partly.
		ReadDict( info, inventoryEarned, "earned" );
		ReadDict( info, inventorySpent, "spent" );
	}

	/// <summary>
	/// Gets the number of earned items to the specified item ID.
	/// </summary>
	/// <returns>The earned items for the ID.</returns>
	/// <param name="id">ID of the item.</param>
	public int GetEarned( int id )
	{
		// Unknown IDs read as 0 instead of throwing.
		return inventoryEarned.Get( id, (SecureValue)0 );
	}

	/// <summary>
	/// Sets the number of earned items for the given item ID.
	/// </summary>
	/// <param name="id">ID of the item.</param>
	/// <param name="amount">Amount of items.</param>
	public void SetEarned( int id, int amount )
	{
		inventoryEarned[ id ] = amount;
	}

	/// <summary>
	/// Gets the number of items spent for the given item ID.
	/// </summary>
	/// <returns>The items spent for the ID.</returns>
	/// <param name="id">ID of the item.</param>
	public int GetSpent( int id )
	{
		return inventorySpent.Get( id, (SecureValue)0 );
	}

	/// <summary>
	/// Sets the number of items spent for the given item ID.
	/// </summary>
	/// <param name="id">ID of the item.</param>
	/// <param name="amount">Amount of items.</param>
	public void SetSpent( int id, int amount )
	{
		inventorySpent[ id ] = amount;
	}

	/// <summary>
	/// The indexer read of item 1 relies on both constructors seeding it, and no shown code removes
	/// entries. Any second key, any spent entry, or a changed count for item 1 counts as player
	/// data.
	/// </summary>
	public bool HasNontrivialData()
	{
		// Check if there are item counts that are not in the inventoryEarned,
		// has an inventorySpent, or has an inventoryEarned that is not our initial value.
		bool nonTrivialInventory = inventoryEarned.Count != 1 ||
			inventorySpent.Count > 0 ||
			(int)inventoryEarned[ InitialItemID ] != InitialItemCount;

		return nonTrivialInventory;
	}

	public bool DiffersFrom( InventoryData other )
	{
		// Sizes are compared first, so the key loops only need to look one way. Equal sizes plus
		// every key found with an equal value means identical contents.
		if( inventoryEarned.Count != other.inventoryEarned.Count )
		{
			return true;
		}
		
		if( inventorySpent.Count != other.inventorySpent.Count )
		{
			return true;
		}
		
		foreach( int id in inventoryEarned.Keys )
		{
			if( !other.inventoryEarned.ContainsKey( id ) || (int)inventoryEarned[ id ] != (int)other.inventoryEarned[ id ] )
			{
				return true;
			}
		}
		
		foreach( int id in inventorySpent.Keys )
		{
			if( !other.inventorySpent.ContainsKey( id ) || (int)inventorySpent[ id ] != (int)other.inventorySpent[ id ] )
			{
				return true;
			}
		}
		
		return false;
	}

	public void CollectDifferences( InventoryData originalInventory, List<Difference> differences, string prefix )
	{
		// Shows item names where the item is known and falls back to the numeric ID otherwise.
		Func<int,string> keyStringFunc = delegate( int i )
		{
			Item itm = Belvaren.Instance.Inventory.Get( i );
			return( itm != null ) ? itm.Name : i.ToString();
		};
		
		// Each value is shown next to the given save game's current balance for that key.
		Func<SaveGame,int,SecureValue,string> stringFunc = delegate( SaveGame game, int key, SecureValue i )
		{
			return i.ToString() + " (balance:" + game.Inventory[ key ] + ")";
		};
		
		Difference.AddForEachDictionaryEntryDifferent( differences,
			prefix, "InventoryEarned",
			originalInventory.inventoryEarned,
			this.inventoryEarned,
			keyStringFunc,
			stringFunc
		);
		
		Difference.AddForEachDictionaryEntryDifferent( differences,
			prefix, "InventorySpent",
			originalInventory.inventorySpent,
			this.inventorySpent,
			keyStringFunc,
			stringFunc
		);
	}

	public bool Validate()
	{
		return( inventoryEarned != null && inventorySpent != null );
	}

	public void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		WriteDict( info, inventoryEarned, "earned" );
		WriteDict( info, inventorySpent, "spent" );
	}

	private static void WriteDict( SerializationInfo info, SerializableDictionary<int,SecureValue> dict, string prefix )
	{
		// Keys and values go into two parallel arrays. Index i in one pairs with index i in the
		// other, and ReadDict relies on that pairing.
		int count = dict.Count;
		int[] keys = new int[ count ];
		int[] values = new int[ count ];
		int i = 0;
		foreach( KeyValuePair<int,SecureValue> entry in dict )
		{
			keys[ i ] = entry.Key;
			values[ i ] = entry.Value;
			i += 1;
		}
		
		info.AddValue( prefix + "_keys", keys, typeof( int[] ) );
		info.AddValue( prefix + "_values", values, typeof( int[] ) );
	}

	private static void ReadDict( SerializationInfo info, SerializableDictionary<int,SecureValue> dict, string prefix )
	{
		int[] keys = info.GetValue( prefix + "_keys", typeof( int[] ) ) as int[];
		int[] values = info.GetValue( prefix + "_values", typeof( int[] ) ) as int[];
		
		if( keys == null || values == null || keys.Length != values.Length )
		{
			throw new SerializationException( "Inventory data has invalid data stored." );
		}

		int len = keys.Length;
		for ( int i = 0; i < len; i++ )
		{
			// Uses assignment, not Add, so a key repeated in the arrays keeps its last value
			// instead of throwing.
			dict[ keys[i] ] = values[ i ];
		}
	}

	private static void DictToString( StringBuilder builder, SerializableDictionary<int,SecureValue> dict )
	{
		foreach( int id in dict.Keys )
		{
			InventoryItem source = Belvaren.Instance.Inventory.Get( id );
			
			string sourceName = ( source != null ) ? source.Name : "Unknown Item (" + id + ")";
			builder.AppendFormat( "{0}={1}, ", sourceName, dict[ id ] );
		}
		
		// Trims only when at least one "name=value, " was appended, so an empty dictionary leaves
		// empty braces.
		if( dict.Count > 0 )
		{
			// remove the last ", "
			builder.Remove( builder.Length - 2, 2 );
		}
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder( "[InventoryEarned: {" );
		
		DictToString( builder, inventoryEarned );
		
		builder.Append( "}, InventorySpent: {" );
		
		DictToString( builder, inventorySpent );
		
		builder.Append( "}]" );
		return builder.ToString();
	}
}
