using Xunit;

public class LevelTests : GameTest
{
	[Fact]
	public void SettingTheLevelIndexReadsItsLevelFile()
	{
		GameManager.Instance.CurrentLevelIndex = 150;
		LevelInfo li = GameManager.Instance.CurrentLevelInfo;
		Assert.Equal(25, li.movements);
		Assert.Equal(4, li.nColors);
		Assert.Equal(new[] { 500, 1500, 3000 }, li.stars);
		// the file's tnt keys feed the broom fields
		Assert.Equal(0.05f, li.broomProbability);
		Assert.Equal(1, li.maxBrooms);
		Assert.Equal(3, li.initialBroomsProbability);
		Assert.Equal(new[] { "0_0", "2_2", "4_4" }, li.tileinfo.Keys);
		Assert.False(li.tileinfo["0_0"].Enabled);
		TileRecord deep = li.tileinfo["2_2"];
		Assert.True(deep.Witched && deep.Frozen);
		Assert.Equal(new[] { 4, 2, 1, 5 }, new[] { deep.Depth, deep.Required, deep.Rock, deep.Walls });
		Assert.Equal(new[] { "3_3", "3_4" }, li.Spinners[1]);
		// 63, less one for the disabled tile and one for depth 0, plus 3 for depth 4
		Assert.Equal(64, li.TotalHeight());
		li.InitProbabilityManagers();
		Assert.Equal(4, li.junkPManager.max);
		Assert.Equal(0.25f, li.junkPManager.probability);

		// a placeholder level has its movements and stars, and the defaults elsewhere
		GameManager.Instance.CurrentLevelIndex = 0;
		Assert.Equal(20, GameManager.Instance.CurrentLevelInfo.movements);
		Assert.Equal(5, GameManager.Instance.CurrentLevelInfo.nColors);
		Assert.Empty(GameManager.Instance.CurrentLevelInfo.tileinfo);
	}
}
