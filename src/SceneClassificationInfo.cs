/*
 * Describes each bundle classification through parallel static tables indexed by the enum's
 * integer value. The extension methods read one entry per classification, so the order of entries
 * in every table must match the enum order.
 */
using System.Collections.Generic;

public static class SceneClassificationInfo
{
	/// <summary>
	/// Each value's integer is the index into Names, CRCs and the flag arrays; reordering the
	/// values shifts every lookup.
	/// </summary>
	public enum Classifications
	{
		LocalScene,
		LocalAsset,
		AwayUniforms,
		UnresizableLocalAssets
	}

	public const uint SharedAssetBundleCRC = 1u;

	private static readonly string[] Names = new string[]
	{
		"mainscenes", 
		"mainassets", 
		"v6/AwayUniforms", 
		"UnresizableLocalAssets"
	};

	/// <summary>
	/// The first two classifications have entries for all three scales in BuildInfo.BundleScales;
	/// the last two have entries only for scale 1.
	/// </summary>
	private static readonly Dictionary<float, uint>[] CRCs = new Dictionary<float, uint>[]
	{
		new Dictionary<float, uint>
		{
			{
				1f,
				1u
			},
			{
				0.5f,
				1u
			},
			{
				0.25f,
				1u
			}
		},
		new Dictionary<float, uint>
		{
			{
				1f,
				1u
			},
			{
				0.5f,
				1u
			},
			{
				0.25f,
				1u
			}
		},
		new Dictionary<float, uint>
		{
			{
				1f,
				1u
			}
		},
		new Dictionary<float, uint>
		{
			{
				1f,
				1u
			}
		}
	};

	private static readonly bool[] ReadOnLaunch = new bool[]
	{
		true,
		true,
		false,
		true
	};

	private static readonly bool[] Resizable = new bool[]
	{
		true,
		true,
		false,
		false
	};

	private static readonly bool[] LoadAsScenes = new bool[]
	{
		true,
		false,
		false,
		false
	};

	private static readonly bool[] Remote = new bool[]
	{
		false,
		false,
		true,
		false
	};

	public static string GetFileName(this SceneClassificationInfo.Classifications c)
	{
		return SceneClassificationInfo.Names[(int)c];
	}

	/// <summary>
	/// Returns 0 when the scale has no entry, because TryGetValue leaves result at its default. For
	/// example, AwayUniforms with scale 0.5f yields 0.
	/// </summary>
	public static uint GetCRC(this SceneClassificationInfo.Classifications c, float scale)
	{
		uint result;
		SceneClassificationInfo.CRCs[(int)c].TryGetValue(scale, out result);
		return result;
	}

	public static bool IsResizable(this SceneClassificationInfo.Classifications c)
	{
		return SceneClassificationInfo.Resizable[(int)c];
	}

	public static bool IsRemote(this SceneClassificationInfo.Classifications c)
	{
		return SceneClassificationInfo.Remote[(int)c];
	}

	public static bool CanLoadAsScenes(this SceneClassificationInfo.Classifications c)
	{
		return SceneClassificationInfo.LoadAsScenes[(int)c];
	}

	/// <summary>
	/// Remote classifications are never read at launch, whatever their ReadOnLaunch flag says.
	/// </summary>
	public static bool ShouldReadOnLaunch(this SceneClassificationInfo.Classifications c)
	{
		return !c.IsRemote() && SceneClassificationInfo.ReadOnLaunch[(int)c];
	}
}
