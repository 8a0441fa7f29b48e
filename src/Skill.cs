/// <summary>
/// Three skills with explicit values 0 to 2, which fix their integers regardless of member order.
/// </summary>
public enum Skill
{
	MoreTime = 0,
	MoreStamina = 1,
	MorePoints = 2,
}
