/*
 * Finds the current campaign for this game, checks whether this user already took it, and prepares
 * its image for display. Fetch sends a query tagged 1; onResult stores the campaign, and
 * ManageCampain sends a query tagged 2 unless the campaign id matches the last one stored locally.
 * A hit on query 2 records the campaign locally; a miss parses the campaign data and downloads its
 * image, and onImageDownloaded tells the listener it is ready. onCampaingTaken grants the reward
 * and records the take both locally and on the server.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics.Experimental;

public class CampainsManager : IRestInterfaceListener, IImageDownloadedListener
{

	JSONObject activeCampain;
	JSONObject activeCampainInfo;
    Sprite campaignSprite;

	public JSONObject ActiveCampainInfo { get { return activeCampainInfo;}}
	public JSONObject ActiveCampain { get { return activeCampain;}}
    public Sprite CampaignSprite {get {return campaignSprite; }}

    private static CampainsManager m_instance;

    public static CampainsManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new CampainsManager();
            }
            return m_instance;
        }
    }

	public void Fetch()
	{
		// Clearing these first means shouldShowCampaign returns false until a new campaign and its
		// image arrive.
		activeCampain = null;
		campaignSprite = null;
        var mr = new MultiRetrieveRequest();

        var r1 = new RetrieveRequest();
        r1.ObjectType = "ot_campain";
        r1.Filter.Add("f_game", GameManager.GameID);
        // The "s" format gives a sortable local date-time with no zone offset.
        r1.Filter.Add("f_date", DateTime.Now.ToString("s"));
        r1.ResponseTypes.Add("rt_main");

        mr.AddRequest(r1);

        // The tag tells onResult which query the response belongs to.
        mr.tag = 1;
        mr.listener = this;

        RestInterface.Instance.Retrieve(mr);
	}

	public void onResult(ResultBase mres)
	{
        var mrr = (MultiRetrieveResult)mres;
        var r1 = mrr.GetResult(0);
		switch(mrr.Request.tag) {
			case 1:
                // Only exactly one match is used; zero or several leave activeCampain null, as
                // Fetch set it.
                if (r1.RetrievablesCount == 1)
				{
					activeCampain = r1.GetRetrievable(0)["rt_main"];
					ManageCampain();
				}
				break;
			case 2:
                if (r1.RetrievablesCount == 1)
				{
					// A record for this user means the campaign was taken elsewhere; storing it
					// locally makes later fetches skip the server query.
					InformLocalTaken();		// already taken
				} else 
				{
					var campaignData = activeCampain["campaindata"].str;
					// Removes backslashes so the escaped JSON embedded in the string field can be
					// parsed.
					campaignData = campaignData.Replace("\\", string.Empty);
					activeCampainInfo = new JSONObject(campaignData);
					var imageUrl = activeCampainInfo["imageUrl"].str;
					RestInterface.Instance.DownloadTempImage(imageUrl, this);
				}
				break;
		}
	}

	void InformLocalTaken()
	{
		var js = new JSONObject(JSONObject.Type.OBJECT);
		js.AddField("campainid", activeCampain["campainid"].i);
		// Stores the current ticks next to the id; ManageCampain compares only the id.
		js.AddField("when", DateTime.Now.Ticks.ToString());
		PlayerPrefs.SetString("lastcampainshown", js.ToString());
	}

	void ManageCampain()
	{
		if (activeCampain != null)
		{
			var shouldTake = true;
			var cid = (int)activeCampain["campainid"].i;
			var js = PlayerPrefs.HasKey("lastcampainshown")?new JSONObject(PlayerPrefs.GetString("lastcampainshown")):null;
			if (js != null)
			{
				var lastcampid = (int)js["campainid"].i;
				// Only the most recent campaign is remembered, so taking another campaign replaces
				// this entry.
				if (lastcampid == cid)
				{
					shouldTake = false;
				}
			}

			if (shouldTake)
			{
                var mr = new MultiRetrieveRequest();

                var r1 = new RetrieveRequest();
                r1.ObjectType = "ot_campainuser2";
                r1.Filter.Add("f_id", UserManager.Instance.UserId);
                r1.Filter.Add("f_campain", cid);
                r1.ResponseTypes.Add("rt_main");

                mr.AddRequest(r1);

                mr.tag = 2;
                mr.listener = this;

                RestInterface.Instance.Retrieve(mr);
			}
		}
	}
    #region download image

    public void onImageDownloaded(Sprite s)
    {
        campaignSprite = s;
		// The sprite is set even with no listener, so shouldShowCampaign turns true and the popup
		// chain can pick it up later.
		if (listener != null)
		{
			listener.CampaignisReadyToShow();
		}
    }
    #endregion

	public bool shouldShowCampaign() {
		return activeCampain != null && campaignSprite != null;
	}

	public void onCampaingTaken()
	{
		// Needs activeCampainInfo, which is only set on the untaken branch for query 2.
		var count = (int)activeCampainInfo["count"].i;
		var type = activeCampainInfo["type"].str;
		switch(type)
		{
			case "coins":
				CoinsManager.Instance.AddCoins(count);
				AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "manualOffer", Convert.ToSingle(count), "coins", null, null, null, null);
				FacebookAnalyticsManager.LogItemAquired("coins", "manualOffer", count);
				break;
			case "tickets":
				TockensManager.Instance.AddTockens(count);
				AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "manualOffer", Convert.ToSingle(count), "tickets", null, null, null, null);
				FacebookAnalyticsManager.LogItemAquired("tickets", "manualOffer", count);
				break;
			default:
				if (type.StartsWith("dp"))
				{
					// Reads the single character after "dp" as the power index, so "dp3" grants
					// power 3.
					var idp = System.Convert.ToInt32(type.Substring(2, 1));
					DragonPowersManager.Instance.AddPower(idp, count);
					AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "manualOffer", Convert.ToSingle(count), "DP" + idp.ToString(), null, null, null, null);
					FacebookAnalyticsManager.LogItemAquired("DP" + idp.ToString(), "manualOffer", count);
				}
				// Types matching no case grant nothing, but the campaign is still recorded as
				// taken below.
				break;
		}
		InformLocalTaken();
		InformRemoteTaken();
		// Without its image, shouldShowCampaign stays false until another campaign is fetched.
		campaignSprite = null;
	}

	void InformRemoteTaken()
	{
		var cid = (int)activeCampain["campainid"].i;
        var mr = new MultiTransRequest();

        var request = new TransRequest();
        mr.AddRequest(request);

        request.TransType = "TT_USER_GOT_CAMPAIN2";
        request.Attributes.AddField("id", UserManager.Instance.UserId);
        request.Attributes.AddField("cmpid", cid);

        // Sent without a listener, so the transaction's outcome is not observed here.
        RestInterface.Instance.Trans(mr);
	}

	public void Clear()
	{
		// Forgets the last campaign taken, so the next fetch checks with the server again.
		PlayerPrefs.DeleteKey("lastcampainshown");
	}

    /// <summary>
    /// Errors are ignored, leaving the state that Fetch cleared.
    /// </summary>
    public void onError(ResultBase mres)
    {
    }

    ICampainsManagerListener listener;

    public ICampainsManagerListener Listener
    {
        get { return listener; }
        set { listener = value; }
    }

    public interface ICampainsManagerListener
    {
        void CampaignisReadyToShow();
    }
}
