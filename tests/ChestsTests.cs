using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Analytics.Experimental;
using Xunit;

public class ChestsTests : GameTest
{
	[Fact]
	public void OpenedChestsGiveTheirSlotAndReachTheServer()
	{
		GameServer server = StartServer();
		ChestsManager c = ChestsManager.Instance;
		// Chest 50 returns -1, yet it is still reported as opened just after.
		Assert.Equal(new[] { 5, 0, 1, 4, -1 }, new[] { 21, 45, 90, 450, 50 }.Select(c.OpenChest));
		Assert.True(c.isOpened(90) && c.isOpened(50) && !c.isOpened(135));
		Assert.Equal(new object[] { 21, 45, 90, 450, 50 }, AnalyticsEvent.Recorded.Where(e => e.Key == "chestOpened").Select(e => e.Value["chest"]));
		Assert.Equal(5, FB.LoggedEvents.Count(e => e.Name == "Chest Opened"));
		Assert.Equal("[21,45,90,450,50]", PlayerPrefs.GetString("deltaopenedChests"));
		Assert.True(EngineLoop.RunUntil(() => c.DeltaOpenedChests.Count == 0));
		Assert.Equal("[21,45,90,450,50]", PlayerPrefs.GetString("openedChests"));
		Assert.Equal(Fresh<UserManager>().UserId, server.Records("ot_user").Single()["id"].str);

		c.UpdateFromServerState(new JSONObject("{\"chests\":[21,135]}"));
		Assert.True(c.isOpened(135) && !c.isOpened(90));
	}
}
