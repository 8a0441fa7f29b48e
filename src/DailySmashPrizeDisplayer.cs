/*
 * Puts a prize sprite on its renderer, skipping the call if either is missing.
 */
using UnityEngine;

public class DailySmashPrizeDisplayer : MonoBehaviour
{
	public SpriteRenderer PrizeSprite;
	
	public void SetSprite(Sprite sprite)
	{
		if(PrizeSprite && sprite)
		{
			PrizeSprite.sprite = sprite;
		}
	}
}
