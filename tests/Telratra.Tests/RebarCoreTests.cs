using Rebar.Util;
using Xunit;

public class RebarCoreTests
{
	[Fact]
	public void NotificationReachesObserversOfItsNameUntilRemoved()
	{
		var center = NotificationCenter.DefaultCenter;
		var received = new List<Notification>();
		var sender = new object();
		var observer = center.AddObserver(n => received.Add(n), "TestNote");
		center.PostNotification("OtherNote", sender);
		center.PostNotification("TestNote", sender, new Dictionary<string, object> { { "k", 1 } });
		Assert.Single(received);
		Assert.Same(sender, received[0].Sender);
		Assert.Equal(1, received[0].UserInfo["k"]);

		center.RemoveObserver(observer);
		center.PostNotification("TestNote", sender);
		Assert.Single(received);
	}
}
