/*
 * Builds the list of six coin packs for the store, pairing each store product with a coin count
 * from remote settings. LoadProducts fills the shared list held by the single lazily created
 * instance. It must run after the store is initialized, because prices come from store product
 * metadata, and Purchaser.OnInitialized calls it at that point. When an offer is active, one base
 * pack in the list is replaced by the offer product.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

public class ProductsManager {

	private static ProductsManager m_instance;
    private List<CoinProduct> products;
    /// <summary>
    /// Product ids and remote setting keys are kept in matching order: entry i of productIds pairs
    /// with entry i of nCoins, and LoadProducts reads both lists by the same index.
    /// </summary>
    private List<string> productIds;
    private List<string> nCoins;
	private ProductsManager () {
        //create product ids
        productIds = new List<string>();
        productIds.Add(Purchaser.kProductCoins1);
        productIds.Add(Purchaser.kProductCoins2);
        productIds.Add(Purchaser.kProductCoins3);
        productIds.Add(Purchaser.kProductCoins4);
        productIds.Add(Purchaser.kProductCoins5);
        productIds.Add(Purchaser.kProductCoins6);

        //create nums
        nCoins = new List<string>();
        nCoins.Add(RemoteSettingsManager.kC1);
        nCoins.Add(RemoteSettingsManager.kC2);
        nCoins.Add(RemoteSettingsManager.kC3);
        nCoins.Add(RemoteSettingsManager.kC4);
        nCoins.Add(RemoteSettingsManager.kC5);
        nCoins.Add(RemoteSettingsManager.kC6);

        //create empty list of products
        products = new List<CoinProduct>();
	}
	public static ProductsManager Instance {
		get{
			if (m_instance == null) {
				m_instance = new ProductsManager ();
			}
			return m_instance;
		}
	}

    public void LoadProducts () {
        //base products
        products.Clear();
        for (int i = 0; i < 6; i++)
        {
            CoinProduct p = new CoinProduct();
            // The coin count is read again on every load, so a remote settings update shows up the
            // next time LoadProducts runs.
            p.NCoins = RemoteSettingsManager.Instance.GetInt(nCoins[i]);

            Product product = Purchaser.Instance().ProductWithId (productIds[i]);
            if (product == null)
            {
                Debug.LogError("No product with " + productIds[i]);
            }
            
            p.PriceString = product.metadata.localizedPriceString;

            // Packs at index 3, 4 and 5 also grant lives, which matches Purchaser.ProcessPurchase
            // setting immunity for buyIdx above 3.
            if (i > 2) {
                p.GivesLives = true;
            }

            p.IsCoinOffer = false;
            p.InAppProduct = product;

            products.Add(p);
        }

        //check if we have an offer product , and use that to replace the current
        string activeOfferId = OffersManager.Instance.ActiveOffer;
        if (activeOfferId.Length > 0) {
            // OfferIndex is treated as one-based. For idx 2 the offer replaces products[1], takes
            // its coins from C2 and shows the price of products[1] as the original price. An index
            // of 0 or less leaves the base list unchanged.
            int idx = OffersManager.Instance.OfferIndex();
            if (idx > 0)
            {
                CoinProduct p = new CoinProduct();
                p.NCoins = RemoteSettingsManager.Instance.GetInt(nCoins[idx - 1]);

                p.OriginalPriceString = products[idx-1].PriceString;
                // For the c1a offer, the original-price text becomes the localized ncoins string
                // with # replaced by the base C1 count, and the coin count switches to the C1a
                // setting.
                if (activeOfferId == Purchaser.kProductCoins1a)
                {
                    p.OriginalPriceString = LocalizationManager.GetString("ncoins").Replace("#", "" + p.NCoins);
                    p.NCoins = RemoteSettingsManager.Instance.GetInt(RemoteSettingsManager.kC1a);
                }
                Product product = Purchaser.Instance().ProductWithId(activeOfferId);
                p.PriceString = product.metadata.localizedPriceString;

                if (idx - 1 > 2)
                {
                    p.GivesLives = true;
                }

                p.InAppProduct = product;
                p.IsCoinOffer = true;

                products[idx - 1] = p;
            }
        }

    }

    public List<CoinProduct> Products {
		get {
			return products;
		}
	}
	public bool ShouldShowRewarded {
		get {
			return true;
		}
	}

	/// <summary>
	/// True only while ads are not yet removed and the Interstitials setting equals 1.
	/// </summary>
	public bool ShouldShowRemoveAds {
		get {
			return 
				!UserManager.Instance.Hasadsremoved && 
					(RemoteSettingsManager.Instance.GetInt (RemoteSettingsManager.kIntersticials) == 1);
		}
	}

}
