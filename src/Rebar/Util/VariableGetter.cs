namespace Rebar.Util
{
	/// <summary>Supplies an evaluator variable's current value each time it is read.</summary>
	public delegate double VariableGetter();
}
