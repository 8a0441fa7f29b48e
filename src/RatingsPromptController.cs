/*
 * Drives a two-step rating prompt that disables MixedUIUtil input while it exists. The first
 * answer either shows the second dialog or records a dislike and opens feedback. The second
 * answer, Cancel or the back button reports a result to RatingsPromptManager and destroys the
 * prompt. Each path that destroys the prompt re-enables input first.
 */
using System;

using Rebar.Sauron;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class RatingsPromptController : MonoBehaviour {

    public GameObject dialog1;
    public GameObject dialog2;

   

    public enum RatingsPromptResults
    {
        LoveIt,
        LikeIt,
        NotCrazyAboutIt,
        HateIt
    }
	// Use this for initialization
	void Start () {
        SetBlockingOtherClicks(true);
	}
	void SetBlockingOtherClicks(bool blocking)
	{
	    MixedUIUtil.InputEnabled = !blocking;
	}
	// Update is called once per frame
	void Update () {
	
	}

    public void Answer1Submitted(int ratingsPromptResultIndex)
    {
        // The index is cast without a range check; a value outside 0 to 3 matches no case, so
        // nothing happens and the first dialog stays up.
        RatingsPromptResults val = (RatingsPromptResults)ratingsPromptResultIndex;
        switch (val)
        {
            case RatingsPromptResults.LoveIt:
            case RatingsPromptResults.LikeIt:
                SwitchToSecondDialog();
                break;
            case RatingsPromptResults.NotCrazyAboutIt:
            case RatingsPromptResults.HateIt:
                RatingsPromptManager.Instance.UnityDialogResponse((int)RatingsPromptManager.Result.Dislike);
                CrashHandler.Instance.ShowFeedback();
                SetBlockingOtherClicks(false);
                Destroy(gameObject);
                break;
        }
    }

    public void Answer2Submitted(int response)
    {
        
        // Only 0 and 1 map to Like and Decline; any other index, for example 2, reports Later.
        if (response == 0)
        {
           
            RatingsPromptManager.Instance.UnityDialogResponse((int)RatingsPromptManager.Result.Like);
        }
        else if (response == 1)
        {
          
            RatingsPromptManager.Instance.UnityDialogResponse((int)RatingsPromptManager.Result.Decline);
        }
        else
        {
            RatingsPromptManager.Instance.UnityDialogResponse((int)RatingsPromptManager.Result.Later);
        }
        SetBlockingOtherClicks(false);
        Destroy(gameObject);
    }

    private void SwitchToSecondDialog()
    {
        dialog1.SetActive(false);
        dialog2.SetActive(true);

    }

    public void Cancel()
    {
        SetBlockingOtherClicks(false);
        RatingsPromptManager.Instance.UnityDialogResponse((int)RatingsPromptManager.Result.Later);
        UnityEngine.Object.Destroy(this.gameObject);
    }

    public void BackButtonPressed()
    {
        // Back behaves exactly like Cancel and reports Later.
        Cancel();
    }
}
