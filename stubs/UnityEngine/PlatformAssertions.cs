// Stand-in for the Unity engine: UnityEngine.Assertions. A failed assertion is logged as an error, as Unity
// logs it, and the program goes on.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message)
		{
			if (!condition)
				Debug.LogError("Assertion failed: " + message);
		}
	}
}
