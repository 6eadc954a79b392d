/*
 * Checks the rating prompt's cadence. Four Increase calls keep it hidden and the fifth shows it.
 * onLater hides it. With a stored interval of 2, a new instance shows it after two more calls, and
 * neverAgain keeps it hidden.
 */
using UnityEngine;
using Xunit;

public class RatingTests : GameTest
{
	[Fact]
	public void ThePromptComesEveryFifthTimeUntilDeclinedForGood()
	{
		RatingManager r = RatingManager.Instance;
		for (int i = 0; i < 4; i++)
			r.Increase();
		Assert.False(r.ShouldShow());
		r.Increase();
		Assert.True(r.ShouldShow());
		r.onLater();
		Assert.False(r.ShouldShow());
		PlayerPrefs.SetInt("RatingInterval", 2);
		r.Increase();
		r.Increase();
		Assert.True(new RatingManager().ShouldShow());
		r.neverAgain();
		r.Increase();
		Assert.False(r.ShouldShow());
	}
}
