/*
 * Tests buying through Purchaser and Unity IAP. It covers the six coin packs and the timed coin
 * offer that takes a pack's place. A paid purchase grants coins, lives or ad removal and is
 * tracked and recorded on the server. Unpaid, unknown and mismatched purchases grant nothing,
 * offers start and end by session count and hours, and the start-up popup chain shows an offer
 * that can be bought. The listener records "init", "+id" and "-id" in told. Buy queues a payment
 * unless paid is false, so an unpaid buy ends in onPurchaseFailed. HoursAgo stores a time that
 * many hours back as its Ticks text. Pack flattens a CoinProduct into a tuple so a whole pack
 * compares in one assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests : GameTest, IPurchaserListener
{
	readonly List<string> told = new List<string>();

	void IPurchaserListener.onPurchaseSucces(Product p) { told.Add("+" + p.definition.id); }
	void IPurchaserListener.onPurchaseFailed(Product p) { told.Add("-" + p.definition.id); }
	void IPurchaserListener.onPurchaserInitialized() { told.Add("init"); }

	static List<CoinProduct> Products { get { return ProductsManager.Instance.Products; } }

	void InitStore()
	{
		MainMenuScene.BuildManagers();
		Purchaser.Instance().Delegate = this;
		Purchaser.Instance().InitializePurchasing();
		// One frame is enough for the "init" callback, as the first test asserts.
		EngineLoop.Frame();
	}

	static void Buy(string id, bool paid = true)
	{
		if (paid)
			UnityPurchasing.PayNextPurchase(id);
		Purchaser.Instance().BuyProductID(id);
		EngineLoop.Frame();
	}

	static void HoursAgo(string key, int hours)
	{
		PlayerPrefs.SetString(key, DateTime.Now.AddHours(-hours).Ticks.ToString());
	}

	static object Pack(CoinProduct p)
	{
		return (p.InAppProduct.definition.id, p.NCoins, p.PriceString, p.OriginalPriceString, p.GivesLives, p.IsCoinOffer);
	}

	[Fact]
	public void TheStoreListsSixPacksWithARunningOfferInPlaceOfItsPack()
	{
		InitStore();
		Assert.Equal(new[] { "init" }, told);
		Assert.Equal(new[] { 100, 550, 1200, 2500, 6500, 14000 }, Products.Select(p => p.NCoins));
		Assert.Equal(new[] { "$0.99", "$4.99", "$9.99", "$19.99", "$49.99", "$99.99" }, Products.Select(p => p.PriceString));
		// Only the three largest packs give lives.
		Assert.Equal(new[] { false, false, false, true, true, true }, Products.Select(p => p.GivesLives));
		Assert.Equal(Purchaser.kProductCoins6, Products[5].InAppProduct.definition.id);

		// Three sessions with the store ready start an offer. It takes pack 0's slot with 200
		// coins for the same $0.99 and shows "100 coins" as the original.
		UserManager.Instance.NSesions = 3;
		Assert.True(OffersManager.Instance.ShouldStartOffer());
		Assert.Equal((Purchaser.kProductCoins1a, 200, "$0.99", "100 coins", false, true), Pack(Products[0]));

		// A refused payment grants nothing, marks no purchase and leaves the offer running.
		Buy(Purchaser.kProductCoins1a, false);
		Assert.Equal("-" + Purchaser.kProductCoins1a, told.Last());
		Assert.Equal(0, CoinsManager.Instance.CurrentCoins);
		Assert.False(UserManager.Instance.HasMadePurchases);
		Assert.Equal(Purchaser.kProductCoins1a, OffersManager.Instance.ActiveOffer);

		Assert.True(ProductsManager.Instance.ShouldShowRemoveAds);
		// On the default platform nothing is requested, but on iPhone a restore request goes out.
		Purchaser.Instance().RestorePurchases();
		Assert.Equal(0, UnityPurchasing.RestoreRequests);
		Application.platform = RuntimePlatform.IPhonePlayer;
		Purchaser.Instance().RestorePurchases();
		Assert.Equal(1, UnityPurchasing.RestoreRequests);
	}

	[Fact]
	public void PaidPurchasesGrantTheirPacksAndReachTheServer()
	{
		StartServer();
		InitStore();
		UserManager.Instance.NSesions = 3;
		OffersManager.Instance.ShouldStartOffer();
		// Two lives are lost first, so the refill to MAXLIVES below is visible.
		livesManager.Instance.DecreaseLives();
		livesManager.Instance.DecreaseLives();
		string[] ids = { Purchaser.kProductCoins1a, Purchaser.kProductCoins4, Purchaser.kProductRemoveAds };
		Buy(ids[0]);
		// The offer pack gives no lives, and the player is not immune after it.
		Assert.False(livesManager.Instance.isImmune);
		Buy(ids[1]);
		Buy(ids[2]);

		Assert.Equal(ids.Select(id => "+" + id), told.Skip(1));
		// 200 from the offer pack plus 2500 from pack 4; ad removal adds no coins.
		Assert.Equal(200 + 2500, CoinsManager.Instance.CurrentCoins);
		Assert.True(livesManager.Instance.isImmune);
		Assert.Equal(livesManager.MAXLIVES, livesManager.Instance.CurrentLives);
		Assert.True(UserManager.Instance.HasMadePurchases && UserManager.Instance.Hasadsremoved);
		Assert.False(ProductsManager.Instance.ShouldShowRemoveAds);
		// Buying the offer ends it, and pack 0 goes back to kProductCoins1.
		Assert.Equal("", OffersManager.Instance.ActiveOffer);
		Assert.Equal(Purchaser.kProductCoins1, Products[0].InAppProduct.definition.id);
		// The session part equals the NSesions set above.
		Assert.Equal((3, 3), (OffersManager.Instance.LastPurchaseIndex, OffersManager.Instance.LastPurchaseSession));
		Assert.Equal(ids, AppsFlyer.Tracked.Select(e => e.Value["af_content_id"]));
		// Revenue is the price without its currency sign, so $19.99 is sent as "19.99".
		Assert.Equal("19.99", AppsFlyer.Tracked[1].Value["af_revenue"]);
		Assert.True(EngineLoop.RunUntil(() => server.Records("ot_purchase").Count == 3, 10));
		// The server records may arrive in any order, so both sides are sorted. Only the ad
		// removal is flagged isAd 1.
		Assert.Equal(new[] { ids[0] + 0, ids[1] + 0, ids[2] + 1 }.Order(), server.Records("ot_purchase").Select(r => r["product"].str + r["rt_main"]["isAd"]).Order());
	}

	[Fact]
	public void CoinOffersFollowSessionsHoursAndPayerStatus()
	{
		OffersManager offers = OffersManager.Instance;
		UserManager.Instance.NSesions = 3;
		// Before the store is initialised, three sessions do not start an offer.
		Assert.False(offers.ShouldStartOffer());
		InitStore();
		UserManager.Instance.NSesions = 2;
		Assert.False(offers.ShouldStartOffer());
		UserManager.Instance.NSesions = 3;
		Assert.True(offers.ShouldStartOffer());
		// A running offer reports index 1.
		Assert.Equal((Purchaser.kProductCoins1a, 1), (offers.ActiveOffer, offers.OfferIndex()));
		// An offer lasts 24 hours. At 23 it keeps running, at 24 it ends, and ending is reported
		// true only once.
		HoursAgo("offerStart", 23);
		Assert.False(offers.ShouldEndOffer());
		HoursAgo("offerStart", 24);
		Assert.True(offers.ShouldEndOffer());
		Assert.False(offers.ShouldEndOffer());
		// Once the offer has ended, the index is 0 and pack 0 is no longer an offer.
		Assert.Equal((0, false), (offers.OfferIndex(), Products[0].IsCoinOffer));

		UserManager.Instance.NSesions = 5;
		HoursAgo("lastOfferEnd", 49);
		// For a non-payer, neither session 5 with 49 hours since the last offer nor session 6 with
		// 47 hours starts one.
		Assert.False(offers.ShouldStartOffer());
		UserManager.Instance.NSesions = 6;
		HoursAgo("lastOfferEnd", 47);
		Assert.False(offers.ShouldStartOffer());

		// This buy makes the player a payer. At session 9 an offer needs 72 hours since the last
		// one: 71 refuses and 72 starts it.
		Buy(Purchaser.kProductCoins3);
		UserManager.Instance.NSesions = 9;
		HoursAgo("lastOfferEnd", 71);
		Assert.False(offers.ShouldStartOffer());
		HoursAgo("lastOfferEnd", 72);
		Assert.True(offers.ShouldStartOffer());
		// The payer's offer takes the third pack's slot, with the same 1200 coins at $7.99 instead
		// of $9.99.
		Assert.Equal((Purchaser.kProductCoins3a, 1200, "$7.99", "$9.99", false, true), Pack(Products[2]));
	}

	static T With<T>(T o, string property, object value)
	{
		// Sets a named public property by reflection and returns the same object, so calls can be
		// nested to build a Product and PurchaseEventArgs.
		typeof(T).GetProperty(property).SetValue(o, value);
		return o;
	}

	[Fact]
	public void NothingIsGrantedForAnAbsentProductOrARefusedReceipt()
	{
		// A buy before InitStore and one for the unknown id "c7" reach no callback.
		Buy(Purchaser.kProductCoins2);
		InitStore();
		Buy("c7");
		Assert.Equal(new[] { "init" }, told);

		Buy(Purchaser.kProductCoins1);
		Product c6 = Purchaser.Instance().ProductWithId(Purchaser.kProductCoins6);
		// forged pairs pack 6's definition with pack 1's receipt. ProcessPurchase returns Complete
		// for it and for the unpaid pack 6, yet only pack 1's 100 coins and one tracking event
		// result.
		Product forged = With(With(new Product(), "definition", c6.definition), "receipt", Purchaser.Instance().ProductWithId(Purchaser.kProductCoins1).receipt);
		foreach (Product p in new[] { c6, forged })
			Assert.Equal(PurchaseProcessingResult.Complete, Purchaser.Instance().ProcessPurchase(With(new PurchaseEventArgs(), "purchasedProduct", p)));
		Assert.Equal(100, CoinsManager.Instance.CurrentCoins);
		Assert.Equal(new[] { "init", "+" + Purchaser.kProductCoins1 }, told);
		Assert.Single(AppsFlyer.Tracked);

		// Turning Interstitials off hides the remove-ads offer.
		RemoteSettings.Set("Interstitials", 0);
		RemoteSettings.ForceUpdate();
		Assert.False(ProductsManager.Instance.ShouldShowRemoveAds);
	}

	static T Shown<T>() where T : Component
	{
		// Returns the first active instance of T in the scene, or null.
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();
	}

	[Fact]
	public void TheStartUpChainShowsTheOfferPopupThatBuysAndCloses()
	{
		StartServer();
		UserManager.Instance.NSesions = 2;
		// With this device model, the start-up chain opens sonypopcontroller first. The coin offer
		// waits until that popup closes.
		SystemInfo.deviceModel = "Xperia Z5";
		MainMenuScene.Build();
		Assert.True(EngineLoop.RunUntil(() => Shown<sonypopcontroller>() != null, 5));
		Assert.Null(Shown<coinOffersController>());
		Shown<sonypopcontroller>().onClose();
		coinOffersController popup = Shown<coinOffersController>();
		// One frame lets the popup fill its labels.
		EngineLoop.Frame();
		Assert.Equal(new[] { "200", "$0.99", "100 coins" }, new[] { popup.lbl_coins.text, popup.lbl_price.text, popup.lbl_originalPrice.text });
		MenuPopupsController chain = popup.transform.parent.GetComponent<MenuPopupsController>();
		Assert.True(chain.isShowingPopup);

		// With no payment queued, this buy fails and the popup stays open.
		popup.onBuy();
		EngineLoop.Frame();
		Assert.Same(popup, Shown<coinOffersController>());
		UnityPurchasing.PayNextPurchase(Purchaser.kProductCoins1a);
		popup.onBuy();
		EngineLoop.Frame();
		Assert.Equal(500 + 200, CoinsManager.Instance.CurrentCoins);
		// a paid offer closes its popup, which gives the purchaser's delegate back
		Assert.Null(Shown<coinOffersController>());
		Assert.Null(Purchaser.Instance().Delegate);
		Assert.False(chain.isShowingPopup);
		// The chain then moves on to the campaign popup, its only child.
		Assert.True(EngineLoop.RunUntil(() => chain.transform.childCount == 1 && chain.transform.GetChild(0).gameObject.name == "CampaignPopup", 5));
	}
}
