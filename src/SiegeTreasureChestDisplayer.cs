/*
 * When a puck first hits this object, it reports the treasure to the siege game, plays a particle
 * burst at the contact point and pushes every active ice block with an explosion force. It then
 * damages up to five of the nearest active blocks lying within two units, and plays a collection
 * sound. Start caches the puck layer and the ice blocks present at that moment, so blocks created
 * later are never affected.
 */
using Rebar.Sauron;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SiegeTreasureChestDisplayer : MonoBehaviour
{
	public SiegeGameSceneAdditions Additions;
	public ParticleSystem Particle;

	private const float ExplosionStrength = 5;
	private const float ExplosionRadius = 6;
	private const int BlocksToBlowUp = 5;
	private const int MaxExplodedBlockDistance = 2;

	private int PuckLayer;
	/// <summary>
	/// Set on the first puck contact so that later hits do nothing.
	/// </summary>
	private bool collected;
	private IceBlockDisplayer[] blocks;

	public string CollectionSoundName;

	// Called by Unity
	private void Start()
	{
		PuckLayer = LayerMask.NameToLayer("Puck");
		blocks = GameObject.FindObjectsOfType<IceBlockDisplayer>();
	}

	// Called by Unity
	private void OnCollisionEnter(Collision collision)
	{
		if (!collected && collision.gameObject.layer == PuckLayer)
		{
			Additions.SiegeGame.GotTreasure();
			collected = true;
			Vector3 pos = collision.contacts[0].point;

			Particle.transform.position = pos;
			Particle.Play();

			List<IceBlockWithDistance> close = new List<IceBlockWithDistance>();

			// Make the ice blocks fly right off the screen
			foreach (IceBlockDisplayer block in blocks)
			{
				if (block.gameObject.activeSelf)
				{
					Vector3 diff = block.transform.position - pos;
					block.GetComponent<Rigidbody>().AddExplosionForce(ExplosionStrength, pos, ExplosionRadius);
					// Only the squared distance is stored, so no square root is needed; the limit
					// at 69 is squared to match.
					close.Add(new IceBlockWithDistance(block, diff.sqrMagnitude));
				}
			}

			// Sort the blocks in order of closest to farthest
			close.Sort((IceBlockWithDistance a, IceBlockWithDistance b) =>
			{
				if (a.Distance > b.Distance)
					return 1;
				else if (a.Distance == b.Distance)
					return 0;
				else
					return -1;
			});

			// Want to take up to 5 blocks, closest ones in order, and within dist 2
			int max = Mathf.Min(close.Count, BlocksToBlowUp);
			// 2 * 2 = 4, so a block 1.5 units away (squared 2.25) is damaged, while one 2.5 units
			// away (squared 6.25) is not.
			int dist = MaxExplodedBlockDistance * MaxExplodedBlockDistance;
			// Because the list is sorted nearest first, once one block fails the distance test,
			// every later one fails it too.
			for (int i = 0; i < max; ++i)
			{
				IceBlockWithDistance current = close[i];
				if (current.Distance <= dist)
				{
					current.Block.IceBlock.TakeDamage(6, current.Block.transform.position);
				}
			}

			// Play a sound effect
			GameSound sound = new GameSound();
			sound.ResourceName = CollectionSoundName;
			Additions.Controller.VoiceOver.PlayClip(sound, 100);
		}
	}

	private class IceBlockWithDistance
	{
		public IceBlockDisplayer Block;
		public float Distance;

		public IceBlockWithDistance(IceBlockDisplayer block, float distance)
		{
			Block = block;
			Distance = distance;
		}
	}
}
