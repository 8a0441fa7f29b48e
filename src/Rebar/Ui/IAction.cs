namespace Rebar.Ui
{
    /// <summary>
    /// Something that changes over time. A runner feeds it frame time through Update until Update
    /// reports that it is done.
    /// </summary>
    public interface IAction
    {
        /// <summary>How long the action runs, in seconds.</summary>
        float Duration { get; }

        /// <summary>How much of the action's time has been used so far.</summary>
        float Elapsed { get; }

        /// <summary>Advances the action by dt seconds; true once it has reached its end.</summary>
        bool Update(float dt);

        /// <summary>Jumps to the end state at once.</summary>
        void Finish();

        /// <summary>Goes back to the start, so the action can run again.</summary>
        void Rewind();
    }
}
