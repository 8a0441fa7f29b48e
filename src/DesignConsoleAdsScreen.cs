/*
 * Gives a debug console for ad points. DesignConsoleAdsScreen lists one button per key of the
 * remote config's adPoints dictionary, and each button pushes a DesignConsoleAdPointScreen for
 * that name. The per-point screen redraws every frame and polls AdManager for the point's status.
 * Its buttons request or show an ad, either as a plain interstitial or as an incentivized one,
 * depending on the Incentivized flag. The incentivized result comes back through a callback and is
 * kept in a field so that later frames can show it.
 */
using Rebar.Sauron;
using Rebar.Util;

public class DesignConsoleAdPointScreen : DesignConsoleScreen
{
    private string AdPointName;
    /// <summary>
    /// Picks between the plain and the incentivized AdManager calls for both buttons; it starts
    /// false, and its toggle is drawn only while the status is null.
    /// </summary>
    private bool Incentivized;
    /// <summary>
    /// Stays null until an incentivized show reports back, then holds the result text drawn under
    /// the buttons.
    /// </summary>
    private string IncentivizedResult;

    public DesignConsoleAdPointScreen(string adPointName) : base("Ad Point: " + adPointName)
    {
        this.AdPointName = adPointName;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        InterstitialAdPointStatus status = AdManager.Instance.GetAdPointStatus(AdPointName);

        // Loading is tested before HasAd, so a point with both a loading and a current adapter
        // shows Loading Ad; the final else covers a current adapter that no longer has an ad.
        if (status == null)
        {
            Incentivized = DesignConsoleToggleControl.DisplayOnce("Treat As Incentivized", Incentivized);
            DesignConsoleTextControl.DisplayOnce("Status: ", "Not initialized");
        }
        else if (status.CurrentAdAdapter == null && status.LoadingAdAdapter == null)
        {
            DesignConsoleTextControl.DisplayOnce("Status: ", "Idle (No ad loaded)");
        }
        else if (status.LoadingAdAdapter != null)
        {
            DesignConsoleTextControl.DisplayOnce("Status: ", "Loading Ad");
            DesignConsoleTextControl.DisplayOnce("Network: ", status.LoadingAdAdapter);
        }
        else if (status.HasAd)
        {
            DesignConsoleTextControl.DisplayOnce("Status: ", "Has Ad");
            DesignConsoleTextControl.DisplayOnce("Network: ", status.CurrentAdAdapter);
        }
        else
        {
            DesignConsoleTextControl.DisplayOnce("Status: ", "Displayed Ad");
            DesignConsoleTextControl.DisplayOnce("Network: ", status.CurrentAdAdapter);
        }

        if (DesignConsoleButtonControl.DisplayOnce("Request Ad"))
        {
            if (!Incentivized)
            {
                AdManager.Instance.EnsureInterstitialLoading(AdPointName);
            }
            else
            {
                AdManager.Instance.EnsureIncentivizedInterstitialLoading(AdPointName);
            }
        }

        if (DesignConsoleButtonControl.DisplayOnce("Show Ad (Skip Timer)"))
        {
            if (!Incentivized)
            {
                // Passes null as the second argument and forces display with the timer skipped.
                AdManager.Instance.ShowInterstitial(AdPointName, null, forceDisplay: true, skipTimer: true);
            }
            else
            {
                AdManager.Instance.LoadAndShowIncentivizedInterstitial(AdPointName, delegate(IncentivizedAdResult result)
                {
                    IncentivizedResult = result.ToString();
                });
            }
        }

        if (IncentivizedResult != null)
        {
            DesignConsoleTextControl.DisplayOnce("Result: ", IncentivizedResult);
        }

        base.OnGUI(displayer);
    }
}

public class DesignConsoleAdsScreen : DesignConsoleScreen
{
    public DesignConsoleAdsScreen() : base("Ads")
    {
        AddText("Ad Points");

        var allConfigs = Sauron.Instance.GetConfig();
        var allAdPoints = allConfigs.GetChildDictionary("adPoints");

        foreach (string adPointName in allAdPoints.Keys)
        {
            AddButton(adPointName, 
                (DesignConsoleButtonControl.ButtonClickParameters parameters) => PushAdPointScreen(parameters, adPointName));
        }

        AddButton("Show Ratings Prompt", ShowRatingsPrompt);
    }

    private void PushAdPointScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, string adPointName)
    {
        DesignConsoleAdPointScreen screen = new DesignConsoleAdPointScreen(adPointName);
        parameters.Displayer.PushScreen(screen);
    }

    private void ShowRatingsPrompt(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);
        parameters.Displayer.HideConsole();
    }
}
