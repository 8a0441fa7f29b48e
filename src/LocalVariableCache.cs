using System;
using System.Collections.Generic;
using System.IO;
using Rebar.Util;
using UnityEngine;

// Simple cache that helps reduce the number of identical variables that get sent.
public class LocalVariableCache
{
	/// <summary>
	/// Maps a variable ID to the last value reported for it, and is kept across runs in the
	/// persistent data folder.
	/// </summary>
	private SerializableDictionary<int, int> variableCache;

	public static LocalVariableCache Instance { get; private set; }
	static LocalVariableCache()
	{
		Instance = new LocalVariableCache();
	}

	LocalVariableCache()
	{
		LoadFromFile();
	}

	// Check if this local variable's value is in the cache.
	// Keeps the cache updated.
	public bool ShouldSend(ulong variableID, int value)
	{
		int cachedValue;
		if (variableCache.TryGetValue((int)variableID, out cachedValue)) 
		{
			if (value == cachedValue) 
			{
				return false;
			}
		}

		// A new ID and a changed value both land here, so a value is recorded as sent before the
		// caller has actually sent it.
		variableCache[(int)variableID] = value;
		return true;
	}

	void LoadFromFile()
	{
		try
		{
			string filePath = Path.Combine(ApplicationUtils.PersistentDataPath, "LocalVariableCache");
			// Create the cache from file if it exists.
			if (File.Exists (filePath)) {
				SerializableDictionary<int, int> tempCache = null;
				using (Stream inputStream = File.OpenRead(filePath))
				{
					// An empty file leaves tempCache null, so the cache stays empty instead of
					// failing on the count read.
					if (inputStream.Length > 0) 
					{
						BinaryReader reader = new BinaryReader(inputStream);
						// The file format is an Int32 count followed by that many key/value Int32
						// pairs, and SaveToFile writes the same layout.
						int count = reader.ReadInt32();
						tempCache = new SerializableDictionary<int, int>();
						for (int i = 0; i < count; i++)
						{
							int key = reader.ReadInt32();
							tempCache[key] = reader.ReadInt32();
						}
					}
				}

				if (tempCache != null)
				{
					// The cache is only replaced after the whole file has been read, so a
					// truncated file throws before a partial cache is kept.
					variableCache = tempCache;
				}
			}

		}
		catch (Exception e)
		{
			Debug.LogException (e);
		}

		// Out of the try to protect against null reference exceptions.
		if (null == variableCache) 
		{
			variableCache = new SerializableDictionary<int, int>();
		}

		// The cache is written only when the app pauses; values recorded after the last pause are
		// lost if the process is killed.
		Aragog.Instance.OnPause += SaveToFile;
	}

	void SaveToFile()
	{
		if (variableCache == null) 
		{
			return;
		}

		try
		{
			string filePath = Path.Combine(ApplicationUtils.PersistentDataPath, "LocalVariableCache");
			using (Stream saveStream = File.Create(filePath))
			{
				BinaryWriter writer = new BinaryWriter(saveStream);
				// A file that has an entry count but no entries still loads as an empty cache.
				writer.Write(variableCache.Count);
				foreach (KeyValuePair<int, int> entry in variableCache)
				{
					writer.Write(entry.Key);
					writer.Write(entry.Value);
				}
				writer.Flush();
			}

		}
		catch (Exception e)
		{
			Debug.LogException (e);
		}
	}
}
