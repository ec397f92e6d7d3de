// Stand-in for Unity IAP's UnityEngine.Purchasing API (the store behind it is StandInStore).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, Unknown
	}

	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	/// <summary>No store extension is asked for on this platform.</summary>
	public interface IExtensionProvider
	{
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		/// <summary>
		/// Both module arguments are ignored in this stub; in Unity IAP the module decides which
		/// store the products are set up for.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The listener hears back on a later frame, on the main thread.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore.Initialize(listener, builder.products);
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }
		/// <summary>
		/// Always the plain id here; Unity IAP can give a product a different id for each store.
		/// </summary>
		public string storeSpecificId { get { return id; } }
		internal ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		/// <summary>
		/// Only the price text and currency code are kept here; Unity IAP metadata also carries a
		/// title, a description and a decimal price.
		/// </summary>
		internal ProductMetadata(string localizedPriceString, string isoCurrencyCode)
		{
			this.localizedPriceString = localizedPriceString;
			this.isoCurrencyCode = isoCurrencyCode;
		}

		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		private readonly Product[] _products;

		internal ProductCollection(Product[] products)
		{
			_products = products;
		}

		public Product[] all { get { return _products; } }

		public Product WithID(string id)
		{
			return System.Array.Find(_products, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
