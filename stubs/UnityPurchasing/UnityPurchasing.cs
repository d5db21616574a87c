// Stands in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the products the builder
// added and answers each purchase a second later, unpaid (OnPurchaseFailed with PaymentDeclined, nothing
// granted), and each restore false. Only a test's own call to UnityPurchasing.TestPayNext makes the next
// purchase pay (ProcessPurchase).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, PaymentDeclined, DuplicateTransaction
	}

	public enum InitializationFailureReason { }

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			Product product = new Product();
			product.definition = new ProductDefinition { id = id, type = type };
			products.Add(product);
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	// The store lists no titles or prices: the title is the product id, the price 0.
	public class ProductMetadata
	{
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get { return ""; } }
		public string localizedPriceString { get { return localizedPrice.ToString(System.Globalization.CultureInfo.InvariantCulture); } }
		public decimal localizedPrice { get { return 0m; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get { return new ProductMetadata { localizedTitle = definition.id }; } }
		public bool availableToPurchase { get { return true; } }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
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

	public static class UnityPurchasing
	{
		static bool payNext;

		// Test hook, called only by a test: the next purchase pays.
		public static void TestPayNext()
		{
			payNext = true;
		}

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store();
			store.listener = listener;
			store.products = new ProductCollection { all = builder.products.ToArray() };
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			public IStoreListener listener;
			public ProductCollection products { get; set; }

			public void InitiatePurchase(Product product)
			{
				bool pay = payNext;
				payNext = false;
				Debug.Log("Unity IAP: purchase " + product.definition.id + (pay ? " paid" : " declined"));
				Later(() => {
					if (pay) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
					else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				});
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				Debug.Log("Unity IAP: restore, nothing to restore");
				Later(() => callback(false));
			}
		}

		// The store answers as a player would, a second after the request, not in the caller's frame.
		static void Later(Action answer)
		{
			GameObject holder = new GameObject();
			holder.name = "Unity IAP answer";
			holder.AddComponent<StoreAnswer>().answer = answer;
		}

		class StoreAnswer : MonoBehaviour
		{
			public Action answer;
			float wait = 1f;

			void Update()
			{
				wait -= Time.unscaledDeltaTime;
				if (wait > 0f || answer == null) return;
				Action a = answer;
				answer = null;
				Destroy(gameObject);
				a();
			}
		}
	}
}
