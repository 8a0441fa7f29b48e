using Rebar.Ui;
using UnityEngine;
using Xunit;

public class RebarUiTests : EngineTest
{
	[Fact]
	public void ActionSequenceReachesItsEndStateOverFrames()
	{
		var puck = new GameObject("Puck");
		bool finished = false;
		// Move 0.5 s, then scale 0.5 s, then report: the runner made on demand removes itself once done.
		puck.AddAction(new SequenceAction(
			new MoveAction(puck.transform, 0.5f, new Vector3(4, 2, 0)),
			new ScaleAction(puck.transform, 0.5f, new Vector3(3, 3, 3)),
			new RunnableAction(() => finished = true)));

		EngineHost.RunFrames(13);   // about 0.25 s at 0.02 s a frame
		Assert.InRange(puck.transform.localPosition.x, 0.5f, 3.5f);
		Assert.Equal(Vector3.one, puck.transform.localScale);
		Assert.False(finished);

		EngineHost.RunFrames(50);
		Assert.Equal(new Vector3(4, 2, 0), puck.transform.localPosition);
		Assert.Equal(new Vector3(3, 3, 3), puck.transform.localScale);
		Assert.True(finished);
		EngineHost.RunFrames(1);
		Assert.True(puck.GetComponent<ActionRunner>() == null);
	}
}
