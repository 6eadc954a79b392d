/*
 * Wraps Unity IAP as a single lazily created store listener. InitializePurchasing registers every
 * coin pack id, every offer id and the ad-removal item. The store answers asynchronously through
 * OnInitialized, which keeps the controller, loads the coin pack list and notifies the listener.
 * Purchases started by BuyProductID come back through ProcessPurchase, which checks the receipt,
 * reports analytics, informs the game server, then credits coins or removes ads. One optional
 * listener, set through Delegate, receives the initialization, success and failure callbacks.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Analytics;
using UnityEngine.Analytics.Experimental;


/// <summary>
/// Callbacks raised by the purchaser. At most one listener is held, and each call is skipped when
/// none is set.
/// </summary>
public interface IPurchaserListener {
	void onPurchaseSucces (Product p);
	void onPurchaseFailed (Product p);
	void onPurchaserInitialized ();
}

public class Purchaser : IStoreListener
{
	private static Purchaser m_instance;
	private IStoreController m_StoreController; 
	private IExtensionProvider m_StoreExtensionProvider;
	private IPurchaserListener m_delegate;

	public const string kProductRemoveAds = "com.alsavio.colorbuddies.remove_ads";

	/// <summary>
	/// Base pack ids. The digit in each id is what ProcessPurchase uses to find the pack index, and
	/// ids with a letter suffix are offer variants of the same pack.
	/// </summary>
	public const string kProductCoins1 = "com.alsavio.colorbuddies.c1";
	public const string kProductCoins1a = "com.alsavio.colorbuddies.c1a";

	public const string kProductCoins2 = "com.alsavio.colorbuddies.c2";
	public const string kProductCoins2a = "com.alsavio.colorbuddies.c2a";
	public const string kProductCoins2b = "com.alsavio.colorbuddies.c2b";

	public const string kProductCoins3 = "com.alsavio.colorbuddies.c3";
	public const string kProductCoins3a = "com.alsavio.colorbuddies.c3a";
	public const string kProductCoins3b = "com.alsavio.colorbuddies.c3b";

	public const string kProductCoins4 = "com.alsavio.colorbuddies.c4";
	public const string kProductCoins4a = "com.alsavio.colorbuddies.c4a";

	public const string kProductCoins5 = "com.alsavio.colorbuddies.c5";
	public const string kProductCoins5a = "com.alsavio.colorbuddies.c5a";

	public const string kProductCoins6 = "com.alsavio.colorbuddies.c6";
	public const string kProductCoins6a = "com.alsavio.colorbuddies.c6a";

	// Static singleton creator
	public static Purchaser Instance ()
	{
		// If we don't have a static instance, create a one.
		if (m_instance == null) {
			m_instance = new Purchaser ();
		}

		// Return the static access;
		return m_instance;
	}

	// Constructor.
	private Purchaser (){
	}


	public void InitializePurchasing() {

		// Once initialized, further calls do nothing. Before OnInitialized arrives the check is
		// still false, so a call made while the first start is pending starts initialization
		// again.
		if (IsInitialized()){
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// ADD CONSUMABLES
		builder.AddProduct(kProductCoins1, ProductType.Consumable);
		builder.AddProduct(kProductCoins1a, ProductType.Consumable);
		builder.AddProduct(kProductCoins2, ProductType.Consumable);
		builder.AddProduct(kProductCoins2a, ProductType.Consumable);
		builder.AddProduct(kProductCoins2b, ProductType.Consumable);
		builder.AddProduct(kProductCoins3, ProductType.Consumable);
		builder.AddProduct(kProductCoins3a, ProductType.Consumable);
		builder.AddProduct(kProductCoins3b, ProductType.Consumable);
		builder.AddProduct(kProductCoins4, ProductType.Consumable);
		builder.AddProduct(kProductCoins4a, ProductType.Consumable);
		builder.AddProduct(kProductCoins5, ProductType.Consumable);
		builder.AddProduct(kProductCoins5a, ProductType.Consumable);
		builder.AddProduct(kProductCoins6, ProductType.Consumable);
		builder.AddProduct(kProductCoins6a, ProductType.Consumable);

		//ADD NON CONSUMABLE
		builder.AddProduct(kProductRemoveAds, ProductType.NonConsumable);
		UnityPurchasing.Initialize(this, builder);
	}


	public bool IsInitialized() {
		// Both references are set together only in OnInitialized, so this stays false until the
		// store has answered, and it stays false after a failed start.
		return (m_StoreController != null && m_StoreExtensionProvider != null);
	}

	public Product ProductWithId(string pid) {
		if (IsInitialized ()) {
			Product product = m_StoreController.products.WithID (pid);
			return product;
		}
		return null;
	}

	public void BuyProductID(string productId) {

		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			// Unknown ids and products the store marks unavailable are only logged; no failure
			// callback is raised.
			if (product != null && product.availableToPurchase)
			{
				Debug.Log (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id)); 

				m_StoreController.InitiatePurchase (product);
			}
			else
			{
				Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");

			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

			// The callback only logs the overall result. Restored transactions themselves are
			// delivered through ProcessPurchase.
			apple.RestoreTransactions(result => {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	//IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
		// Loading the product list must come after the assignments above, because LoadProducts
		// fetches prices through ProductWithId, which returns null until both references are set.
		ProductsManager.Instance.LoadProducts ();
		if (m_delegate != null) {
			m_delegate.onPurchaserInitialized ();
		}
	}


	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// A failed start is only logged. The controller stays null, so later buy and restore calls
		// log and return.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	private bool Validate(PurchaseEventArgs args)
	{
		bool valid = true;
		// The validator is built from the Google Play and Apple tangle data and the app's bundle
		// identifier.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), 
			AppleTangle.Data(), 
			Application.identifier);
		try {

			IPurchaseReceipt[] receipts = validator.Validate(args.purchasedProduct.receipt);
			Debug.Log("Receipt is valid. Contents:");
			bool validReceipt = false;
			foreach (IPurchaseReceipt receipt in receipts) {
				Debug.Log(receipt.productID);
				Debug.Log(receipt.purchaseDate);
				Debug.Log(receipt.transactionID);

				// The receipt counts only if one of its entries names the product being processed.
				// A valid receipt for a different product still fails.
				if (args.purchasedProduct.definition.id == receipt.productID){
					validReceipt = true;
				}

			}
			if (!validReceipt) {
				Debug.Log("Invalid receipt product");
				valid = false;
			}
		} 
		catch (MissingStoreSecretException) {
			Debug.Log("Missing store");
			valid = false;
		}
		catch (IAPSecurityException) {
			Debug.Log("Invalid receipt, not unlocking content");
			valid = false;
		}
		return valid;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		// Every side effect, including crediting coins and calling the listener, happens only for
		// a validated receipt. Complete is returned either way, which tells Unity IAP the
		// transaction is finished.
		if (Validate (args)) {            

			AnalyticsEvent.IAPTransaction("store", Convert.ToSingle(args.purchasedProduct.metadata.localizedPrice),args.purchasedProduct.definition.id,args.purchasedProduct.metadata.localizedDescription,null,null,null);
			InformServer (args.purchasedProduct);
			Dictionary<string, string> dict = new Dictionary<string, string> ();
			dict.Add ("af_currency", args.purchasedProduct.metadata.isoCurrencyCode);
			dict.Add ("af_revenue", "" + args.purchasedProduct.metadata.localizedPrice);
			dict.Add ("af_content_id", args.purchasedProduct.definition.id);
			dict.Add ("af_order_id", args.purchasedProduct.transactionID);
			AppsFlyer.trackRichEvent ("af_purchase", dict);

			// The pack index comes from the first digit from 1 to 6 found in the product id, tried
			// in that order. For an id ending in c4a with no lower digit elsewhere, buyIdx is 4.
			// An id containing none of those digits keeps 0 and takes the ad-removal branch.
			int buyIdx = 0;
			for (int i = 1; i <= 6; i++)
				if (args.purchasedProduct.definition.id.Contains (""+i)) {
					buyIdx = i;
					break;
				}

			// nCoinsOfPurchases builds a fresh array on each read, so overwriting slot 0 for c1a
			// changes only this purchase's credit, not the stored C1 setting.
			int[] coinsOfpurchases = RemoteSettingsManager.Instance.nCoinsOfPurchases;
			if (args.purchasedProduct.definition.id.EndsWith("c1a")) { 
                coinsOfpurchases[0] = RemoteSettingsManager.Instance.GetInt(RemoteSettingsManager.kC1a);
            }      

                //Here we have succesfully bough a coin series
                if (buyIdx > 0) {
				UserManager.Instance.HasMadePurchases = true;
				CoinsManager.Instance.AddCoins (coinsOfpurchases[buyIdx-1]);
				// The pack index is stored zero-based. EndOffer runs after every successful pack
				// purchase, whether or not an offer was bought.
				OffersManager.Instance.LastPurchaseIndex = buyIdx-1;
				OffersManager.Instance.LastPurchaseSession = UserManager.Instance.NSesions;
				OffersManager.Instance.EndOffer ();

				// Packs 4 to 6 pass 2 * 60 = 120 to MakeImmune, matching the GivesLives flag that
				// ProductsManager sets for indices 3 to 5.
				if (buyIdx > 3) {//if the user has bought lives then set the immunity
					livesManager.Instance.MakeImmune (2 * 60);
				}
				// Ids ending in a or b are tagged storeoffer and all others store. For example,
				// c2a and c2b both credit pack 2.
				string itemId = args.purchasedProduct.definition.id.EndsWith("a") || args.purchasedProduct.definition.id.EndsWith("b") ? "storeoffer":"store";
				AnalyticsEvent.ItemAcquired (AcquisitionType.Premium,itemId,coinsOfpurchases[buyIdx-1],"coins",null,null,null);
				FacebookAnalyticsManager.LogItemAquired ("coins", "inApp", coinsOfpurchases [buyIdx - 1]);
		} else {//we have bought the remove ads product
			UserManager.Instance.Hasadsremoved = true;
		}

		if (m_delegate != null) {
			// The listener receives the product looked up again in the store catalog by id, not
			// the instance from the event arguments.
			Product p = ProductWithId (args.purchasedProduct.definition.id);
			m_delegate.onPurchaseSucces (p);
		}
	

		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason)); 
		if (m_delegate != null)
			m_delegate.onPurchaseFailed (product);
	}

	/// <summary>
	/// Sends one TT_USER_MADE_PURCHASE transaction, wrapped in a multi-request, carrying the game
	/// id, user id, product id and an isAd flag that is 1 when the id contains remove_ads.
	/// </summary>
	private void InformServer(Product p) {
		TransRequest request = new TransRequest ();
		request.TransType = "TT_USER_MADE_PURCHASE";
		request.Attributes.AddField ("gid", GameManager.GameID);
		request.Attributes.AddField ("id", UserManager.Instance.UserId);
		request.Attributes.AddField ("product", p.definition.id);
		request.Attributes.AddField ("isAd", p.definition.id.Contains("remove_ads")?1:0);
		MultiTransRequest multireq = new MultiTransRequest ();
		multireq.AddRequest (request);
		RestInterface.Instance.Trans (multireq);
	}

	/// <summary>
	/// A single listener slot: setting it replaces any previous listener, and setting null turns
	/// the callbacks off.
	/// </summary>
	public IPurchaserListener Delegate {
		get {
			return m_delegate;
		}
		set {
			m_delegate = value;
		}
	}
}
