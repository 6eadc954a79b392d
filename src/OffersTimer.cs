using UnityEngine;

/// <summary>
/// Ends the dragon offer when its time is up. It lives on an object of its own, kept across scenes,
/// made on first use.
/// </summary>
public class OffersTimer : MonoBehaviour
{
	static OffersTimer m_instance;

	public static OffersTimer Instance
	{
		get
		{
			if (m_instance == null)
			{
				GameObject go = new GameObject("OffersTimer");
				DontDestroyOnLoad(go);
				m_instance = go.AddComponent<OffersTimer>();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// The end comes on a later frame even when no time is left, since this is called while
	/// DragonDiscountManager is still being made.
	/// </summary>
	public void SetDragonOfferTermination(float seconds)
	{
		Invoke("EndDragonOffer", seconds);
	}

	/// <summary>
	/// An offer started since this was set is not ended before its own end.
	/// </summary>
	void EndDragonOffer()
	{
		if (DragonDiscountManager.Instance.ActiveOfferEnd <= System.DateTime.Now)
			DragonDiscountManager.Instance.EndOffer();
	}
}
