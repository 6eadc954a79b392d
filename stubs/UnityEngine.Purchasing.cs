// Stand-in for Unity IAP, a billing service (not the service): Initialize answers on a later frame
// with the products that were added, priced from the catalogue data/store.json (keyed by the part
// of a product id after its last dot). Every purchase answers unpaid (OnPurchaseFailed), but one
// that a test's own call to PayNextPurchase marked paid, which gets a receipt; the validator refuses
// every receipt but those. GooglePlayTangle and AppleTangle hold no key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IPurchasingModule
	{
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();

		public Product WithID(string id)
		{
			return list.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public static class UnityPurchasing
	{
		static readonly List<string> paid = new List<string>();
		internal static readonly HashSet<string> receipts = new HashSet<string>();
		/// <summary>How many times the Apple restore was asked for.</summary>
		public static int RestoreRequests { get; private set; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store { listener = listener };
			JSONObject catalogue = new JSONObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stubdata", "store.json")));
			string currency = catalogue["currency"].str;
			foreach (ProductDefinition d in builder.products)
			{
				JSONObject price = catalogue["prices"][d.id.Substring(d.id.LastIndexOf('.') + 1)];
				decimal amount = price == null ? 0 : (decimal)price.f;
				// The price string always has a dollar sign and two decimals here, whatever the
				// currency, while the real store localizes it.
				store.products.list.Add(new Product
				{
					definition = d,
					availableToPurchase = price != null,
					metadata = new ProductMetadata
					{
						localizedPrice = Math.Round(amount, 2),
						localizedPriceString = "$" + Math.Round(amount, 2).ToString("0.00", CultureInfo.InvariantCulture),
						localizedDescription = d.id.Substring(d.id.LastIndexOf('.') + 1),
						isoCurrencyCode = currency
					}
				});
			}
			EngineLoop.Later(() => listener.OnInitialized(store, store));
		}

		/// <summary>For a test's own use only: the next purchase of this product is paid.</summary>
		public static void PayNextPurchase(string productId)
		{
			paid.Add(productId);
		}

		internal static void Reset()
		{
			paid.Clear();
			receipts.Clear();
			RestoreRequests = 0;
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			internal IStoreListener listener;
			readonly ProductCollection collection = new ProductCollection();

			public ProductCollection products { get { return collection; } }

			public void InitiatePurchase(Product product)
			{
				EngineLoop.Later(() =>
				{
					if (!paid.Remove(product.definition.id))
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.transactionID = Guid.NewGuid().ToString();
					JSONObject receipt = new JSONObject(JSONObject.Type.OBJECT);
					receipt.AddField("Store", "StandIn");
					receipt.AddField("TransactionID", product.transactionID);
					receipt.AddField("ProductId", product.definition.id);
					product.receipt = receipt.ToString();
					receipts.Add(product.receipt);
					listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
				});
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				RestoreRequests++;
				EngineLoop.Later(() => callback(true));
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
	}

	public class MissingStoreSecretException : IAPSecurityException
	{
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		/// <summary>Refuses every receipt but those that the stand-in store gave to a test-paid purchase.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (unityIAPReceipt == null || !UnityPurchasing.receipts.Contains(unityIAPReceipt))
				throw new IAPSecurityException();
			JSONObject r = new JSONObject(unityIAPReceipt);
			// purchaseDate is the time of the check here, not the purchase time that a real
			// receipt holds.
			return new IPurchaseReceipt[] { new Receipt { productID = r["ProductId"].str, transactionID = r["TransactionID"].str, purchaseDate = DateTime.Now } };
		}

		class Receipt : IPurchaseReceipt
		{
			public string productID { get; set; }
			public DateTime purchaseDate { get; set; }
			public string transactionID { get; set; }
		}
	}

	/// <summary>The store's key for receipt checks: none here.</summary>
	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	/// <summary>The store's root certificate for receipt checks: none here.</summary>
	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
