/*
 * Types for saved game data: a main save record carrying metadata and the identity of the saver,
 * each held either as an object or as BinaryFormatter bytes. MainDataBase builds whichever form is
 * missing when a property is read and caches it, so each field moves between object and byte form
 * lazily. Its custom serialization writes only the byte forms. Reading bytes uses a formatter with
 * SaveDataBinder, while writing uses a plain one. The merge and diff helpers drop one form of the
 * identity and need the other form to be present.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

namespace Rebar.Saving
{
	[Serializable]
	public class IdentityData
	{
		public string Provider;
		public string ID;
		public string IdentityName;

		public IdentityData()
		{
		}

		public override string ToString()
		{
			return string.Format("[IdentityData: Provider={0}, ID={1}, IdentityName={2}]", Provider, ID, IdentityName);
		}
	}

	/// <summary>This must be a class, not a struct, so we can compare two instances for reference equality.</summary>
	[Serializable]
	public class MainDataBase : ISerializable
	{
		private Metadata metadata;
		private byte[] metaBytes;
		private IdentityData identityData;
		protected byte[] identityBytes;

		/// <summary>
		/// Called during deserialization: only the byte arrays are restored, and the objects stay
		/// null until a property or DeserializeAll rebuilds them.
		/// </summary>
		public MainDataBase(SerializationInfo info, StreamingContext context)
		{
			metaBytes = (byte[]) info.GetValue("MetaBytes", typeof(byte[]));
			try {
				identityBytes = (byte[]) info.GetValue("IdentityBytes", typeof(byte[]));
			} catch(SerializationException) {
				// Old versions used the wrong key name
				identityBytes = (byte[]) info.GetValue("IdentitiesBytes", typeof(byte[]));
			}
		}

		public MainDataBase(IdentityData identity, Metadata meta)
		{
			identityData = identity;
			metadata = meta;
		}

		/// <summary>
		/// Each property returns the cached form or builds it from the other form. Once bytes
		/// exist, later edits to the object no longer show up in them.
		/// </summary>
		public byte[] MetaBytes { get { return ObjectToBytes(metadata, ref metaBytes); } }
		public Metadata Metadata { get { return BytesToObject(metaBytes, ref metadata); } }
		public byte[] IdentityBytes { get { return ObjectToBytes(identityData, ref identityBytes); } }
		public IdentityData IdentityData { get { return BytesToObject(identityBytes, ref identityData); } }
	
		/// <summary>
		/// Returns the cached object untouched when one exists. Otherwise it deserializes the
		/// bytes. If the result is not a T, an error is logged, and the cast then throws.
		/// </summary>
		protected T BytesToObject<T>(byte[] bytes, ref T obj)
			where T : class
		{
			if(obj == null)
			{
				using(MemoryStream stream = new MemoryStream(bytes))
				{
					BinaryFormatter binForm = CreateBinaryFormatter();
					object deserialized = binForm.Deserialize(stream);

					obj = deserialized as T;
					if(obj == null)
					{
						Debug.LogError("Trying to deserialize a " + typeof(T) + ", but instead got a " + (deserialized == null ? "(null)" : deserialized.GetType().ToString()) + ": " + deserialized);
						obj = (T)deserialized;
					}
				}
			}

			return obj;
		}

		/// <summary>
		/// Serializes only when no bytes are cached yet.
		/// </summary>
		protected byte[] ObjectToBytes<T>(T obj, ref byte[] bytes)
		{
			if(bytes == null) {
				using (MemoryStream stream = new MemoryStream()) {
					BinaryFormatter binForm = new BinaryFormatter();
					binForm.Serialize(stream, obj);

					bytes = stream.ToArray();
				}
			}

			return bytes;
		}

		/// <summary>
		/// Reading the properties rather than the fields creates any missing bytes before they are
		/// written.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only bytes are serialized, so force lazy loading to avoid data loss.
			info.AddValue("MetaBytes", MetaBytes, typeof(byte[]));
			info.AddValue("IdentityBytes", IdentityBytes, typeof(byte[]));
		}

		public virtual void DeserializeAll()
		{
			BytesToObject(metaBytes, ref metadata);
			BytesToObject(identityBytes, ref identityData);
		}

		/// <summary>
		/// The identity object must remain so that IdentityBytes can rebuild the bytes later.
		/// Metadata is left as it is.
		/// </summary>
		public virtual void ClearBytesForMerge()
		{
			if (identityData == null)
				throw new InvalidOperationException("Clearing bytes will result in an invalid object without identity data or bytes");
			
			identityBytes = null;
		}

		/// <summary>
		/// The inverse of ClearBytesForMerge: the bytes must remain so that the object can be
		/// rebuilt.
		/// </summary>
		public virtual void ClearDataForDiff()
		{
			if (identityBytes == null)
				throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for identity");
			
			identityData = null;
		}

		/// <summary>
		/// Metadata is ignored. Two records match when their serialized identities are equal byte
		/// for byte, and this builds the bytes if they are missing.
		/// </summary>
		public virtual bool DataIdenticalExceptMetadata(MainDataBase other)
		{
			if (other == null)
				return false;

			return compareBytes(IdentityBytes, other.IdentityBytes);
		}

		protected virtual BinaryFormatter CreateBinaryFormatter()
		{
			return new BinaryFormatter { Binder = new SaveDataBinder() };
		}

		/// <summary>
		/// Both arrays must be non-null. A length mismatch returns false before any byte is
		/// checked.
		/// </summary>
		protected bool compareBytes(byte[] b1, byte[] b2)
		{
			if(b1.Length != b2.Length)
				return false;

			for(int i=0; i<b1.Length; i++)
			{
				if(b1[i] != b2[i])
					return false;
			}

			return true;
		}
	}

	[Serializable]
	public class Metadata
	{
		public string SavingDeviceName;
		public DateTime SaveDate;
		public int AppVersion;
		public int MinAppVersion;

		/// <summary>
		/// Stamps the local time and the static device name. DeviceNameAtLaunch keeps its
		/// placeholder text unless it is set before construction.
		/// </summary>
		public Metadata(int currentAppVersion, int currentMinAppVersion)
		{
			AppVersion = currentAppVersion;
			MinAppVersion = currentMinAppVersion;
			SaveDate = DateTime.Now;
			SavingDeviceName = DeviceNameAtLaunch;
		}

		public static string DeviceNameAtLaunch = "Error, Uninitialized";

		public override string ToString()
		{
			return string.Format("[Metadata: SaveDate={0}, SavingDeviceName={1}, AppVersion={2}, MinAppVersion={3}]", SaveDate, SavingDeviceName, AppVersion, MinAppVersion);
		}
	}
}
