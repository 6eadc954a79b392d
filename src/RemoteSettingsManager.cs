/*
 * Holds game configuration values by key, starting from a bundled defaults JSON resource and
 * overwritten by Unity Remote Settings updates. The single lazily created instance fills one
 * dictionary of strings and ints in its constructor. It also subscribes to RemoteSettings.Updated,
 * so later updates change values in place. GetInt and GetString read the dictionary directly. The
 * array properties and DragonPowerSellInfo gather related keys into fixed-order arrays for callers
 * such as the coin store and purchase handling.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoteSettingsManager {
    private static RemoteSettingsManager m_instance;

	//constant keys

	//conf keys
	public const string kMovesPrice = "MovesPrice";
	public const string kTntPrice = "TntPrice";
	public const string kColorizerPrice = "ColorizerPrice";
	public const string kExtraMovesNumber = "ExtraMovesNumber";
	public const string kExtraTntNumber = "ExtraTntNumber";
	public const string kExtraColorizerNumber = "ExtraColorizerNumber";
	public const string kSlot1UnlockLevel = "Slot1UnlockLevel";
	public const string kSlot2UnlockLevel = "Slot2UnlockLevel";
	public const string kSlot3UnlockLevel = "Slot3UnlockLevel";

    /// <summary>
    /// This base interval key is separate from the ten numbered keys below, which
    /// LifeRegenerationIntervals reads into slots 0 to 9.
    /// </summary>
    public const string kLivesRegenerationInterval = "LivesRegenerationInterval";
    //life keys
    public const string kLivesRegenerationInterval0 = "LivesRegenerationInterval0";
    public const string kLivesRegenerationInterval1 = "LivesRegenerationInterval1";
    public const string kLivesRegenerationInterval2 = "LivesRegenerationInterval2";
    public const string kLivesRegenerationInterval3 = "LivesRegenerationInterval3";
    public const string kLivesRegenerationInterval4 = "LivesRegenerationInterval4";
    public const string kLivesRegenerationInterval5 = "LivesRegenerationInterval5";
    public const string kLivesRegenerationInterval6 = "LivesRegenerationInterval6";
    public const string kLivesRegenerationInterval7 = "LivesRegenerationInterval7";
    public const string kLivesRegenerationInterval8 = "LivesRegenerationInterval8";
    public const string kLivesRegenerationInterval9 = "LivesRegenerationInterval9";

    //product keys
	public const string kC1 = "C1";
	public const string kC2 = "C2";
	public const string kC3 = "C3";
	public const string kC4 = "C4";
	public const string kC5 = "C5";
	public const string kC6 = "C6";
	public const string kC1a = "C1a"; //coins of the offer
	/// <summary>
	/// Read by ProductsManager.ShouldShowRemoveAds, where only the value 1 counts as enabled.
	/// </summary>
	public const string kIntersticials = "Interstitials";
	public const string kPopularIndex = "PopularIndex";
	public const string kTopDealIndex = "TopDealIndex";
	public const string kLifePrice = "LifePrice";
	public const string kLives3Price = "Lives3Price";
	public const string kLivesDayPrice = "LivesDayPrice";
    //low offers
	public const string kLOMovesNumberCoins = "LOMovesNumberCoins";
	public const string kLOMovesPrice = "LOMovesPrice";
	public const string kLOMovesNumberAd = "LOMovesNumberAd";

    //keys for the wheel probabilities
    public const string kWH1 = "WH1";
    public const string kWH2 = "WH2";
    public const string kWH3 = "WH3";
    public const string kWH4 = "WH4";
    public const string kWH5 = "WH5";
    public const string kWH6 = "WH6";
    public const string kWH7 = "WH7";
    public const string kWH8 = "WH8";
    public const string kWH9 = "WH9";
    public const string kWH10 = "WH10";

    //keys for sales
    public const string DPW1Price1= "DPW1Price1";
    public const string DPW1Price2 = "DPW1Price2";
    public const string DPW1Count1 = "DPW1Count1";
    public const string DPW1Count2 = "DPW1Count2";
    public const string DPW2Price1 = "DPW2Price1";
    public const string DPW2Price2 = "DPW2Price2";
    public const string DPW2Count1 = "DPW2Count1";
    public const string DPW2Count2 = "DPW2Count2";

    public const string DPW3Price1 = "DPW3Price1";
    public const string DPW3Price2 = "DPW3Price2";
    public const string DPW3Count1 = "DPW3Count1";
    public const string DPW3Count2 = "DPW3Count2";

    public const string DPW4Price1 = "DPW4Price1";
    public const string DPW4Price2 = "DPW4Price2";
    public const string DPW4Count1 = "DPW4Count1";
    public const string DPW4Count2 = "DPW4Count2";

    public const string DPW5Price1 = "DPW5Price1";
    public const string DPW5Price2 = "DPW5Price2";
    public const string DPW5Count1 = "DPW5Count1";
    public const string DPW5Count2 = "DPW5Count2";

    //keys for offer of coins
    public const string StartingCoinsOfferSession_NP = "StartingCoinsOfferSession_NP";
    /// <summary>
    /// These keys come in _NP and _P pairs for the same coins offer setting; this class reads none
    /// of them itself.
    /// </summary>
    public const string StartingCoinsOfferSession_P = "StartingCoinsOfferSession_P";
    public const string CoinsOfferDuration_NP = "CoinsOfferDuration_NP";
    public const string CoinsOfferDuration_P = "CoinsOfferDuration_P";
    public const string CountDownCoinsOfferSessions_NP = "CountDownCoinsOfferSessions_NP";
    public const string CountDownCoinsOfferSessions_P = "CountDownCoinsOfferSessions_P";
    public const string CountDownCoinsOfferHours_NP = "CountDownCoinsOfferHours_NP";
    public const string CountDownCoinsOfferHours_P = "CountDownCoinsOfferHours_P";

    //new keys for sales
    public const string DragonDiscountDuration = "DragonDiscountDuration";
    /// <summary>
    /// Discounted counterparts of the DPW prices, returned in slots 4 and 5 of DragonPowerSellInfo.
    /// </summary>
    public const string DPW1Price1_D = "DPW1Price1_D";
    public const string DPW1Price2_D= "DPW1Price2_D";
    public const string DPW2Price1_D= "DPW2Price1_D";
    public const string DPW2Price2_D= "DPW2Price2_D";
    public const string DPW3Price1_D= "DPW3Price1_D";
    public const string DPW3Price2_D= "DPW3Price2_D";
    public const string DPW4Price1_D= "DPW4Price1_D";
    public const string DPW4Price2_D= "DPW4Price2_D";
    public const string DPW5Price1_D= "DPW5Price1_D";
    public const string DPW5Price2_D= "DPW5Price2_D";

    public const string InterstitialsMinimumIntervalMinutes = "InterstitialsMinimumIntervalMinutes";
    public const string InterstitialsMinimumLevelsCount = "InterstitialsMinimumLevelsCount";
    public const string RewardedMinimumIntervalMinutes = "RewardedMinimumIntervalMinutes";
    public const string RewardedMaximumDailyCount = "RewardedMaximumDailyCount";
    public const string RewardedMaximumDailyFreeCoinsCount = "RewardedMaximumDailyFreeCoinsCount";
    public const string RewardedVideoCoins = "RewardedVideoCoins";
    public const string SpecialRewardedVideoCoins = "SpecialRewardedVideoCoins";
    public const string SpecialRewardedMinutes0 = "SpecialRewardedMinutes0";
    public const string SpecialRewardedMinutes1 = "SpecialRewardedMinutes1";
    public const string SpecialRewardedCoinsScale = "SpecialRewardedCoinsScale";

    /// <summary>
    /// Link and identifier settings are stored as strings only when the defaults give string
    /// values, so they must be read with GetString.
    /// </summary>
    public const string InviteAppLinkUrl = "InviteAppLinkUrl";
    public const string ShareAppLinkUrl = "ShareAppLinkUrl";
    public const string ScoreAppLinkUrl = "ScoreAppLinkUrl";
    public const string PreviewImageUrl = "PreviewImageUrl";
    public const string AchievemnetsAppLinkUrl = "AchievemnetsAppLinkUrl";
    public const string fbPageId = "fbPageId";
    public const string TwitterUrl = "TwitterUrl";

    public const string AchievementsIconsFolder = "AchievementsIconsFolder";
    public const string LoginRewardCoins = "LoginRewardCoins";
  


    public const string IronsourceAndroidID = "IronsourceAndroidID";
    public const string IronsourceIosID = "IronsourceIosID";
    public const string InviteOneLink = "InviteOneLink";
    public const string FBShareOneLink = "FBShareOneLink";
    public const string TWShareOneLink = "TWShareOneLink";
    public const string InterstitialLevelFrom = "InterstitialLevelFrom";
    public const string InviteText = "InviteText";



	/// <summary>
	/// Each value is boxed as a string or an int according to the defaults file, and that type is
	/// fixed: remote updates keep it. Only keys present in the defaults can be read, because the
	/// dictionary indexer throws KeyNotFoundException for any other key.
	/// </summary>
	private Dictionary<string,System.Object> settingsDictionary;
	private RemoteSettingsManager() {
		// Every remote update runs HandleRemoteUpdate on this instance, and the subscription is
		// never removed here.
		RemoteSettings.Updated += HandleRemoteUpdate;
		settingsDictionary = new Dictionary<string,System.Object>();
        //init with the default file

        TextAsset textAsset = Resources.Load<TextAsset>("defaults");

        JSONObject config = new JSONObject(textAsset.text, -2, false, false);
        // Each top-level key of the defaults resource becomes one entry. A JSON string is stored
        // as a string, and any other value as the int cast of its integer reading. A repeated key
        // would throw, since Add rejects keys that already exist.
        foreach (string key in config.keys) {
            if (config[key].IsString)
            {
                settingsDictionary.Add(key, config[key].str);
            }
            else {
                settingsDictionary.Add(key, (int)config[key].i);
            }
        }

	}
    public static RemoteSettingsManager Instance {
        get{
            if (m_instance == null) {
                // Created on first use, which is when the defaults resource is loaded.
                m_instance = new RemoteSettingsManager();
            }
            return m_instance;
        }
    }

	public int GetInt(string key){
		// This is an unboxing cast, so a key stored as a string throws InvalidCastException.
		// GetString on an int key fails the same way.
		return (int)settingsDictionary[key];
	}

	public string GetString (string key){
		return (string)settingsDictionary[key];
	}

	public void HandleRemoteUpdate (){
		Debug.Log("Handling remote Update");
		// The keys are copied to a list first so the loop can overwrite values without enumerating
		// the dictionary it writes to.
		List<string> keys = new List<string> (settingsDictionary.Keys);
		foreach (string k in keys) {
			// Only keys already loaded from the defaults are refreshed, and remote keys absent
			// from the defaults are ignored. Each value is fetched with the getter that matches
			// the type already stored.
			if (RemoteSettings.HasKey (k)) {
				if (settingsDictionary [k].GetType () == typeof(string)) {
					settingsDictionary [k] = RemoteSettings.GetString (k);
				} else {
					settingsDictionary [k] = RemoteSettings.GetInt (k);
				}

			}
		}
	}


	public int[] startItemsNumbers {
		get {
			// Returns a new array on every read, in the order moves, TNT, colorizer, which matches
			// startItemsPrices index for index.
			int[] result = new int[3];
			result [0] = GetInt (kExtraMovesNumber);
			result [1] = GetInt (kExtraTntNumber);
			result [2] = GetInt (kExtraColorizerNumber);
			return result;
		}
	}

	public int[] startItemsPrices {
		get {
			int[] result = new int[3];
			result [0] = GetInt (kMovesPrice);
			result [1] = GetInt (kTntPrice);
			result [2] = GetInt (kColorizerPrice);
			return result;
		}
	}
	public int[] nCoinsOfPurchases {
		get {
			// Slot i holds the coin count for pack i + 1, from C1 to C6. Because each read returns
			// a fresh array, callers such as ProcessPurchase can change entries without touching
			// the settings.
			int[] result = new int[6];
			result [0] = GetInt (kC1);
			result [1] = GetInt (kC2);
			result [2] = GetInt (kC3);
			result [3] = GetInt (kC4);
			result [4] = GetInt (kC5);
			result [5] = GetInt (kC6);
			return result;
		}
	}

    public int[] wheelProbabilities
    {
        get
        {
            // WH1 to WH10 fill slots 0 to 9, and the values are returned as stored, with no
            // normalizing.
            int[] result = new int[10];
            result[0] = GetInt(kWH1);
            result[1] = GetInt(kWH2);
            result[2] = GetInt(kWH3);
            result[3] = GetInt(kWH4);
            result[4] = GetInt(kWH5);
            result[5] = GetInt(kWH6);
            result[6] = GetInt(kWH7);
            result[7] = GetInt(kWH8);
            result[8] = GetInt(kWH9);
            result[9] = GetInt(kWH10);
            return result;
        }
    }

    //sell dragon power;

    public int[] DragonPowerSellInfo(int i) {
        // Index 0 to 4 selects the DPW1 to DPW5 keys. For i = 2 the result is DPW3Price1,
        // DPW3Price2, DPW3Count1, DPW3Count2, DPW3Price1_D, DPW3Price2_D. Any other index returns
        // six zeros, since no case matches and the array keeps its default values.
        int[] result = new int[6];

        switch (i) {

            case 0:
                result[0] = GetInt(DPW1Price1);
                result[1] = GetInt(DPW1Price2);
                result[2] = GetInt(DPW1Count1);
                result[3] = GetInt(DPW1Count2);
                result[4] = GetInt(DPW1Price1_D);
                result[5] = GetInt(DPW1Price2_D);

                break;
            case 1:
                result[0] = GetInt(DPW2Price1);
                result[1] = GetInt(DPW2Price2);
                result[2] = GetInt(DPW2Count1);
                result[3] = GetInt(DPW2Count2);
                result[4] = GetInt(DPW2Price1_D);
                result[5] = GetInt(DPW2Price2_D);
                break;
            case 2:
                result[0] = GetInt(DPW3Price1);
                result[1] = GetInt(DPW3Price2);
                result[2] = GetInt(DPW3Count1);
                result[3] = GetInt(DPW3Count2);
                result[4] = GetInt(DPW3Price1_D);
                result[5] = GetInt(DPW3Price2_D);
                break;
            case 3:
                result[0] = GetInt(DPW4Price1);
                result[1] = GetInt(DPW4Price2);
                result[2] = GetInt(DPW4Count1);
                result[3] = GetInt(DPW4Count2);
                result[4] = GetInt(DPW4Price1_D);
                result[5] = GetInt(DPW4Price2_D);
                break;
            case 4:
                result[0] = GetInt(DPW5Price1);
                result[1] = GetInt(DPW5Price2);
                result[2] = GetInt(DPW5Count1);
                result[3] = GetInt(DPW5Count2);
                result[4] = GetInt(DPW5Price1_D);
                result[5] = GetInt(DPW5Price2_D);
                break;
        }
        return result;
    }

    // life regeneration
    public int[] LifeRegenerationIntervals {
        get {
            // Each numbered key fills the slot with the same number. The unnumbered
            // kLivesRegenerationInterval key is not part of this array.
            int[] result = new int[10];
            result[0] = GetInt(kLivesRegenerationInterval0);
            result[1] = GetInt(kLivesRegenerationInterval1);
            result[2] = GetInt(kLivesRegenerationInterval2);
            result[3] = GetInt(kLivesRegenerationInterval3);
            result[4] = GetInt(kLivesRegenerationInterval4);
            result[5] = GetInt(kLivesRegenerationInterval5);
            result[6] = GetInt(kLivesRegenerationInterval6);
            result[7] = GetInt(kLivesRegenerationInterval7);
            result[8] = GetInt(kLivesRegenerationInterval8);
            result[9] = GetInt(kLivesRegenerationInterval9);
            return result;
        }
    }
}
