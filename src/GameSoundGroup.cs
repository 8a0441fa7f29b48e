using UnityEngine;

[System.Serializable]
public class GameSoundGroup 
{
	public enum Type
	{
		Random,
		Ordererd
	};

	public GameSoundEvent Trigger;
	public Type SelectionType;
	public int Priority;
	public bool Queuable;
	public GameSound[] Sounds;

	/// <summary>
	/// Not serialized, so ordered playback restarts at the first sound.
	/// </summary>
	[System.NonSerialized]
	private int current;

	/// <summary>
	/// Ordered mode wraps the index only when reading; AdvanceNextSound just increments it. Random
	/// mode picks by weight.
	/// </summary>
	public GameSound GetNextSound()
	{
		if (SelectionType == Type.Ordererd) {
			if (current >= Sounds.Length) current = 0; // clamp down
			return Sounds[current];
		} else {
			float totalWeight = 0.0f;
			foreach (var gameSound in Sounds) {
				totalWeight += gameSound.Weight;
			}

			// what value in the range of the total weights should we choose
			var choice = Random.Range(0.0f, totalWeight);

			// iterate its weight from choice, until we are less than zero...
			// that is the weight we picked
			foreach (var gameSound in Sounds) {
				// For example, weights 1, 2, 1 give a total of 4. A choice of 2.5 drops to 1.5 and
				// then -0.5, which picks the second sound.
				choice -= gameSound.Weight;
				if (choice <= 0.0f) {
					return gameSound;
				}
			}

			// if we manage to get here, then choice was probably weird... just return the last sound
			if (Sounds.Length > 0) return Sounds[Sounds.Length-1];
		}

		return null;
	}

	public void AdvanceNextSound() 
	{
		++current;
	}
}
