using Rebar.Util;

/// <summary>
/// Accumulates real play time into the save's TotalPlayTime, measured from the device's
/// elapsed-realtime clock in milliseconds.
/// </summary>
public class GameTimer
{

    private SaveGame SaveGame;
    private long loadTimestamp;               // Load or Resume time
    private bool paused;

	public GameTimer(SaveGame saveGame)
    {
        this.SaveGame = saveGame;
        this.loadTimestamp = TimeManager.GetElapsedRealtime();  
	}

    // Call this frequently to ensure we have an accurate measurement of the elapsed time
	public void Update() 
    {
        if (this.paused)
            return;

        long nowTime = TimeManager.GetElapsedRealtime();
        // Whole seconds are added on each update; the remaining fraction is carried over to the
        // next call by advancing the timestamp only by the seconds counted.
        long elapsedSeconds = (nowTime - this.loadTimestamp) / 1000;
        this.SaveGame.PreferencesData.TotalPlayTime += (int)elapsedSeconds;
        this.loadTimestamp += elapsedSeconds * 1000;
	}

    // Call this when pausing the game 
    public void Pause()
    {
        this.Update();
        this.paused = true;
    }

    // Call this when resuming the game
    public void Resume()
    {
        // Resetting the timestamp excludes time spent paused from play time.
        this.loadTimestamp = TimeManager.GetElapsedRealtime();
        this.paused = false;
    }

    // Total game time
    public double Value
    {
        get 
        {
            if (this.paused)
                return this.SaveGame.PreferencesData.TotalPlayTime;

            // While running, the result includes the unflushed seconds since the last update, as a
            // fraction.
            return this.SaveGame.PreferencesData.TotalPlayTime + ((TimeManager.GetElapsedRealtime() - this.loadTimestamp) / 1000.0);
        }
    }
}
