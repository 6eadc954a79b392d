using UnityEngine.Purchasing;

/// <summary>
/// A coin pack as the store shows it: coins, price, the price it replaces when it is an offer, and
/// whether it also gives lives.
/// </summary>
public class CoinProduct
{
	public int NCoins { get; set; }
	public string PriceString { get; set; }
	public string OriginalPriceString { get; set; }
	public bool GivesLives { get; set; }
	public bool IsCoinOffer { get; set; }
	public Product InAppProduct { get; set; }
}
