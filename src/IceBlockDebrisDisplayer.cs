/*
 * Keeps spawned ice chunks as children in three buckets, one per shot, and on each game reset
 * advances to the next bucket and destroys what it held. Start must run before AddDebris, since it
 * creates the buckets.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class IceBlockDebrisDisplayer : MonoBehaviour
{
	private const int ShotsToDisappear = 3;
	
	public GameSceneAdditions Additions;
	
	private List<List<IceBlockDebris>> debris = new List<List<IceBlockDebris>>();
	private int index = 0;
	
	private void Start()
	{
		for(int i = 0; i < ShotsToDisappear; ++i)
		{
			debris.Add(new List<IceBlockDebris>());
		}
		NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", Additions.Controller.Game.Events);
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void Reset(Notification note)
	{
		// The bucket being reused holds chunks from three resets ago, so chunks from a shot
		// outlive the next two shots.
		index = (index + 1) % ShotsToDisappear;
		foreach(IceBlockDebris chunk in debris[index])
		{
			Destroy(chunk.gameObject);
		}
		debris[index].Clear();
	}
	
	public void AddDebris(IceBlockDebris[] newDebris)
	{
		foreach(IceBlockDebris dbr in newDebris)
		{
			dbr.transform.SetParent(transform);
		}
		debris[index].AddRange(newDebris);
	}
}
