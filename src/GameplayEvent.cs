/// <summary>
/// Base for gameplay events; subclasses override UpdateGameState to change PeriodStats.
/// </summary>
public abstract class GameplayEvent 
{
    protected GameplayEvent()
    {
    }

    public virtual void UpdateGameState(PeriodStats stats)
    { }
}
