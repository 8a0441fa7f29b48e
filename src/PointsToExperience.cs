using UnityEngine;
using Rebar.Ui;

/// <summary>
/// Sits on the object shown after an experience prize is tallied and shows the points won as
/// experience.
/// </summary>
public class PointsToExperience : MonoBehaviour
{
	public TextBox Text;
	/// <summary>Format with a {0} placeholder for the points.</summary>
	public string Format = "+{0} XP";

	private int points;

	public int Points
	{
		get { return points; }
		set
		{
			points = value;
			if (Text)
			{
				Text.Text = string.Format(Format, points);
			}
		}
	}
}
