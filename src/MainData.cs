using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Rebar;
using Rebar.Saving;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Rebar.Util;
using Rebar.Sauron;


/// <summary>
///  Holds all the data related to the save game, including identity, preferences and transactions.
/// </summary> 
[System.Serializable]
public class MainData : MainDataBase
{
	private GameData gameData;
	private byte[] gameBytes;

	private PreferencesData preferencesData;
	private byte[] preferencesBytes;

	private MergedTransactionData transactionData;
	private byte[] transactionBytes;

	public MainData( SerializationInfo info, StreamingContext context ) : base( info, context )
	{
		gameBytes = (byte[])info.GetValue( "GameBytes", typeof(byte[]) );
		preferencesBytes = (byte[])info.GetValue( "PreferencesBytes", typeof(byte[]) );
		transactionBytes = (byte[])info.GetValue( "TransactionBytes", typeof(byte[]) );
	}

	/// <summary>
	/// Initializes a new instance of <see cref="MainData" />.
	/// </summary>
	public MainData( SaveGame game, Metadata meta )
		: base( game.Identity, meta )
	{
		gameData = game.GameData;
		preferencesData = game.PreferencesData;
		transactionData = game.Transactions;
	}
	
	public byte[] GameBytes
	{
		get { return ObjectToBytes( gameData, ref gameBytes ); }
	}
	
	public GameData GameData
	{
		get { return BytesToObject( gameBytes, ref gameData ); }
	}
	
	public byte[] PreferencesBytes
	{
		get { return ObjectToBytes( preferencesData, ref preferencesBytes ); }
	}
	
	public PreferencesData PreferencesData
	{
		get { return BytesToObject( preferencesBytes, ref preferencesData ); }
	}
	
	public byte[] TransactionBytes
	{
		get { return ObjectToBytes( transactionData, ref transactionBytes ); }
	}
	
	public MergedTransactionData TransactionData
	{
		get { return BytesToObject( transactionBytes, ref transactionData ); }
	}
	
	public override void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		info.AddValue( "GameBytes", GameBytes, typeof(byte[]) );	
		info.AddValue( "PreferencesBytes", PreferencesBytes, typeof(byte[]) );
		info.AddValue( "TransactionBytes", TransactionBytes, typeof(byte[]) );
		base.GetObjectData( info, context );
	}
	
	/// <summary>
	/// Forces all the sub-data to de-serialize.
	/// </summary>	
	public override void DeserializeAll()
	{
		// Update the identity bytes so that the IdentitiesData -> List<OldIdentityData> replaced types
		// works properly.
		string typeName = "ySystem.Collections.Generic.List`1[[IdentityData, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]]";
		byte[] typeNameBytes = Encoding.UTF8.GetBytes( typeName );
		Func<byte[]> replaceBytes = delegate()
		{
			string replTypeName = "System.Collections.Generic.List`1[["
				+ typeof( OldIdentityData ).AssemblyQualifiedName + "]]";
			byte[] replTypeNameBytes = Encoding.UTF8.GetBytes( replTypeName );

			return GetLengthPrefix(replTypeNameBytes.Length).Concat( replTypeNameBytes ).ToArray();
		};

		byte[] newIdentityBytes = FindAndReplace( IdentityBytes, typeNameBytes, replaceBytes );
		identityBytes = newIdentityBytes;

		base.DeserializeAll();
		BytesToObject( gameBytes, ref gameData );
		BytesToObject( preferencesBytes, ref preferencesData );
		BytesToObject( transactionBytes, ref transactionData );
	}

	/// <summary>
	/// Encodes a length as the 7-bit variable-length prefix that precedes serialized strings.
	/// </summary>
	private byte[] GetLengthPrefix( int length )
	{
		int first = length & 0x7F;
		int second = ( length >> 7 ) & 0x7F;
		int third = ( length >> 14 ) & 0x7F;
		int fourth = ( length >> 21 ) & 0x7F;
		int fifth = ( length >> 28 ) & 0x07;

		if( fifth > 0 )
		{
			return new byte[] { (byte)( first | 0x80 ), (byte)( second | 0x80 ), (byte)( third | 0x80 ), (byte)( fourth | 0x80 ), (byte)fifth };
		}
		if( fourth > 0 )
		{
			return new byte[] { (byte)( first | 0x80 ), (byte)( second | 0x80 ), (byte)( third | 0x80 ), (byte)fourth };
		}
		if( third > 0 )
		{
			return new byte[] { (byte)( first | 0x80 ), (byte)( second | 0x80 ), (byte)third };
		}
		if( second > 0 )
		{
			return new byte[] { (byte)( first | 0x80 ), (byte)second };
		}
		return new byte[] { (byte)first };
	}

	/// <summary>
	/// Replaces every occurrence of the given bytes. Returns the original array if nothing was found.
	/// </summary>
	private byte[] FindAndReplace( byte[] array, byte[] findBytes, Func<byte[]> replaceBytesGetter )
	{
		byte[] replacement = null;
		MemoryStream stream = null;
		int copiedUpTo = 0;
		for( int i = 0; i <= array.Length - findBytes.Length; i++ )
		{
			bool found = true;
			for( int j = 0; j < findBytes.Length; j++ )
			{
				if( array[ i + j ] != findBytes[ j ] )
				{
					found = false;
					break;
				}
			}

			if( found )
			{
				if( stream == null )
				{
					stream = new MemoryStream();
				}
				stream.Write( array, copiedUpTo, i - copiedUpTo );
				i += findBytes.Length;
				copiedUpTo = i;
				i--;
				if( replacement == null )
				{
					replacement = replaceBytesGetter();
				}
				stream.Write( replacement, 0, replacement.Length );
			}
		}

		if( stream != null )
		{
			stream.Write( array, copiedUpTo, array.Length - copiedUpTo );
			byte[] result = stream.ToArray();
			stream.Dispose();
			return result;
		}
		return array;
	}

	/// <summary>
	/// For when rebarEnableMergingSaveGamesMode is active. Removes the bytes that we could potentially delete
	/// for space-savings because they won't even matter.
	/// </summary>
	public override void ClearBytesForMerge()
	{
		base.ClearBytesForMerge();
		if( transactionData == null )
		{
			throw new InvalidOperationException(
				"Clearing bytes will result in an invalid object without transaction data or bytes" );
		}
		transactionBytes = null;
	}

	public override void ClearDataForDiff()
	{
		base.ClearDataForDiff();
		if( gameBytes == null || preferencesBytes == null || transactionBytes == null )
		{
			throw new InvalidOperationException(
				"Clearing data will result in an invalid object without data or bytes for one or more of game, preferences, transactions" );
		}
		gameData = null;
		preferencesData = null;
		transactionData = null;
	}

	public override bool DataIdenticalExceptMetadata( MainDataBase otherBase )
	{
		MainData otherData = otherBase as MainData;
		if( otherData == null ) { return false; }

		return (
			base.DataIdenticalExceptMetadata( otherBase ) &&
			compareBytes( GameBytes, otherData.GameBytes ) &&
			compareBytes( PreferencesBytes, otherData.PreferencesBytes ) &&
			compareBytes( TransactionBytes, otherData.TransactionBytes )
		);
	}

	/// <summary>
	/// Creates the binary formatter, with a type binder and a surrogate for identity data.
	/// </summary>
	/// <returns>The binary formatter.</returns>
	protected override BinaryFormatter CreateBinaryFormatter()
	{
		BinaryFormatter formatter = new BinaryFormatter();
		formatter.Binder = new ReplacedTypeBinder();
		
		SurrogateSelector selector = new SurrogateSelector();
		selector.AddSurrogate(typeof(IdentityData), new StreamingContext( StreamingContextStates.All ), new IdentityDataSerializationSurrogate() );

		formatter.SurrogateSelector = selector;

		return formatter;
	}


	/// <summary>
	/// Even after renaming classes, the serialized data remembers the old type names.
	/// This makes sure that it gets parsed into new classes.
	/// </summary>
	private class ReplacedTypeBinder : SaveDataBinder
	{
		public ReplacedTypeBinder()
		{
		}

		public override Type BindToType( string assemblyName, string typeName )
		{
			if( typeName == "IdentitiesData" )
			{
				return typeof( IdentityData );
			}

			// the name clash with belvaren means that we lose type information,
			// so just always assume IdentityData[] is the old data, and not the new
			// observation: the list serialization seems to lose the type information too!
			// specifically, it's no longer "IdentityData[]"
			if( typeName == "IdentityData" || typeName == "Metadata" || typeName == "IdentityData[]" )
			{
				if( typeName == "IdentityData" ) { return typeof( OldIdentityData ); }
				else if( typeName == "Metadata" ) { return typeof( Metadata ); }
				else if( typeName == "IdentityData[]" ){ return typeof ( OldIdentityData[] ); }
			}

			return base.BindToType( assemblyName, typeName );
		}
	}

	/// <summary>
	/// Basically a copy of IdentityData. We need to copy the entire class so that we can bind to the old
	/// version of the serialized class, because MainData was serilaized before the class renaming.
	/// This is not just a copy of IdentityData, since we had to remove inheritence (because of the renaming),
	/// but we can keep this class up-to-date as if it were a derived class.
	/// </summary>
	[System.Serializable]
	private
	class OldIdentityData
	{
		public string Provider;
		public string ID;
	}

	// I initially unserialized this stuff with a custom class and binder, but that changes all the
	// IdentityData types into OldIdentitydata for whatever reason, even though this is what the serialized
	// version of identities was back then. We can un-serialize with a serialization binder, but then the OldIdentitydata
	// would serialize back into an IdentitiesData object. Thus we must make our own serialication surrogate.
	private class IdentityDataSerializationSurrogate : ISerializationSurrogate
	{
		public void GetObjectData( Object obj, SerializationInfo info, StreamingContext context )
		{
			IdentityData data = (IdentityData)obj;
			info.AddValue( "Provider", data.Provider );
			info.AddValue( "ID", data.ID );
			info.AddValue( "IdentityName", data.IdentityName );
		}

		Object ISerializationSurrogate.SetObjectData( Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector )
		{
			IdentityData data = (IdentityData)obj;
			try
			{
				data.Provider = info.GetString( "Provider" );
				data.ID = info.GetString( "ID" );
				data.IdentityName = info.GetString( "IdentityName" );
			}
			catch( SerializationException )
			{
				// Older saves stored a list of identities and a dictionary of identity names.
				System.Collections.Generic.List<OldIdentityData> firstOld = (System.Collections.Generic.List<OldIdentityData>)info.GetValue( "Identities", typeof( System.Collections.Generic.List<OldIdentityData> ) );
				if( firstOld.Count > 0 )
				{
					OldIdentityData first = firstOld[ 0 ];
					data.Provider = first.Provider;
					data.ID = first.ID;
				}
				// assumption: IdentityNames is Dictionary<string, string>
				var dict = (System.Collections.Generic.Dictionary<string,string>)info.GetValue( "IdentityNames", typeof( SerializableDictionary<string,string> ) );
				if( data.Provider != null )
				{
					data.IdentityName = dict.Get( data.Provider, (string)null );
				}
			}
			return data;
		}
	}
}
