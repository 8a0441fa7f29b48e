// Stand-in for the standard-asset planar reflection component (Reflector): keeps the reflection texture
// size and chooses one from the screen size; nothing is rendered.
using UnityEngine;

public class Reflector : MonoBehaviour
{
	public int m_TextureSize = 256;

	/// <summary>The power of two, from 64 to 2048, that covers half the larger screen side.</summary>
	public int ChooseTextureSize()
	{
		int target = Mathf.Max(Screen.width, Screen.height) / 2;
		int size = 64;
		while (size < target && size < 2048)
			size <<= 1;
		return size;
	}
}
