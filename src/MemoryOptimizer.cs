using UnityEngine;

/// <summary>
/// Optimizes the memory usage of certain devices.
/// Tries to load certain objects only once.
/// </summary>
public class MemoryOptimizer {

	private const int AndroidHighMemoryDeviceCutoff = 1600; // anything with Xmx 1.5GB or higher is a high-memory device
	private const int IOSHighMemoryDeviceCutoff = 1000; // anything above an iPhone 4S is a high-memory device
	
	private static bool isHighMemoryDevice;
	
	static MemoryOptimizer() {
		// Only the Android cutoff is used on every platform; systemMemorySize is in megabytes, so
		// 1600 or more counts as high memory.
		isHighMemoryDevice = SystemInfo.systemMemorySize >= AndroidHighMemoryDeviceCutoff;
	}
	
	/// <summary>
	/// Conditionally deletes an object. Here are the rules:
	/// 
	/// * If the device has a lot of memory, instead of deleting the object it just sets it inactive (so we can reuse it later)
	/// * If this device has limited memory, it calls Destroy and UnloadUnusedAssets
	/// </summary>
	/// <returns>
	/// True when the object was actually deleted, false if the object was just deactivated
	/// </returns>
	public static bool DeleteOrDisableObject(GameObject g)
	{
		// If this is a high-memory device, just don't destroy the object. Instead, deactivate it so it can be reused later
		if (isHighMemoryDevice)
		{
			g.SetActive(false);	
			return false;
		}
		else
		{
			UnityEngine.Object.Destroy(g);
			// Unloads unused assets on every deletion, which is costly when called often.
			Resources.UnloadUnusedAssets();
			return true;
		}
	}
}
