using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coin offer popup: shows the offer's coins, price and the price it replaces; buys it, or
/// closes. While it is up it is the purchaser's delegate, and a paid purchase closes it.
/// </summary>
public class coinOffersController : MonoBehaviour, IPurchaserListener
{
	public interface ICoinOffersPopupListener
	{
		void onCoinOffersPopupClosed();
	}

	public Text lbl_coins;
	public Text lbl_price;
	public Text lbl_originalPrice;

	CoinProduct product;
	ICoinOffersPopupListener listener;
	IPurchaserListener previousDelegate;

	public CoinProduct Product
	{
		get { return product; }
		set { product = value; }
	}

	public ICoinOffersPopupListener Listener
	{
		get { return listener; }
		set { listener = value; }
	}

	void Start()
	{
		lbl_coins.text = product.NCoins.ToString();
		lbl_price.text = product.PriceString;
		lbl_originalPrice.text = product.OriginalPriceString;
		previousDelegate = Purchaser.Instance().Delegate;
		Purchaser.Instance().Delegate = this;
	}

	public void onBuy()
	{
		Purchaser.Instance().BuyProductID(product.InAppProduct.definition.id);
	}

	/// <summary>
	/// The popup gives the purchaser's delegate back and leaves the stack before the listener is
	/// told, so what the listener pushes stays.
	/// </summary>
	public void onClose()
	{
		Purchaser.Instance().Delegate = previousDelegate;
		transform.parent.GetComponent<NavigationController>().Pop();
		if (listener != null)
			listener.onCoinOffersPopupClosed();
	}

	public void onPurchaseSucces(UnityEngine.Purchasing.Product p)
	{
		onClose();
	}

	public void onPurchaseFailed(UnityEngine.Purchasing.Product p)
	{
	}

	public void onPurchaserInitialized()
	{
	}
}
