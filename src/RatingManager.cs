/*
 * Decides when to ask for an app rating, using counters kept in PlayerPrefs so they persist
 * between sessions.
 */
using UnityEngine;

public class RatingManager {
	private static RatingManager m_Instance;

	public RatingManager ()
	{
	}
	public static RatingManager Instance {
		get {
			if (m_Instance == null) {
				m_Instance = new RatingManager ();
			}
			return m_Instance;
		}
	}

	public void Increase(){
		int ratingCounter = PlayerPrefs.GetInt ("ratingCounter",0);
		ratingCounter += 1;
		PlayerPrefs.SetInt ("ratingCounter", ratingCounter);
	}

	public bool ShouldShow(){
		bool dontrate = PlayerPrefs.GetInt ("dontRateAgain",0)==1;
		if (!dontrate) {
			int ratingInterval = PlayerPrefs.GetInt ("RatingInterval",5);
			int ratingCounter = PlayerPrefs.GetInt ("ratingCounter");
			// The interval defaults to 5. After five Increase calls with no stored RatingInterval,
			// this returns true until onLater resets the counter or neverAgain blocks it for good.
			if (ratingCounter>=ratingInterval){
				return true;
			}
			return false;
		} else {
			return false;
		}
	}

	public void onLater(){
		PlayerPrefs.SetInt ("ratingCounter",0);
	}


	public void neverAgain(){
		PlayerPrefs.SetInt ("dontRateAgain", 1);	
	}



}
