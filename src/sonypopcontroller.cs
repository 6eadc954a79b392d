using UnityEngine;

/// <summary>
/// The device gift popup: closing it grants the gift coins, once per player.
/// </summary>
public class sonypopcontroller : MonoBehaviour
{
	public interface ISonyPopupListener
	{
		void onSonyClosed();
	}

	public int giftCoins;

	ISonyPopupListener listener;

	public ISonyPopupListener Listener
	{
		get { return listener; }
		set { listener = value; }
	}

	/// <summary>
	/// The popup leaves the stack before the listener is told, so what the listener pushes stays.
	/// </summary>
	public void onClose()
	{
		CoinsManager.Instance.AddCoins(giftCoins);
		UserManager.Instance.HasReceivedSonyGift = true;
		transform.parent.GetComponent<NavigationController>().Pop();
		if (listener != null)
			listener.onSonyClosed();
	}
}
