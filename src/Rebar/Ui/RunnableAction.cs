namespace Rebar.Ui
{
    /// <summary>
    /// Waits for its duration and then calls its delegate once. A null delegate makes it a plain
    /// wait.
    /// </summary>
    public class RunnableAction : DurationAction
    {
        public delegate void DoAction();

        private readonly DoAction action;
        private bool ran;

        public RunnableAction(DoAction action, float duration = 0) : base(duration)
        {
            this.action = action;
        }

        public override bool Update(float dt)
        {
            bool done = base.Update(dt);
            if (done)
            {
                Run();
            }
            return done;
        }

        /// <summary>
        /// Finishing early still calls the delegate, but never a second time.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            Run();
        }

        public override void Rewind()
        {
            base.Rewind();
            ran = false;
        }

        private void Run()
        {
            if (ran) return;
            ran = true;
            if (action != null)
            {
                action();
            }
        }
    }
}
