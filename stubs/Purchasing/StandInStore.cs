// Stand-in for the Google Play store behind Unity IAP (the store itself; not a Unity API). It sells
// only what the host priced, declines every purchase unless a test called ApproveNextPurchase, and
// remembers what it sold; each install records the transactions it was given, as Unity IAP does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		private const string TRANSACTION_LOG_FILE = "StandInStore.transactions";

		private static readonly object s_lock = new object();
		private static readonly Dictionary<string, string[]> s_prices = new Dictionary<string, string[]>();
		private static readonly Dictionary<string, GooglePlayReceipt> s_issued = new Dictionary<string, GooglePlayReceipt>();
		/// <summary>
		/// Ownership lives only in these static tables, so it ends with the process or with Reset,
		/// while Google Play keeps an account's purchases across runs; only the transaction log on
		/// disk outlasts a run.
		/// </summary>
		private static readonly Dictionary<string, string> s_owned = new Dictionary<string, string>();
		private static readonly byte[] s_signingKey = RandomNumberGenerator.GetBytes(32);
		private static int s_approvals;

		//--------------------------------------------------------------
		// HOST / TEST API
		//--------------------------------------------------------------

		/// <summary>Puts a product on sale with the price text and currency the store shows.</summary>
		public static void SetPrice(string productId, string localizedPriceString, string isoCurrencyCode = "USD")
		{
			lock (s_lock) { s_prices[productId] = new[] { localizedPriceString, isoCurrencyCode }; }
		}

		/// <summary>Test-only: the next purchase started is paid for instead of declined.</summary>
		public static void ApproveNextPurchase()
		{
			lock (s_lock) { s_approvals++; }
		}

		/// <summary>Forgets prices, approvals, issued receipts and everything sold.</summary>
		public static void Reset()
		{
			lock (s_lock)
			{
				s_prices.Clear();
				s_issued.Clear();
				s_owned.Clear();
				s_approvals = 0;
			}
		}

		//--------------------------------------------------------------
		// STORE
		//--------------------------------------------------------------

		internal static GooglePlayReceipt FindIssued(string receipt)
		{
			lock (s_lock)
			{
				GooglePlayReceipt found;
				return receipt != null && s_issued.TryGetValue(receipt, out found) ? found : null;
			}
		}

		internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
		{
			List<ProductDefinition> requested = new List<ProductDefinition>(definitions);
			StandInLog.Record("Store", "initialize " + string.Join(", ", requested.ConvertAll(d => d.id)));
			Loom.Initialize();
			Loom.QueueOnMainThread(() => FinishInitialize(listener, requested));
		}

		private static void FinishInitialize(IStoreListener listener, List<ProductDefinition> definitions)
		{
			List<Product> products = new List<Product>();
			bool anyAvailable = false;
			lock (s_lock)
			{
				foreach (ProductDefinition definition in definitions)
				{
					string[] price;
					bool onSale = s_prices.TryGetValue(definition.id, out price);
					if (!onSale)
					{
						Debug.LogWarning("[Store] '" + definition.id + "' has no price (StandInStore.SetPrice): not on sale");
					}
					Product product = new Product(definition, new ProductMetadata(onSale ? price[0] : string.Empty, onSale ? price[1] : string.Empty), onSale);
					string receipt;
					if (s_owned.TryGetValue(definition.id, out receipt))
					{
						product.receipt = receipt;
						product.transactionID = s_issued[receipt].transactionID;
					}
					anyAvailable |= onSale;
					products.Add(product);
				}
			}

			if (!anyAvailable)
			{
				StandInLog.Record("Store", "initialize failed: no products available");
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}

			Controller controller = new Controller(listener, new ProductCollection(products.ToArray()));
			StandInLog.Record("Store", "initialized");
			listener.OnInitialized(controller, controller);

			// Owned purchases this install has not been given yet arrive now (the Android restore).
			HashSet<string> delivered = ReadTransactionLog();
			foreach (Product product in products)
			{
				if (product.hasReceipt && !delivered.Contains(product.transactionID))
				{
					StandInLog.Record("Store", "delivering owned " + product.definition.id);
					Deliver(listener, product);
				}
			}
		}

		private static void Deliver(IStoreListener listener, Product product)
		{
			PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs(product));
			if (result != PurchaseProcessingResult.Complete)
			{
				return;
			}
			WriteTransactionLog(product.transactionID);
			if (product.definition.type == ProductType.Consumable)
			{
				lock (s_lock) { s_owned.Remove(product.definition.id); }
				product.receipt = null;
			}
		}

		private static string IssueReceipt(string productId)
		{
			string token = Guid.NewGuid().ToString("N");
			long purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string json = "{\"orderId\":\"GPA.STANDIN-" + token.Substring(0, 12) + "\",\"packageName\":" + Quote(Application.identifier)
				+ ",\"productId\":" + Quote(productId) + ",\"purchaseTime\":" + purchaseTime
				+ ",\"purchaseState\":0,\"purchaseToken\":" + Quote(token) + "}";
			string signature;
			// Signed with an HMAC under a key made fresh in each process, unlike Google Play,
			// which signs with an RSA key that the app's public key verifies.
			using (HMACSHA256 hmac = new HMACSHA256(s_signingKey))
			{
				signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(json)));
			}
			string payload = "{\"json\":" + Quote(json) + ",\"signature\":" + Quote(signature) + "}";
			string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":" + Quote(token) + ",\"Payload\":" + Quote(payload) + "}";
			lock (s_lock)
			{
				s_issued[receipt] = new GooglePlayReceipt(productId, Application.identifier, token, GooglePurchaseState.Purchased);
				s_owned[productId] = receipt;
			}
			return receipt;
		}

		private static string Quote(string text)
		{
			return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		private static string TransactionLogPath()
		{
			return Path.Combine(Application.persistentDataPath, TRANSACTION_LOG_FILE);
		}

		private static HashSet<string> ReadTransactionLog()
		{
			string path = TransactionLogPath();
			return File.Exists(path) ? new HashSet<string>(File.ReadAllLines(path)) : new HashSet<string>();
		}

		private static void WriteTransactionLog(string transactionID)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TransactionLogPath())));
			File.AppendAllText(TransactionLogPath(), transactionID + "\n");
		}

		private class Controller : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener _listener;
			private bool _purchasing;

			public Controller(IStoreListener listener, ProductCollection products)
			{
				_listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (product == null)
				{
					Debug.LogError("[Store] InitiatePurchase: unknown product '" + productId + "'");
					return;
				}
				if (_purchasing)
				{
					Loom.QueueOnMainThread(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
					return;
				}

				bool approved;
				lock (s_lock)
				{
					approved = s_approvals > 0;
					if (approved)
					{
						s_approvals--;
					}
				}
				_purchasing = true;
				Loom.QueueOnMainThread(() => Answer(product, approved));
			}

			private void Answer(Product product, bool approved)
			{
				_purchasing = false;
				if (!product.availableToPurchase)
				{
					StandInLog.Record("Store", "purchase " + product.definition.id + " unavailable");
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				}
				else if (!approved)
				{
					StandInLog.Record("Store", "purchase " + product.definition.id + " declined");
					// A decline is reported as UserCancelled, the reason Unity IAP gives when the
					// buyer backs out of the store's purchase dialog.
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				}
				else
				{
					product.receipt = IssueReceipt(product.definition.id);
					product.transactionID = FindIssued(product.receipt).transactionID;
					StandInLog.Record("Store", "purchase " + product.definition.id + " approved, transaction " + product.transactionID);
					Deliver(_listener, product);
				}
			}
		}
	}
}
