/*
 * On start, activates one configuration picked at random and deactivates all the others. The int
 * Range excludes its upper bound, so every index can be chosen.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class SiegeGameConfigurationPicker : MonoBehaviour
{
	public GameObject[] Configurations;

	void Start()
	{
		var index = Random.Range(0, Configurations.Length);

		for (int i = 0; i < Configurations.Length; i++) {
			Configurations[i].SetActive(i == index);
		}
	}
}
