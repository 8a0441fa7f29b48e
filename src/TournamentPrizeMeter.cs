/*
 * Shows a 0–1 prize level as a row of dot images, changing only the dots between the old and new
 * rounded counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentPrizeMeter : MonoBehaviour
{
	public Sprite OnDot;
	public Sprite OffDot;
	public Image[] PrizeDots;
	
	float level = 0;
	public float Level
	{
		get
		{
			return level;
		}
		
		set
		{
			// With five dots, a value of 0.5 lerps to 3; Lerp clamps the value to the range 0–1.
			int newLevel = Mathf.RoundToInt(Mathf.Lerp(1, PrizeDots.Length, value));
			int oldLevel = Mathf.RoundToInt(Mathf.Lerp(1, PrizeDots.Length, level));

			for(int i = oldLevel; i < newLevel; ++i)
			{
				PrizeDots[i].sprite = OnDot;
			}

			for(int i = newLevel; i < oldLevel; ++i)
			{
				PrizeDots[i].sprite = OffDot;
			}

			level = value;
		}
	}
}
