/*
 * Listens for broken ice blocks from any sender and, when a block carries a prize, queues a prize
 * effect at the notification's location with that prize assigned.
 */
using UnityEngine;
using System.Collections;
using Rebar.Util;

public class PrizeEffectAdder : MonoBehaviour {

	public IceBlockSmashGameSceneAdditions Additions;
	public GoalEffectQueue Queue;

	public GameObject PrizeEffectPrefab;

	// Use this for initialization
	void Start () {
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(IceBlockBroken, "IceBlockBroken");
	}

	void OnDestroy() {
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void IceBlockBroken(Rebar.Util.Notification note) {
		// The sender is cast to IceBlock, so any other sender of this notification name throws
		// here.
		var block = (IceBlock) note.Sender;
		if(block.Prize != null) {
			Queue.QueueEffect(Additions.Controller, PrizeEffectPrefab, note.UserInfo.Get("location", Vector3.zero), effect => {
				((DailySmashPrizeEffect) effect).Prize = (DailySmashPrize) block.Prize;
			});
		}
	}
}
