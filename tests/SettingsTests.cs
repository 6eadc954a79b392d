/*
 * Checks RemoteSettingsManager's defaults and what RemoteSettings.ForceUpdate does to them. Known
 * keys take the new value converted to their existing type, unknown keys are not added, and the
 * array helpers gather numbered keys in order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	[Fact]
	public void ARemoteUpdateOverridesKnownKeysKeepingTheirType()
	{
		RemoteSettingsManager s = RemoteSettingsManager.Instance;
		Assert.Equal(new[] { 100, 550, 1200, 2500, 6500, 14000 }, s.nCoinsOfPurchases);
		// The string "600" for C2 becomes the int 600 in the second pack's slot.
		RemoteSettings.Set("C2", "600");
		// An int sent for a string setting reads back as "77".
		RemoteSettings.Set("IronsourceAndroidID", 77);
		RemoteSettings.Set("NoSuchKey", 5);
		RemoteSettings.ForceUpdate();
		Assert.Equal(600, s.nCoinsOfPurchases[1]);
		Assert.Equal("77", s.GetString("IronsourceAndroidID"));
		// An unknown key is dropped, so reading it throws.
		Assert.Throws<KeyNotFoundException>(() => s.GetInt("NoSuchKey"));
	}

	[Fact]
	public void TheArrayHelpersReadTheirKeysInOrder()
	{
		RemoteSettingsManager s = RemoteSettingsManager.Instance;
		Assert.Equal(new[] { 5, 1, 1 }, s.startItemsNumbers);
		Assert.Equal(new[] { 60, 80, 80 }, s.startItemsPrices);
		Assert.Equal(new[] { 20, 20, 25, 25, 30, 30, 30, 30, 30, 30 }, s.LifeRegenerationIntervals);
		RemoteSettings.Set("WH3", 40);
		RemoteSettings.ForceUpdate();
		// WH3 lands in the third slot, so the numbered keys start at 1.
		Assert.Equal(new[] { 10, 10, 40, 10, 10, 10, 10, 10, 10, 10 }, s.wheelProbabilities);
		Assert.Equal(new[] { 50, 120, 1, 3, 25, 60 }, s.DragonPowerSellInfo(0));
		Assert.Equal(new[] { 90, 200, 1, 3, 45, 100 }, s.DragonPowerSellInfo(4));
		// Index 5 is past the last power and yields six zeros.
		Assert.Equal(new int[6], s.DragonPowerSellInfo(5));
	}
}
