// Stand-in for Immersion's TouchSense haptics plugin (TouchSense): keeps the haptics switch, plays nothing.
public class TouchSense
{
	public static readonly TouchSense instance = new TouchSense();

	public bool hapticsEnabled = true;
}
