/// <summary>
/// Surface and object material kinds; Puck is zero and so the default value.
/// </summary>
public enum MaterialType
{
	Puck,
	Ice,
	Wall,
	Pipe,
	Net,
	GoaliePad,
	GoalieSkate,
	GoalieHelmet,
	GoalieStick,
	WaterBottle,
	IceBlock
}
