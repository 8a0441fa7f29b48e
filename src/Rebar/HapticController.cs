using UnityEngine;

namespace Rebar
{
	/// <summary>
	/// The player's vibration setting: kept in PlayerPrefs and applied to the TouchSense haptics
	/// plugin.
	/// </summary>
	public class HapticController
	{
		private const string EnabledKey = "HapticsEnabled";

		private static readonly HapticController instance = new HapticController();

		public static HapticController Instance { get { return instance; } }

		public bool Active { get; private set; }

		/// <summary>Applies the saved setting (on unless turned off).</summary>
		public void Initialize()
		{
			Active = PlayerPrefs.GetInt(EnabledKey, 1) != 0;
			TouchSense.instance.hapticsEnabled = Active;
		}

		public void SetActive(bool active)
		{
			Active = active;
			TouchSense.instance.hapticsEnabled = active;
			PlayerPrefs.SetInt(EnabledKey, active ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
