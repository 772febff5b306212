// Stand-in for Plugin.InAppBilling (CrossInAppBilling, IInAppBilling): the device has no store, so nothing is ever paid unless a test sets it up through InAppBillingTestStore.
// As Google Play does, the store signs each purchase's JSON with its key; a server checks it with the store's public key.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        ItemUnavailable,
        UserCancelled
    }

    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public string Payload { get; set; }
        public string OriginalJson { get; set; }
        public string Signature { get; set; }

        public override string ToString() => $"ProductId:{ProductId} | AutoRenewing:{AutoRenewing} | State:{State} | Id:{Id}";
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error)
            : base($"Purchase failed: {error}")
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling : IDisposable
    {
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }
}

namespace Plugin.InAppBilling
{
    public class CrossInAppBilling
    {
        private static readonly Lazy<IInAppBilling> implementation =
            new Lazy<IInAppBilling>(() => new InAppBillingImplementation());

        public static IInAppBilling Current => implementation.Value;
    }

    /// <summary>
    /// The billing client. With no store on the device ConnectAsync answers false; a store exists only
    /// after a test opens one with InAppBillingTestStore, and even then only a purchase the test
    /// approved completes.
    /// </summary>
    public class InAppBillingImplementation : IInAppBilling
    {
        private bool connected;

        /// <summary>
        /// The plugin finishes a purchase from the store's buy screen here. No buy screen is ever
        /// shown on this device, so no purchase waits for an activity result and nothing is changed.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            connected = InAppBillingTestStore.IsOpen;
            return Task.FromResult(connected);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            IEnumerable<InAppBillingProduct> products = InAppBillingTestStore.FindProducts(itemType, productIds ?? Array.Empty<string>());
            return Task.FromResult(products);
        }

        /// <summary>
        /// Completes only when a test approved a purchase of this product; otherwise the buyer is
        /// taken to have backed out, as the plugin reports a cancelled buy screen.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            EnsureConnected();
            if (!InAppBillingTestStore.FindProducts(itemType, new[] { productId }).Any())
            {
                throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable);
            }
            var purchase = InAppBillingTestStore.TakeApprovedPurchase(productId, itemType, payload);
            if (purchase == null)
            {
                throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
            }
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// The purchases of this type that the store holds for the device's store account.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            return Task.FromResult(InAppBillingTestStore.Purchases.Where(x => (x.AutoRenewing ? ItemType.Subscription : ItemType.InAppPurchase) == itemType));
        }

        public void Dispose()
        {
            connected = false;
        }

        private void EnsureConnected()
        {
            if (!connected)
            {
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            }
        }
    }

    /// <summary>
    /// Test hook: a test opens a store, lists products in it and approves a purchase. Nothing in the
    /// app calls this, so without a test the app sees no store and no purchase.
    /// </summary>
    public static class InAppBillingTestStore
    {
        private static readonly object sync = new object();
        private static readonly List<(ItemType Type, InAppBillingProduct Product)> products = new List<(ItemType, InAppBillingProduct)>();
        private static readonly Dictionary<(string, ItemType), string> approved = new Dictionary<(string, ItemType), string>();
        private static readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        private static bool open;
        private static readonly RSA key = RSA.Create(2048);

        /// <summary>
        /// The store's public key (base64 SubjectPublicKeyInfo), as the Play Console gives it to the app's server.
        /// </summary>
        public static string PublicKey => Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());

        public static bool IsOpen
        {
            get
            {
                lock (sync)
                {
                    return open;
                }
            }
        }

        /// <summary>The purchases completed so far, oldest first.</summary>
        public static IReadOnlyList<InAppBillingPurchase> Purchases
        {
            get
            {
                lock (sync)
                {
                    return purchases.ToArray();
                }
            }
        }

        /// <summary>Opens the store (if not yet) and lists a product in it.</summary>
        public static void AddProduct(ItemType type, string productId, string name, string currencyCode, long microsPrice)
        {
            lock (sync)
            {
                open = true;
                products.RemoveAll(x => x.Type == type && x.Product.ProductId == productId);
                products.Add((type, new InAppBillingProduct
                {
                    ProductId = productId,
                    Name = name,
                    Description = name,
                    CurrencyCode = currencyCode,
                    MicrosPrice = microsPrice,
                    LocalizedPrice = $"{microsPrice / 1_000_000m:0.00} {currencyCode}"
                }));
            }
        }

        /// <summary>The next PurchaseAsync of this product completes with the given token.</summary>
        public static void ApprovePurchase(ItemType type, string productId, string purchaseToken)
        {
            lock (sync)
            {
                approved[(productId, type)] = purchaseToken;
            }
        }

        /// <summary>Closes the store and forgets products, approvals and purchases.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                open = false;
                products.Clear();
                approved.Clear();
                purchases.Clear();
            }
        }

        internal static List<InAppBillingProduct> FindProducts(ItemType type, IEnumerable<string> productIds)
        {
            lock (sync)
            {
                var wanted = new HashSet<string>(productIds);
                return products.Where(x => x.Type == type && wanted.Contains(x.Product.ProductId)).Select(x => x.Product).ToList();
            }
        }

        internal static InAppBillingPurchase TakeApprovedPurchase(string productId, ItemType type, string payload)
        {
            lock (sync)
            {
                if (!approved.TryGetValue((productId, type), out var token))
                {
                    return null;
                }
                approved.Remove((productId, type));
                var purchase = new InAppBillingPurchase
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ProductId = productId,
                    PurchaseToken = token,
                    Payload = payload,
                    AutoRenewing = type == ItemType.Subscription,
                    State = PurchaseState.Purchased,
                    TransactionDateUtc = DateTime.UtcNow
                };
                purchase.OriginalJson = $"{{\"orderId\":\"{purchase.Id}\",\"productId\":\"{productId}\",\"purchaseToken\":\"{token}\",\"purchaseState\":0}}";
                purchase.Signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(purchase.OriginalJson), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                purchases.Add(purchase);
                return purchase;
            }
        }
    }
}
