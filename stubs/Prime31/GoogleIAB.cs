// Stand-in for the Prime31 Google In-App Billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): a store that answers unpaid; only a test's own call makes a purchase pay.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId { get; set; }
		public string productId { get; set; }
		public string developerPayload { get; set; }
		public string purchaseToken { get; set; }
		public string signature { get; set; }
		public string originalJson { get; set; }
	}

	public class GoogleSkuInfo
	{
		public string productId { get; set; }
		public string price { get; set; }
	}

	public class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void InventoryQueried(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
		internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
		internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
		internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
		internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	}

	// Events are raised at once, inside the call that causes them.
	public class GoogleIAB
	{
		// Test hook: the next purchaseProduct pays and hands on this purchase (missing productId, token and JSON are filled in).
		public static GooglePurchase TestPurchaseResult;

		// Paid purchases not consumed yet: every inventory query lists them.
		static List<GooglePurchase> msOwned = new List<GooglePurchase>();
		static int msOrders;

		// The store's product list, SKU to price text, as the host sets it up.
		public static Dictionary<string, string> Products = new Dictionary<string, string>();

		/// <summary>
		/// Reports billing as supported at once here, while the plugin binds to the Play Store
		/// service and can raise billingNotSupportedEvent.
		/// </summary>
		public static void init(string publicKey) {
			Console.WriteLine("[billing] connected, billing supported");
			GoogleIABManager.BillingSupported();
		}

		public static void unbindService() {
			Console.WriteLine("[billing] disconnected");
		}

		public static void queryInventory(string[] skus) {
			var infos = new List<GoogleSkuInfo>();
			foreach (var sku in skus) {
				string price;
				if (Products.TryGetValue(sku, out price)) {
					infos.Add(new GoogleSkuInfo { productId = sku, price = price });
				}
			}
			// Prices come from Products here, while the plugin fetches SKU details from Google
			// Play.
			GoogleIABManager.InventoryQueried(new List<GooglePurchase>(msOwned), infos);
		}

		public static void purchaseProduct(string sku) {
			purchaseProduct(sku, "");
		}

		public static void purchaseProduct(string sku, string developerPayload) {
			GooglePurchase p = TestPurchaseResult;
			TestPurchaseResult = null;
			// Without TestPurchaseResult every purchase fails here, while the plugin opens the
			// Play Store purchase dialog for the player.
			if (p == null) {
				Console.WriteLine("[billing] purchase of " + sku + " not paid");
				GoogleIABManager.PurchaseFailed("Unable to buy item (response: 6:Error): the payment was not made", 6);
				return;
			}
			p.productId = p.productId ?? sku;
			p.orderId = p.orderId ?? "test-order." + (++msOrders);
			p.developerPayload = p.developerPayload ?? developerPayload;
			p.purchaseToken = p.purchaseToken ?? Guid.NewGuid().ToString("N");
			p.originalJson = p.originalJson ?? JsonSerializer.Serialize(new Dictionary<string, object> {
				{ "orderId", p.orderId }, { "productId", p.productId },
				{ "developerPayload", p.developerPayload }, { "purchaseToken", p.purchaseToken } });
			msOwned.Add(p);
			Console.WriteLine("[billing] purchase of " + sku + " paid (test), order " + p.orderId);
			GoogleIABManager.PurchaseSucceeded(p);
		}

		public static void consumeProduct(string sku) {
			GooglePurchase p = msOwned.Find(x => x.productId == sku);
			if (p == null) {
				GoogleIABManager.ConsumeFailed("Unable to consume " + sku + ": item not owned");
				return;
			}
			msOwned.Remove(p);
			Console.WriteLine("[billing] consumed " + sku);
			GoogleIABManager.ConsumeSucceeded(p);
		}
	}
}
