/*
 * Pauses all Unity audio while at least one Tapjoy view is open and resumes it when the last one
 * closes, counting open views so overlapping views pause and resume only once.
 */
using TapjoyUnity;
using UnityEngine;

public class CSTapjoyMusicPauser : MonoBehaviour {

	int showing = 0;

	MenuMusic.Situation lastSituation;

	void Start() {
		Tapjoy.OnViewDidOpen += HandleViewOpened;
		Tapjoy.OnViewDidClose += HandleViewClosed;
	}

	void OnDestroy() {
		Tapjoy.OnViewDidOpen -= HandleViewOpened;
		Tapjoy.OnViewDidClose -= HandleViewClosed;
	}

	void HandleViewClosed(int type)
	{
		showing--;
		if (showing == 0) {
			RestartMusic();
		}
	}

	void HandleViewOpened(int type)
	{
		if (showing == 0) {
			PauseMusic();
		}
		showing++;
	}

	void RestartMusic() {
		AudioListener.pause = false;
	}

	void PauseMusic() {
		AudioListener.pause = true;
	}
}
