/*
 * Holds tunable gameplay values as one serializable object reached through a lazily created static
 * singleton: shot speeds, camera rigs, physic material values, input bounds, shot spots and
 * defender forces. On first access, Instance reads a slot number from PlayerPrefs and, if one is
 * stored, LoadFile deserializes the matching file from the persistent data path with
 * BinaryFormatter; otherwise a default object is built. Replacing the instance through the private
 * setter posts a notification to the default NotificationCenter. SaveFile, DeleteFile and the two
 * file query methods share one path scheme: the class name with the slot number appended.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rebar.Util;

/// <summary>
/// SaveFile writes every field of this class with BinaryFormatter, so any field added here must
/// have a type that formatter can serialize, or saving throws and is only logged.
/// </summary>
[Serializable]
public class GameplayConfigurationConstants
{
	/// <summary>
	/// PlayerPrefs key holding the active slot number; every read here defaults to -1, which means
	/// no slot has been stored.
	/// </summary>
	public const string PlayerPrefsSaveSlotKey = "GameplayConfigurationConstantsSaveSlot";
	/// <summary>
	/// Each inner array of ShotPropertiesArray holds exactly two entries, at the indices given by
	/// these two constants.
	/// </summary>
	public const int ShotPowerMinIndex = 0;
	public const int ShotPowerMaxIndex = 1;
	public const string PhysicMaterialModifiedNotification = "PhysicMaterialModified";
	public const string DefenderLocationModifiedNotification = "DefenderLocationModified";
	/// <summary>
	/// CameraSettings below has seven entries, one for each value from 0 through 6, in the same
	/// order as these constants.
	/// </summary>
	public const int PreGameCamera = 0;
	public const int IntroCamera = 1;
	public const int MainCamera = 2;
	public const int ShotCamera = 3;
	public const int GameOverCamera = 4;
	public const int RagdollCamera = 5;
	public const int WaterBottleCamera = 6;
	
	/// <summary>
	/// Backing field for Instance; stays null until the first Instance read, a successful LoadFile
	/// or ResetToDefaults.
	/// </summary>
	private static GameplayConfigurationConstants instance = null;

	//general settings
	public bool ShowInputGrid = false;
	public bool UseDefenderPhysics = false; 
	public int ReflectionTextureSize;
	public bool AdjustFinalScoreRelativeToOpponentsScore;
	public bool StartOnLastPeriod = false;
	public bool TonsOfAds = false;
	public int TeamPlayAccountKeyPrefix = 0;
	public bool NotificationsImmediate = false;
	public bool UseTestTeamPlayServer = false;
	
	/// <summary>
	/// Two groups of two entries; the first group ranges in Speed from 40 to 55 and the second from
	/// 60 to 75, with the same Drag in all four.
	/// </summary>
	public ShotProperties[][] ShotPropertiesArray =
	new ShotProperties[][]
	{
		new ShotProperties[]
 {
  new ShotProperties() { Speed = 40f, Drag = 0.47f, PuckTumbleSpeed = 1f },
  new ShotProperties() { Speed = 55f, Drag = 0.47f, PuckTumbleSpeed = 10f } },

 new ShotProperties[]
 {
  new ShotProperties() { Speed = 60f, Drag = 0.47f, PuckTumbleSpeed = 0.1f },
  new ShotProperties() { Speed = 75f, Drag = 0.47f, PuckTumbleSpeed = 1f } }

		};

	public float MinSwipeLength = 0.5f;

	/// <summary>
	/// Each entry combines position, rotation and zoom modules, except the first two, which hold
	/// only an animation module; their target modules choose what is followed, such as the goal,
	/// the player, the player physics body or the hit target.
	/// </summary>
	public CameraSettings[] CameraSettings =
		new CameraSettings[]
		{
		new CameraSettings(
			new CameraAnimationModule(true)),
		new CameraSettings(
			new CameraAnimationModule(false)),
		new CameraSettings(
			new CameraPositionModuleChaseBehind(new Vector3(10f, 4f, 0f), false, 43.9f, .209f, 2.74f, 1.15f, 1.15f, 1000.0f, 2000f, new CameraTargetModule(), new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.Goal)),
			new CameraRotationModuleLookAtTarget(new CameraTargetModule(), new Vector2(0f, -.892f), 4, 2, 4, false),
			new CameraZoomModuleFixed(41.8f)),
		new CameraSettings(
			new CameraPositionModuleChase(Vector3.zero, false, 100f, 0.0895f, 3.59f, .5f, .5f, 0f, 2f, new CameraTargetModule(), new Vector2(10f, 25f)),
			new CameraRotationModuleLookAtTarget(new CameraTargetModule(), new Vector2(0f, -.379f), 4, 2, 4, false),
			new CameraZoomModuleFixed(41.8f)),
		new CameraSettings(
			new CameraPositionModuleOrbit(.4f, 1.55f, 1.5f, new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.Player)),
			new CameraRotationModuleLookAtTarget(new CameraTargetModule(new Vector3(0f, 1.25f, 0f), CameraTargetModule.TargetObject.Player), Vector2.zero, 4, 2, 4, false),
			new CameraZoomModuleFixed()),
		new CameraSettings(
			new CameraPositionModuleChase(new Vector3(10f, 4f, 0f), false, 43.9f, .209f, 2.74f, 1.84f, 1.84f, 1000.0f, 2000f, new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.PlayerPhysics), new Vector2(10f, 25f)),
			new CameraRotationModuleLookAtTarget(new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.PlayerPhysics), new Vector2(0f, -.892f), 4, 2, 4, false),
			new CameraZoomModuleFixed()),
		new CameraSettings(
			new CameraPositionModuleChase(new Vector3(0f, 0f, 0f), false, 100f, 0.1f, 2f, 1f, 1f, 1000.0f, 2000f, new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.TargetHit), new Vector2(100f, 250f)),
			new CameraRotationModuleLookAtTarget(new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.TargetHit), new Vector2(0f, 0f), 8, 4, 2, true),
			new CameraZoomModuleFixed(41.8f))
	};

	public float SwipeStrokeWidth = 1.0f;
	public float SwipeStrokeOpacity = 1.0f;
	public float SwipeHighlightOpacity = .75f;

	public float TimeAllowed = 20.0f;
	public float DailySmashTime = 20.0f;

	public int TeamPlayPremiumEntryBonus = 250;
	public int TeamPlayBasicEntryBonus = 1000;

	public int OpponentScore = 1000;

	/// <summary>
	/// Eleven entries in the order labelled by the comments; the combine modes tell Unity how to
	/// mix one collider's friction or bounciness with another's when they touch.
	/// </summary>
	public SerializableMaterialProperties[] Materials = new []{
		// Boards
		new SerializableMaterialProperties
		{
			DynamicFriction = 5f,
			StaticFriction = 1.4f,
			FrictionCombine = PhysicMaterialCombine.Multiply,
			Bounciness = 0.675f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Ice
		new SerializableMaterialProperties
		{
			DynamicFriction = 0.03f,
			StaticFriction = 0.03f,
			FrictionCombine = PhysicMaterialCombine.Multiply,
			Bounciness = 0.1f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Players
		new SerializableMaterialProperties
		{
			DynamicFriction = 2.3f,
			StaticFriction = 5.5f,
			FrictionCombine = PhysicMaterialCombine.Multiply,
			Bounciness = .3f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Puck
		new SerializableMaterialProperties
		{
			DynamicFriction = 1f,
			StaticFriction = 2f,
			FrictionCombine = PhysicMaterialCombine.Multiply,
			Bounciness = .65f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Post
		new SerializableMaterialProperties
		{
			DynamicFriction = 4f,
			StaticFriction = 8f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = .2f,
			BounceCombine = PhysicMaterialCombine.Multiply
		},
		// Goalie skin
		new SerializableMaterialProperties
		{
			DynamicFriction = .8f,
			StaticFriction = 1f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = .0f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Goalie chest
		new SerializableMaterialProperties
		{
			DynamicFriction = .8f,
			StaticFriction = 1f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = .0f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Goalie leg
		new SerializableMaterialProperties
		{
			DynamicFriction = .8f,
			StaticFriction = 1f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = .0f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Goalie face
		new SerializableMaterialProperties
		{
			DynamicFriction = .8f,
			StaticFriction = 1f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = .0f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Goalie Head protection
		new SerializableMaterialProperties
		{
			DynamicFriction = 1f,
			StaticFriction = 2f,
			FrictionCombine = PhysicMaterialCombine.Multiply,
			Bounciness = .65f,
			BounceCombine = PhysicMaterialCombine.Average
		},
		// Bottle
		new SerializableMaterialProperties
		{
			DynamicFriction = 0.1f,
			StaticFriction = 0.2f,
			FrictionCombine = PhysicMaterialCombine.Average,
			Bounciness = 0.1f,
			BounceCombine = PhysicMaterialCombine.Average
		}
	};

	public float ForgivenessZoneStart = .35f;
	/// <summary>
	/// Index 0 is used on phones and index 1 on tablets, as chosen by ActiveInputSettings.
	/// </summary>
	public InputBounds[] InputSettings =
		new[]
		{
		new InputBounds
		{
			ScreenYToHitTopPost = .35f,
			ScreenYToHitOnIce = .22f,
			ExpandGoalFactor = 1.35f,
			ForgivenessZone = .15f
		},
		new InputBounds
		{
			ScreenYToHitTopPost = .35f,
			ScreenYToHitOnIce = .22f,
			ExpandGoalFactor = 1.1f,
			ForgivenessZone = .1f
		}
		};

	/// <summary>
	/// Eleven spots, each pairing a shot position with two defender positions and a style.
	/// </summary>
	public ShotLocation[] ShotLocations =
		new[] {
			// Center ice
			new ShotLocation
			{
				Location = new Vector2(0f, -22f),
				DefenderA = new Vector2(3f, -26f),
				DefenderB = new Vector2(4f, -26f),
				Style = ShotLocationType.X1
			},
			// Left dot
			new ShotLocation
			{
				Location = new Vector2(-2.14f, -23f),
				DefenderA = new Vector2(4f, -26f),
				DefenderB = new Vector2(5f, -26f),
				Style = ShotLocationType.X1
			},
			// Right dot
			new ShotLocation
			{
				Location = new Vector2(2.14f, -23f),
				DefenderA = new Vector2(-4f, -26f),
				DefenderB = new Vector2(3f, -28f),
				Style = ShotLocationType.X1
			},
			// Right circle
			new ShotLocation
			{
				Location = new Vector2(3.6f, -25f),
				DefenderA = new Vector2(-4f, -27f),
				DefenderB =  new Vector2(0.5f, -30f),
				Style = ShotLocationType.X1
			},
			// Left circle
			new ShotLocation
			{
				Location = new Vector2(-3.6f, -25f),
				DefenderA = new Vector2(4f, -27f),
				DefenderB = new Vector2(5f, -27f),
				Style = ShotLocationType.X1
			},
			// X2_1
			new ShotLocation
			{
				Location = new Vector2(6.73f, -15f),
				DefenderA = new Vector2(0.5f, -23f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X2
			},
			// X2_2
			new ShotLocation
			{
				Location = new Vector2(-6.73f, -15f),
				DefenderA = new Vector2(-3f, -24f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X2
			},
			// X3_1
			new ShotLocation
			{
				Location = new Vector2(6.77f, -10f),
				DefenderA = new Vector2(-1.5f, -25f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X3
			},
			// X3_2
			new ShotLocation
			{
				Location = new Vector2(-6.77f, -10f),
				DefenderA = new Vector2(-3.7f, -23f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X3
			},
			// X3_Bump
			new ShotLocation
			{
				Location = new Vector2(0f, -10f),
				DefenderA = new Vector2(-2.5f, -24f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X3
			},
			// Youth center ice
			new ShotLocation
			{
				Location = new Vector2(0f, 24f),
				DefenderA = new Vector2(-2.5f, -24f),
				DefenderB = new Vector2(5f, -23f),
				Style = ShotLocationType.X4
			}
	};

	/// <summary>
	/// Vector3 values are assigned straight to SerializableVector3, so that type must convert
	/// implicitly from Vector3.
	/// </summary>
	public SerializableVector3 MinDefenderImpactForce = new Vector3(10f, 10f, 10f);
	public SerializableVector3 MaxDefenderImpactForce = new Vector3(40f, 30f, 40f);
	public float RagdollTime = 2f;

	/// <summary>
	/// Starts empty for a new object and is saved and loaded along with every other field.
	/// </summary>
	public SerializableDictionary<string, double> DesignConsoleValueOverrides = new SerializableDictionary<string, double>();
	public int WinMargin = 1;

	public static GameplayConfigurationConstants Instance
	{
		get
		{
			if(instance == null)
			{
				// -1 is returned when no slot is stored. If a slot is stored, LoadFile sets
				// instance through the setter only when the file reads back non-null; otherwise
				// instance stays null and the defaults below apply.
				int saveSlot = PlayerPrefs.GetInt(PlayerPrefsSaveSlotKey, -1);
				if (saveSlot >= 0)
				{
					LoadFile(saveSlot);
				}
				
				if(instance == null)
				{
					// Assigns the field directly, so unlike the setter no notification is posted
					// when defaults are created here.
					instance = new GameplayConfigurationConstants();
				}
			}
			
			return instance;
		}
		// Every replacement through this setter, from ResetToDefaults or LoadFile, posts
		// PhysicMaterialModifiedNotification with no sender.
		private set
		{
			instance = value;
			NotificationCenter.DefaultCenter.PostNotification(PhysicMaterialModifiedNotification, null);
		}
	}

	/// <summary>
	/// Replaces only the in-memory object; the saved file and the stored PlayerPrefs slot are left
	/// as they were.
	/// </summary>
	public static void ResetToDefaults()
	{
		Instance = new GameplayConfigurationConstants();
	}

	/// <summary>
	/// Returns true whenever the file exists and deserializes without throwing, even if the result
	/// is null and the instance is left unchanged. Any exception, such as unreadable data or a
	/// failed cast, is logged and gives false, keeping the current instance. The PlayerPrefs slot
	/// is not updated here.
	/// </summary>
	public static bool LoadFile(int slot)
	{
		try
		{
			// For slot 2 the path is the persistent data path joined with
			// "GameplayConfigurationConstants2".
			string settingsFilePath = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);

			if (File.Exists(settingsFilePath))
			{
				GameplayConfigurationConstants settingsObj;
				using (Stream stream = File.OpenRead(settingsFilePath))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					settingsObj = (GameplayConfigurationConstants)formatter.Deserialize(stream);
				}
				
				if (settingsObj != null)
				{
					Instance = settingsObj;
				}

				return true;
			}
			
			return false;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Returns false if Instance has never been read or set. With the default -1, the slot stored
	/// in PlayerPrefs is used; if none is stored, it returns true without writing anything. The
	/// slot used is never stored back to PlayerPrefs.
	/// </summary>
	public static bool SaveFile(int slot = -1)
	{
		if (instance == null)
		{
			return false;
		}

		if (slot == -1)
		{
			slot = PlayerPrefs.GetInt(PlayerPrefsSaveSlotKey, -1);
			
			//assume that this game has never been saved before, other you wouldn't need to force a save to a slot
			if (slot == -1)
			{
				return true;
			}
		}

		try
		{
			string settingsFilePath = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
			
			// File.Create truncates any existing file, so the slot's old contents are replaced in
			// full.
			using (Stream stream = File.Create(settingsFilePath))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(stream, instance);
				return true;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// File.Delete does not throw when the file is missing, so this also returns true when there
	/// was nothing to delete; only I/O or permission errors give false.
	/// </summary>
	public static bool DeleteFile(int slot)
	{
		try
		{
			string settingsFilePath = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
			
			File.Delete(settingsFilePath);
			
			return true;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Has no try block, unlike the load, save and delete methods; File.Exists returns false rather
	/// than throwing on a bad path.
	/// </summary>
	public static bool GetSaveFileExists(int slot)
	{
		string settingsFilePath = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
		
		return File.Exists(settingsFilePath);
	}

	/// <summary>
	/// Returns the file's last write time in local time, or default(DateTime), which is
	/// DateTime.MinValue, when the file does not exist.
	/// </summary>
	public static DateTime GetSaveFileModificationTime(int slot)
	{
		string settingsFilePath = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
		
		if (File.Exists(settingsFilePath))
		{
			return File.GetLastWriteTime(settingsFilePath);
		}
		
		return new DateTime();
	}

	public InputBounds ActiveInputSettings
	{
		get
		{
			// Index 1 holds the tablet bounds and index 0 the phone bounds; there are no other
			// cases.
			return InputSettings[IsTablet ? 1 : 0];
		}
	}

	public static bool IsTablet
	{
		get
		{
			// Works out the screen diagonal in inches. For example, 1536x2048 at 264 dpi gives
			// 2560 px / 264 ≈ 9.7, which counts as a tablet. 1080x1920 at 440 dpi gives about 2203
			// px / 440 ≈ 5.0, which counts as a phone. If Screen.dpi reports 0, the float division
			// gives infinity and the result is true.
			float diagonalPixels = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);	
			float size = diagonalPixels / Screen.dpi;
			return size >= 6.9f;
		}
	}

	/// <summary>
	/// Plain serializable values for one device class; ActiveInputSettings chooses between the two
	/// entries in InputSettings.
	/// </summary>
	[Serializable]
	public struct InputBounds
	{
		public float ScreenYToHitTopPost;
		public float ScreenYToHitOnIce;
		public float ExpandGoalFactor;
		public float ForgivenessZone;
	}
}
