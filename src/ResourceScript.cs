using UnityEngine;

/// <summary>
/// Utility class for providing assets that can be serialized, in addition to normal serializable C# fields
/// like int, etc
/// </summary>
public class ResourceScript : MonoBehaviour
{
	/// <summary>
	/// Slot positions act as persistent keys in serialized data. Moving a constant in a subclass
	/// would make it read a different object.
	/// </summary>
	[SerializeField]
	private Object[] storage;
	
	/// <summary>
	/// Get an item of the type T, stored at the specified index
	/// </summary>
	/// <param name='index'>
	/// 
	/// An index to retrieve an item from. This is like an enum, meaning that each index describes a specific kind
	/// of object, and indexes should never be added, removed, or reordered. Entirely avoiding defining values
	/// for the indexes is the safest practice.
	/// </param>
	protected T FetchItem<T>(int index) where T : Object
	{
		#pragma warning disable
		// A missing array or an index past the end yields null instead of throwing.
		if (storage == null || index >= storage.Length) return default(T);
		#pragma warning restore
		
		return storage[index] as T;
	}
	
	/// <summary>
	/// Set the value of an item in storage
	/// </summary>
	/// <param name='index'>
	/// The index to store the item at
	/// </param>
	/// <param name='value'>
	/// The object to store at the index. Indexes that have not had items stored at them can be null...
	/// starting at those indices, but items stored AFTER previously stored items cannot be null,
	/// since all storage must be contiguous.
	/// </param>
	protected void StoreItem(int index, Object value)
	{
		// Grows the array to index + 1 and leaves any gap as null. For example, storing at 4 into
		// empty storage gives length 5.
		if (storage == null)
			storage = new Object[index + 1];
		if (index >= storage.Length)
			System.Array.Resize(ref storage, index + 1);
		storage[index] = value;
	}
}
