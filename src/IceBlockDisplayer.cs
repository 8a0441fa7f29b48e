/*
 * Runs one ice block on screen. Start builds the block model, spawns a prize display inside it and
 * subscribes to the block's damage and break notifications and the game reset. Collisions are
 * turned into damage and snow bursts, capped per reset; when damage drops the block to a new
 * stage, the model is swapped and its chunks are handed to the debris displayer and exploded. At
 * zero hit points the block object is hidden.
 */
using System;
using UnityEngine;
using Rebar.Util;

public class IceBlockDisplayer : MonoBehaviour
{
	/// <summary>
	/// Caps snow bursts between resets, whatever the source of the hits.
	/// </summary>
	private const int SpawnLimit = 6;
	
	public GameSceneAdditions Additions;
	public IceBlockDebrisDisplayer DebrisDisplayer;
	
	private IceBlock iceBlock;
	private DailySmashPrizeDisplayer prizeDisplayer;
	public GameObject InstantiatedIceBlock;
	public GameObject[] IceBlockPrefabs;
	public GameObject[] PrizePrefabs;
	public GameObject BlockDamageParticle;
	private int spawnedThisTime = 0;
	
	private int TargetDebrisLayer;
	private int IceBlockWallsLayer;
	
	private void Start()
	{
		TargetDebrisLayer = LayerMask.NameToLayer("TargetDebris");
		IceBlockWallsLayer = LayerMask.NameToLayer("IceBlockWalls");
		
		// Other classes can override InitializeIceBlock to supply a different block; this must run
		// before the subscriptions below use it.
		iceBlock = InitializeIceBlock();
		
		Prize prize = iceBlock.Prize;
		if(prize != null)
		{
			// Prefabs are indexed by the prize type's enum value, so the array order must match
			// Prize.Type.
			GameObject prefab = PrizePrefabs[(int)prize.PrizeType];
			Sprite sprite = null;
			InventoryItem item = null;
			int itemID = prize.ItemID;
			item = Belvaren.Instance.Inventory.Get(itemID);
			if(item != null)
			{
				sprite = item.Icon;
			}
			
			prizeDisplayer = ((GameObject)Instantiate(prefab)).GetComponent<DailySmashPrizeDisplayer>();
			prizeDisplayer.transform.SetParent(transform);
			prizeDisplayer.transform.localPosition = Vector3.zero;
			
			// The energy drink is never asked to load an icon; with no item or no sprite the
			// prefab keeps its own sprite.
			if(sprite == null && item != null && item != StaminaItem.EnergyDrink)
			{
				NotificationCenter.DefaultCenter.AddObserver(IconLoaded, "ItemIconLoaded", item);
				item.LoadIcon();
			}
			else if(sprite != null)
			{
				prizeDisplayer.SetSprite(sprite);
			}
		}
		
		// Both notifications go to TakeDamage and only from this block, so other blocks' hits
		// don't swap this model.
		NotificationCenter.DefaultCenter.AddObserver(TakeDamage, "IceBlockDamaged", iceBlock);
		NotificationCenter.DefaultCenter.AddObserver(TakeDamage, "IceBlockBroken", iceBlock);
		NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", Additions.Controller.Events);
	}
	
	protected virtual IceBlock InitializeIceBlock()
	{
		return new IceBlock(Additions.Controller.Game);
	}
	
	public IceBlock IceBlock
	{
		get { return iceBlock; }
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void IconLoaded(Notification note)
	{
		// Drops every "ItemIconLoaded" subscription of this object, not just the one for this
		// sender.
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ItemIconLoaded");
		prizeDisplayer.SetSprite(((InventoryItem)note.Sender).Icon);
	}
	
	private void Reset(Notification note)
	{
		// Just reset the spawn count
		spawnedThisTime = 0;
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		int layer = collision.gameObject.layer;
		// Debris and the walls never damage the block or throw snow.
		if(layer == TargetDebrisLayer || layer == IceBlockWallsLayer)
		{
			return;
		}
		
		MaterialType type = collision.collider.sharedMaterial.GetMaterialType();
		float force = collision.relativeVelocity.magnitude;
		if(type == MaterialType.Puck)
		{
			// A puck does damage only on very hard hits above 20; a slap shot does
			// double damage and throws extra snow.
			if(force > 20f)
			{
				SpawnSnowForCollision(collision);
				SpawnRandomSnow();
				if(Additions.Controller.Game.LastShotType == ShotType.Slap)
				{
					iceBlock.TakeDamage(2, collision.contacts[0].point);
					SpawnRandomSnow();
					SpawnRandomSnow();
				}
				else
				{
					iceBlock.TakeDamage(1, collision.contacts[0].point);
				}
			}
		}
		else
		{
			// Non-puck hits: above 2.5 deal 2 damage, above 1.25 deal 1, e.g. force 3 deals 2 with
			// collision and random snow, force 2 deals 1 with collision snow only, force 1 does
			// nothing.
			if(force > 2.5f)
			{
				iceBlock.TakeDamage(2, collision.contacts[0].point);
			}
			else if(force > 1.25f)
			{
				iceBlock.TakeDamage(1, collision.contacts[0].point);
			}
			
			if(force > 1.25f)
			{
				SpawnSnowForCollision(collision);
				// power hits also throw up more ice
				if(force > 2.5f)
				{
					SpawnRandomSnow();
				}
			}
		}
	}
	
	private void SpawnSnowForCollision(Collision collision)
	{
		Vector3 location = collision.contacts[0].point;
		Vector3 normal = collision.contacts[0].normal;
		// Snow is aimed against the contact normal.
		SpawnSnow(location, -normal);
	}
	
	private struct PositionNormalPair
	{
		public Vector3 Position;
		public Vector3 Normal;
	}
	
	/// <summary>
	/// Offsets are in the block's local axes and are scaled but not rotated when used; the normals
	/// are used as world directions.
	/// </summary>
	private static readonly PositionNormalPair[] RandomSnowLocations = new PositionNormalPair[] {
		new PositionNormalPair {
			Position = new Vector3(0.282f, 0.114f, 0.048f),
			Normal = new Vector3(1f, 0f, 0f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.282f, -0.105f, -0.162f),
			Normal = new Vector3(1f, 0f, 0f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.282f, -0.054f, 0.091f),
			Normal = new Vector3(1f, 0f, 0f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.282f, 0.131f, -0.22f),
			Normal = new Vector3(1f, 1f, -1f).normalized,
		},
		new PositionNormalPair {
			Position = new Vector3(0.282f, 0.131f, 0.23f),
			Normal = new Vector3(1f, 1f, 1f).normalized,
		},
		new PositionNormalPair {
			Position = new Vector3(0.282f, -0.11f, 0.091f),
			Normal = new Vector3(1f, -1f, 0f).normalized,
		},
		new PositionNormalPair {
			Position = new Vector3(0.141f, 0.067f, -0.292f),
			Normal = new Vector3(0f, 0f, -1f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.141f, 0.175f, -0.11f),
			Normal = new Vector3(0f, 1f, 0f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.141f, 0.175f, 0.048f),
			Normal = new Vector3(0f, 1f, 0f),
		},
		new PositionNormalPair {
			Position = new Vector3(0.141f, 0.103f, 0.298f),
			Normal = new Vector3(0f, 0f, -1f),
		},
	};
	
	private void SpawnRandomSnow()
	{
		int index = UnityEngine.Random.Range(0, RandomSnowLocations.Length);
		// Places the picked offset by scaling it with the block's world scale and adding its
		// position.
		SpawnSnow(Vector3.Scale(RandomSnowLocations[index].Position, transform.lossyScale)
				  + transform.position,
				  RandomSnowLocations[index].Normal);
	}
	
	private void SpawnSnow(Vector3 position, Vector3 normal)
	{
		// Bursts past the limit are dropped silently until the next reset zeroes the count.
		if(spawnedThisTime < SpawnLimit)
		{
			spawnedThisTime++;
			GameObject particles = (GameObject)Instantiate(BlockDamageParticle);
			particles.transform.SetParent(DebrisDisplayer.transform);
			particles.transform.position = position;
			particles.transform.rotation = Quaternion.LookRotation(normal);
		}
	}
	
	private void TakeDamage(Notification note)
	{
		// Missing oldHP counts as 0.
		int oldHP = note.UserInfo.Get("oldHP", 0);
		int hp = iceBlock.HitPoints;
		// The model stage changes every two hit points: hp 6 or 5 give stage 0, 4 or 3 give 1, 2
		// or 1 give 2, and 0 gives 3, so IceBlockPrefabs needs four entries. A drop from 4 to 3
		// keeps the model; 3 to 2 swaps it.
		int part_index = 3 - (hp + 1) / 2;
		int old_index = 3 - (oldHP + 1) / 2;
		if(part_index != old_index)
		{
			Destroy(InstantiatedIceBlock);
			InstantiatedIceBlock = (GameObject)Instantiate(IceBlockPrefabs[part_index]);
			// Kept in local space so the new stage sits where the old model did.
			InstantiatedIceBlock.transform.SetParent(transform, false);
			IceBlockDebris[] chunks = InstantiatedIceBlock.GetComponentsInChildren<IceBlockDebris>();
			// Chunks are blown out from the block's collider center in world space and inherit the
			// block's current velocity.
			Vector3 center = transform.position + transform.rotation * GetComponent<BoxCollider>().center;
			Vector3 velocity = GetComponent<Rigidbody>().velocity;
			
			DebrisDisplayer.AddDebris(chunks);
			foreach(var dbr in chunks)
			{
				dbr.ExplodeAwayFrom(center, velocity);
			}
		}
		if(hp == 0)
		{
			// The block is hidden, not destroyed, once its hit points reach zero.
			gameObject.SetActive(false);
		}
	}
}
