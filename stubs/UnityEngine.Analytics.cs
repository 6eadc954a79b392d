// Stand-in for Unity Analytics (not the service): every event is recorded with its name and
// parameters in AnalyticsEvent.Recorded, and nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }
}

namespace UnityEngine.Analytics.Experimental
{
	public enum AcquisitionType { Soft, Premium }

	public static class AnalyticsEvent
	{
		public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Recorded = new List<KeyValuePair<string, IDictionary<string, object>>>();

		/// <summary>
		/// Always Ok here, while Unity can also return failures such as AnalyticsDisabled.
		/// </summary>
		public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
		{
			Recorded.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData ?? new Dictionary<string, object>()));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult ItemAcquired(AcquisitionType currencyType, string transactionContext, float amount, string itemId, string itemType = null, string level = null, string transactionId = null, IDictionary<string, object> eventData = null)
		{
			// itemType, level, transactionId and eventData are dropped, while Unity sends them
			// when given.
			return Custom("item_acquired", new Dictionary<string, object> { { "currency_type", currencyType }, { "transaction_context", transactionContext }, { "amount", amount }, { "item_id", itemId } });
		}

		public static AnalyticsResult AdStart(bool rewarded, string advertisingNetwork = null, string placementId = null, IDictionary<string, object> eventData = null)
		{
			return Custom("ad_start", new Dictionary<string, object> { { "rewarded", rewarded }, { "placement_id", placementId } });
		}

		public static AnalyticsResult AdComplete(bool rewarded, string advertisingNetwork = null, string placementId = null, IDictionary<string, object> eventData = null)
		{
			return Custom("ad_complete", new Dictionary<string, object> { { "rewarded", rewarded }, { "placement_id", placementId } });
		}

		public static AnalyticsResult IAPTransaction(string transactionContext, float price, string itemId, string itemType = null, string level = null, string transactionId = null, IDictionary<string, object> eventData = null)
		{
			return Custom("iap_transaction", new Dictionary<string, object> { { "transaction_context", transactionContext }, { "price", price }, { "item_id", itemId } });
		}
	}
}
