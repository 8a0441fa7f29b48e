/*
 * Animates crowd sprite sheets by shifting each material's vertical texture offset from frame to
 * frame. Each section cycles idle frames, or cheer frames while its CheerTime is positive. The
 * goal-scored and goal-not-scored events start cheers for home sections and for the other
 * sections. Observers are added in Start and removed in OnDestroy.
 */
using UnityEngine;
using Rebar.Util;

public class CrowdAnimator : MonoBehaviour {

    public GameSceneController Controller;
    public Properties[] CrowdProperties;
    public float FrameTime = 0.25f;
    public float CheerDuration = 3.0f;

    [System.Serializable]
    public struct Properties
    {
        public Material Material;
        /// <summary>
        /// The frame arrays hold vertical texture offsets, not indices.
        /// </summary>
        public float[] IdleFrames;
        public float[] CheerFrames;
        public bool CheersForHomeTeam;

        [System.NonSerialized]
        public float CurrentTime;
        [System.NonSerialized]
        public float CheerTime;
        [System.NonSerialized]
        public int IdleFrameIndex;
        [System.NonSerialized]
        public int CheerFrameIndex;
    }

	// Use this for initialization
	void Start () 
    {
        for(int i = 0; i < CrowdProperties.Length; ++i)
        {
            CrowdProperties[i].Material.mainTextureOffset = new Vector2(0, CrowdProperties[i].IdleFrames[0]);
            // Start times are staggered: 4 sections with FrameTime 0.25 start at 0, 0.0625, 0.125
            // and 0.1875, so they do not flip together.
            CrowdProperties[i].CurrentTime = FrameTime * i/CrowdProperties.Length;
        }
        NotificationCenter.DefaultCenter.AddObserver(this.GoalScored, "GameEventGoalScored", Controller.Events);
        NotificationCenter.DefaultCenter.AddObserver(this.GoalNotScored, "GameEventGoalNotScored", Controller.Events);
	}

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }
	
	// Update is called once per frame
	void Update () 
    {
	    for(int i = 0; i < CrowdProperties.Length; ++i)
        {
            Update(i);
        }
	}

    void Update(int i)
    {
        float deltaTime = Time.deltaTime;
        CrowdProperties[i].CurrentTime += deltaTime;
        // Counts down every frame and goes negative; only a positive value means cheering.
        CrowdProperties[i].CheerTime -= deltaTime;
        if (CrowdProperties[i].CurrentTime >= FrameTime)
        {
            // The remainder carries over: 0.3 becomes 0.05.
            CrowdProperties[i].CurrentTime -= FrameTime;
            // In case we took a while to update, restart the frame timer
            if (CrowdProperties[i].CurrentTime >= FrameTime)
            {
                // After a long stall, say 0.6, the remainder 0.35 is still at least FrameTime, so
                // the timer resets instead of catching up.
                CrowdProperties[i].CurrentTime = 0;
            }
            if (CrowdProperties[i].CheerTime > 0)
            {
                // Idle and cheer frames keep separate indices, so each cycle resumes where it left
                // off. A cheer only shows from the next frame tick.
                CrowdProperties[i].CheerFrameIndex = (CrowdProperties[i].CheerFrameIndex + 1) % CrowdProperties[i].CheerFrames.Length;
                CrowdProperties[i].Material.mainTextureOffset = new Vector2(0, CrowdProperties[i].CheerFrames[CrowdProperties[i].CheerFrameIndex]);
            }
            else
            {
                CrowdProperties[i].IdleFrameIndex = (CrowdProperties[i].IdleFrameIndex + 1) % CrowdProperties[i].IdleFrames.Length;
                CrowdProperties[i].Material.mainTextureOffset = new Vector2(0, CrowdProperties[i].IdleFrames[CrowdProperties[i].IdleFrameIndex]);
            }
        }
    }

    void GoalScored(Notification note)
    {
        for (int i = 0; i < CrowdProperties.Length; ++i)
        {
            if (CrowdProperties[i].CheersForHomeTeam)
            {
                // Each section cheers for 0.75 to 1.25 times CheerDuration (2.25 to 3.75 s at the
                // default), so sections stop at different moments.
                CrowdProperties[i].CheerTime = CheerDuration * UnityEngine.Random.Range(0.75f, 1.25f);
            }
        }
    }

    void GoalNotScored(Notification note)
    {
        for (int i = 0; i < CrowdProperties.Length; ++i)
        {
            if (!CrowdProperties[i].CheersForHomeTeam)
            {
                CrowdProperties[i].CheerTime = CheerDuration * UnityEngine.Random.Range(0.75f, 1.25f);
            }
        }
    }
}
