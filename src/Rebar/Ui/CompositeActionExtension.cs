/*
 * Joins two actions into a CompositeAction, reusing whichever side is already composite.
 */
namespace Rebar.Ui
{
    public static class CompositeActionExtension
    {
        public static CompositeAction And(this IAction first, IAction with)
        {
            if (with == null)
            {
                return first as CompositeAction ?? new CompositeAction(first);
            }

            if (first is CompositeAction)
            {
                return (first as CompositeAction).And(with);
            }

            if (with is CompositeAction)
            {
                // The argument order is reversed here, so first is added to the composite held in
                // with.
                return (with as CompositeAction).And(first);
            }

            return new CompositeAction(first, with);
        }
    }
}
