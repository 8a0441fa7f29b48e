// Stand-in for the Unity engine: QualitySettings and its enums. Nothing is rendered; values set are kept.
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	public sealed class QualitySettings
	{
		// Unity's default quality levels.
		private static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		private static int level;

		public static string[] names
		{
			get { return (string[])levelNames.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, levelNames.Length - 1);
		}

		public static int vSyncCount { get; set; } = 1;

		public static int antiAliasing { get; set; }

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
	}
}
