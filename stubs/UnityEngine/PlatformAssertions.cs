// Stand-in for the Unity engine: the UnityEngine.Assertions namespace, which src/ imports (IdentityProvider)
// but calls nothing of.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
