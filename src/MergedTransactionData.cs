using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Sauron;


/// <summary>
/// This class tracks transactions and creates an actual total, as well as
/// being able to combine transactions from other sources.
/// </summary>
[System.Serializable]
public class MergedTransactionData
{
	/// <summary>
	/// Reserved key in KnownBalances for the summed Tapjoy amount. It shares the cache with item
	/// IDs, so no item may use this ID.
	/// </summary>
	private const int TapjoyBalanceID = -3;

	private List<TransactionData> Transactions
		= new List<TransactionData>();

	[System.Serializable]
	public class TapjoyData : IEquatable<TapjoyData>
	{
		public SecureValue ZeroValue = 0;
		public SecureValue Earned = 0;

		bool IEquatable<TapjoyData>.Equals( TapjoyData other )
		{
			if( other == null ) { return false; }
			return ( (int)other.ZeroValue == (int)ZeroValue && (int)other.Earned == (int)Earned );
		}

		public override string ToString()
		{
			return string.Format("[TapjoyData: ZeroValue={0}, Earned={1}]", ZeroValue, Earned);
		}
	}

	// a map of hashed device IDs to the total TapJoyPPA granted on the device
	public SerializableDictionary<string,TapjoyData> TapjoyBalances
		= new SerializableDictionary<string, TapjoyData>();

	/// <summary>
	/// The caches are not serialized and are created on first use. After loading they start empty
	/// and are rebuilt from Transactions.
	/// </summary>
	[System.NonSerialized]
	private Dictionary<int,SecureValue> knownBalances;

	private Dictionary<int,SecureValue> KnownBalances
	{
		get
		{
			if( knownBalances == null )
			{
				knownBalances = new Dictionary<int, SecureValue>();
			}
			return knownBalances;
		}
	}

	[NonSerialized]
	private Dictionary<int,DateTime> knownExpirationDates;

	private Dictionary<int,DateTime> KnownExpirationDates
	{
		get
		{
			if( knownExpirationDates == null )
			{
				knownExpirationDates = new Dictionary<int,DateTime>();
			}
			return knownExpirationDates;
		}
	}

	public void Merge( MergedTransactionData currencyData )
	{
		// Transactions are deduplicated by Identifier. Newly added identifiers are tracked too, so
		// duplicates within the incoming list are also skipped.
		HashSet<string> existingIdentifiers = new HashSet<string>();
		foreach( TransactionData existingTransaction in this.Transactions )
		{
			existingIdentifiers.Add( existingTransaction.Identifier );
		}

		foreach( TransactionData newTransactionData in currencyData.Transactions )
		{
			if( !existingIdentifiers.Contains( newTransactionData.Identifier ) )
			{
				existingIdentifiers.Add( newTransactionData.Identifier );
				this.Transactions.Add( newTransactionData );
			}
		}

		foreach( string deviceID in currencyData.TapjoyBalances.Keys )
		{
			if( this.TapjoyBalances.ContainsKey( deviceID ) )
			{
				TapjoyData to = this.TapjoyBalances[ deviceID ];
				TapjoyData from = currencyData.TapjoyBalances[ deviceID ];
				// Per device, Earned and ZeroValue each take the larger value on their own, so
				// merging the same data twice changes nothing.
				to.Earned = Mathf.Max( to.Earned, from.Earned );
				to.ZeroValue = Mathf.Max( to.ZeroValue, from.ZeroValue );
			}
			else
			{
				// The incoming TapjoyData object itself is stored, not a copy.
				this.TapjoyBalances[ deviceID ] = currencyData.TapjoyBalances[ deviceID ];
			}
		}

		// Any merged entry may change balances or expiry dates, so all cached results are dropped.
		KnownBalances.Clear();
		KnownExpirationDates.Clear();
	}

	public int GetTotalPremiumCurrency()
	{
		// Sums Tapjoy earnings over all devices plus the balance of item -1.
		return GetTapjoyMergedCurrency() + GetInventory( -1 );
	}

	public int GetTapjoyMergedCurrency()
	{
		SecureValue ret;
		if( !KnownBalances.TryGetValue( TapjoyBalanceID, out ret ) )
		{
			int amt = 0;
			foreach( var tapjoyData in TapjoyBalances.Values )
			{
				amt += tapjoyData.Earned;
			}
			KnownBalances[ TapjoyBalanceID ] = ret = amt;
		}
		return ret;
	}

	public int GetInventory( int itemID )
	{
		SecureValue ret;
		// A balance is the sum of every transaction's amount for the ID. It stays cached until
		// AddTransaction touches the ID, or a merge or clear drops the cache.
		if( !KnownBalances.TryGetValue( itemID, out ret ) )
		{
			int amt = 0;
			foreach( TransactionData aTransaction in Transactions )
			{
				amt += aTransaction[ itemID ];
			}
			KnownBalances[ itemID ] = ret = amt;
		}
		return ret;
	}

	/// <summary>
	/// Calculates the new expiration time by chronologically transacting the
	/// history of transactions for the given ID.
	/// </summary>
	/// <returns>The expiration time.</returns>
	/// <param name="expirableID">Expirable ID.</param>
	/// <param name="expirableDuration">Expirable duration, as a number of seconds.</param>
	public DateTime GetExpirationTime( int expirableID, long expirableDuration )
	{
		DateTime ret;
		// Cached by ID alone. A later call with another duration gets the first result until the
		// entry is cleared.
		if( !KnownExpirationDates.TryGetValue( expirableID, out ret ) )
		{
			List<DateTime> times = new List<DateTime>();
			foreach( TransactionData transaction in Transactions )
			{
				foreach( int itemID in transaction.ExpirableItems )
				{
					if( itemID == expirableID )
					{
						times.Add( transaction.TransactionDate );
					}
				}
			}
			// Sorted because the stacking below depends on time order, and Merge appends
			// transactions at the end.
			times.Sort();

			// Purchases stack. One made before the current expiry extends it by one duration; a
			// later one starts a new period. With 3600 s and purchases at 10:00, 10:30 and 13:00,
			// expiry becomes 11:00, then 12:00, then 14:00. With no purchases the result is
			// DateTime.MinValue.
			DateTime expirationTime = DateTime.MinValue;
			foreach( DateTime time in times )
			{
				if( time < expirationTime )
				{
					expirationTime = expirationTime.AddSeconds( expirableDuration );
				}
				else
				{
					expirationTime = time.AddSeconds( expirableDuration );
				}
			}
			KnownExpirationDates[ expirableID ] = ret = expirationTime;
		}
		return ret;
	}

	public int Count
	{
		get { return Transactions.Count; }
	}

	public void AddTransaction( TransactionData txData )
	{
		foreach( TransactionData existingTransaction in Transactions )
		{
			// A repeated Identifier is ignored and leaves the caches untouched.
			if( existingTransaction.Identifier == txData.Identifier ) { return; }
		}
		
		Transactions.Add( txData );

		// Only the cached entries this transaction affects are dropped.
		foreach( var entry in txData.Contents )
		{
			KnownBalances.Remove( entry.Key );
		}

		foreach( int itemID in txData.ExpirableItems )
		{
			KnownExpirationDates.Remove( itemID );
		}
	}

	/// <summary>
	/// Clears the transactions and updates the expiration dates of the affected items.
	/// </summary>
	/// <param name="saveGame">Save game.</param>
	public void ClearTransactions( SaveGame saveGame )
	{
		// The list is copied and emptied before expiry dates are updated, so anything reading this
		// object during UpdateExpirationDate sees no transactions.
		KnownBalances.Clear();
		KnownExpirationDates.Clear();
		var oldTx = new List<TransactionData>( Transactions );
		Transactions.Clear();

		foreach( TransactionData data in oldTx )
		{
			foreach( int itemID in data.ExpirableItems )
			{
				EphemeralInventoryItem item = Belvaren.Instance.EphemeralInventory.Get( itemID );
				if( item != null )
				{
					item.UpdateExpirationDate( saveGame );
				}
			}
		}
	}

	// Adjust the max POSSIBLE tapjoy amount given, determines if they are
	// allowed to have more FREE money
	// returns an amount to give them to keep things consistent
	public int SetTapjoyTotal( int newTotalAmountAwardedForOffers )
	{
		string androidID = DeviceUID.GetAndroidID();
		TapjoyData data;

		int toGive = 0;
		// On a device's first report, the reported total becomes the baseline and nothing is
		// given.
		if( !TapjoyBalances.TryGetValue( androidID, out data ) )
		{
			data = new TapjoyData();
			data.ZeroValue = newTotalAmountAwardedForOffers;
		}
		
		// Example: baseline 50 and new total 80 gives 30; Earned grows by 30 and the baseline
		// becomes 80. A total at or below the baseline gives 0.
		if( data.ZeroValue < newTotalAmountAwardedForOffers )
		{
			toGive = newTotalAmountAwardedForOffers - data.ZeroValue;
			data.Earned += toGive;
			data.ZeroValue = newTotalAmountAwardedForOffers;
		}

		TapjoyBalances[ androidID ] = data;
		// Earned may have changed, so the cached Tapjoy sum is dropped.
		KnownBalances.Remove( TapjoyBalanceID );
		return toGive;
	}

	/// <summary>
	/// This method should never modify the validity of this object. It does not really make sense
	/// for saves to become more invalid, so at very best, it could log the failing invariants.
	/// </summary>
	public bool Validate()
	{
		// Computes and caches the total. Always returns true.
		GetTotalPremiumCurrency();
		return true;
	}

	public void CollectDifferences( MergedTransactionData originalTransactions, List<Difference> differences, string prefix )
	{
		Difference.AddForEachListItemDifferent( differences,
			prefix, "Transactions",
			originalTransactions.Transactions,
			this.Transactions );

		Difference.AddForEachDictionaryEntryDifferent( differences,
			prefix, "TapjoyBalances",
			originalTransactions.TapjoyBalances,
			this.TapjoyBalances );
	}

	public override string ToString ()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append( "{" );
		
		foreach( TransactionData data in Transactions )
		{
			builder.AppendFormat( "{0}, ", data );
		}
		
		if( Transactions.Count > 0 )
		{
			builder.Remove( builder.Length - 2, 2 );
		}
		
		builder.Append( "}" );
		
		return string.Format("[MergedTransactionData: Transactions={0}, TapjoyBalances={1}]", builder, TapjoyBalances);
	}
}
