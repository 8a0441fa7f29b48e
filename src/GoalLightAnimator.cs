/*
 * Lights the goal for a fixed time whenever a goal is scored. Starting plays the attached
 * Animation, activates the light object and puts the on textures into both material lists. Update
 * counts elapsed time and, after Duration seconds, reverses all three. A goal scored while the
 * light is on restarts the timer from zero.
 */
using UnityEngine;
using Rebar.Util;

public class GoalLightAnimator : MonoBehaviour
{
    public GameSceneController Controller;
    public GameObject Light;
    public Texture2D OnTexture;
    public Texture2D OffTexture;
    public Texture2D BracketOnTexture;
    public Texture2D BracketOffTexture;
    public Material[] Materials;
    public Material[] BracketMaterials;

    public float Duration = 1.5f;
    public bool On;

    /// <summary>
    /// Seconds since the light last started; advances only while On.
    /// </summary>
    private float time;

    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(GoalScored, "GameEventGoalScored", Controller.Events, false);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void GoalScored(Notification note)
    {
        StartGoalLight();
    }

    private void StartGoalLight()
    {
        On = true;
        time = 0f;
        GetComponent<Animation>().Play();
        Light.SetActive(true);
        foreach (Material material in Materials)
        {
            // SetTexture changes the Material objects themselves, so every renderer that shares
            // these materials switches too.
            material.SetTexture("_MainTex", OnTexture);
        }

        foreach(Material material in BracketMaterials)
        {
            material.SetTexture("_MainTex", BracketOnTexture);
        }
    }

    private void StopGoalLight()
    {
        On = false;
        // Stop only halts the Animation; nothing here resets the objects it animates.
        GetComponent<Animation>().Stop();
        Light.SetActive(false);
        foreach (Material material in Materials)
        {
            material.SetTexture("_MainTex", OffTexture);
        }

        foreach (Material material in BracketMaterials)
        {
            material.SetTexture("_MainTex", BracketOffTexture);
        }
    }

	void Update()
    {
	    if (On)
        {
            time += Time.deltaTime;
            if (time > Duration)
            {
                StopGoalLight();
            }
        }
	}
}
