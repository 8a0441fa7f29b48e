/*
 * Hooks for a countdown animation: fire effects, count and go sounds, and a skip button. The
 * Animator is registered with the controller so the countdown can be paused.
 */
using UnityEngine;

public class CountdownController : MonoBehaviour 
{
    public GameSceneController Controller;

    public ParticleSystem Fire;

    public AudioClip countSound;
    public AudioClip goSound;

    public GameObject SkipObject;

	// Use this for initialization
	void Start () 
    {
        // This registration is what lets the controller pause the countdown.
        Controller.AddPausableAnimator(this.GetComponent<Animator>());
	}
    
    public void PlayFire()
    {
        Fire.time = 0;
        Fire.Play();
    }

    public void PlayCount()
    {
        Controller.SoundPlayer.PlayClipAtPoint(countSound, Vector3.zero);

        // Add skip button
        SkipObject.SetActive(true);
    }

    public void PlayGo()
    {
        Controller.SoundPlayer.PlayClipAtPoint(goSound, Vector3.zero);

        // Remove skip button
        SkipObject.SetActive(false);
    }
    
    public void CountdownFinished()
    {
        Fire.Stop();
        Controller.CountdownFinished();
    }

    public void Skip()
    {
        // Jumps the "countdown" state to 80% of its normalized time on layer 0, then plays the go
        // sound and hides the skip button at once.
        this.gameObject.GetComponent<Animator>().Play("countdown", 0, 0.8f);
        PlayGo();
    }
}
