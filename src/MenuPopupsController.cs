/*
 * Shows the startup popups one after another: a gift popup on matching devices, then a coin offer,
 * then the campaign popup. Each step's close callback starts the next, and a skipped step calls
 * that callback directly. isShowingPopup keeps a campaign that becomes ready partway through from
 * opening early; the chain checks for a ready campaign at its end instead.
 */
using UnityEngine;

public class MenuPopupsController : MonoBehaviour, CampainsManager.ICampainsManagerListener, coinOffersController.ICoinOffersPopupListener, sonypopcontroller.ISonyPopupListener
{
	public GameObject dailyBonuspopup;
	public GameObject coinsOfferPopup;
	public GameObject specialOffersPopup;
	public GameObject sonyPopup;

	public bool isShowingPopup;

    void Start()
    {
        // just to allow the navCOntroller to come up
        Invoke("StartShowingPopups", 0.1f);
    }

    void StartShowingPopups()
    {
		// Set before the chain starts, so CampaignisReadyToShow waits until
		// onCoinOffersPopupClosed clears it.
		isShowingPopup = true;

		string[] sonyStrs = new string[]{ "sony", "xperia", "bravia", "ericcson", "c661", "c5503", "st21i", "st23i", "st26i", "sgp312" };
		bool isSony = false;
		foreach(var p in sonyStrs) {
			// Lower-cases the model name and matches any listed substring.
			if (SystemInfo.deviceModel.ToLowerInvariant().Contains(p))
			{
				isSony = true;
				break;
			}
		}

		if (!UserManager.Instance.HasReceivedSonyGift && isSony) {
			var navController = GetComponent<NavigationController>();
			var popup = Instantiate(sonyPopup);
			popup.GetComponent<sonypopcontroller>().Listener = this;
			navController.Push(popup);
		} else {
			onSonyClosed();
		}
    }


	public void onSonyClosed()
	{
		// From here on, campaign readiness reaches this controller; OnDestroy removes it again.
		CampainsManager.Instance.Listener = this;

		if (OffersManager.Instance.ShouldStartOffer())
		{
			var offerIndex = OffersManager.Instance.OfferIndex();
			// An index of 0 or below means there is no product; the chain then moves straight on.
			if (offerIndex > 0)
			{
				// The offer index counts from 1, so index 2 selects Products[1].
				var p = ProductsManager.Instance.Products[offerIndex - 1];

                // show offers popup
                var navController = GetComponent<NavigationController>();
				var coinPopup = Instantiate(coinsOfferPopup);
				var coinOfferController = coinPopup.GetComponent<coinOffersController>();
				coinOfferController.Product = p;
				coinOfferController.Listener = this;
                navController.Push(coinPopup);
			}
			else
			{
				onCoinOffersPopupClosed();
			}
		}
		else
		{
			onCoinOffersPopupClosed();
		}
	}

	void Update()
	{
	}

	public void OnDestroy()
	{
		CampainsManager.Instance.Listener = null;
	}

	public void onCoinOffersPopupClosed()
	{
		// Marks the chain finished, then shows a campaign that became ready while the chain was
		// running.
		isShowingPopup = false;
		if (CampainsManager.Instance.shouldShowCampaign())
		{
			ShowSpecialPopup();
		}
	}
	#region campaigns

	public void CampaignisReadyToShow()
    {
		// A campaign ready during the chain is skipped here and shown by onCoinOffersPopupClosed.
		if (!isShowingPopup)
		{
			ShowSpecialPopup();
		}
    }

	public void ShowSpecialPopup()
	{
		var navController = GetComponent<NavigationController>();
		var popup = Instantiate(specialOffersPopup);
		navController.Push(popup);
	}
	#endregion
}
