/*
 * Checks playback of recorded runs. RandomManager returns the given ints and floats in order
 * whatever range is asked, reports them as its state, throws once they run out, and Reset empties
 * it. HistoryManager returns the recorded moves in order.
 */
using System;
using Xunit;

public class ReplayTests : GameTest
{
	[Fact]
	public void PlaybackGivesBackTheRecordedValuesAndMoves()
	{
		RandomManager r = RandomManager.Instance;
		int live = r.Range(2, 4);
		Assert.InRange(live, 2, 3);
		// The live draw above leaves the state empty.
		Assert.Equal("{\"ints\":[],\"floats\":[]}", r.GetState().ToString());
		r.StartPlayback(new JSONObject("{\"ints\":[7,1],\"floats\":[0.25]}"));
		Assert.Equal(new[] { 7, 1 }, new[] { r.Range(0, 5), r.Range(0, 5) });
		Assert.Equal(0.25f, r.Range(0f, 1f));
		Assert.Equal("{\"ints\":[7,1],\"floats\":[0.25]}", r.GetState().ToString());
		// Only two ints were recorded, so a third int draw throws.
		Assert.Throws<ArgumentOutOfRangeException>(() => r.Range(0, 5));
		r.Reset();
		Assert.Equal("{\"ints\":[],\"floats\":[]}", r.GetState().ToString());

		HistoryManager h = HistoryManager.Instance;
		h.StartPlayback(new JSONObject("[{\"type\":\"normal\"},{\"type\":\"tnt\"}]"));
		// A move added during playback does not grow the two-move history asserted below.
		h.AddTntMove(null);
		Assert.Equal("normal", h.GetNextMove()["type"].str);
		Assert.Equal("tnt", h.GetNextMove()["type"].str);
		Assert.Equal(2, h.History.list.Count);
	}
}
