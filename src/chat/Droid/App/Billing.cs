/*
 * Wraps the cross-platform in-app billing plugin for two store flows: buying one subscription SKU
 * and restoring the latest active subscription. Each call connects to the store, does its work,
 * and disconnects in a finally block, so no connection outlives a call. Results are copied into
 * PurchaseInfo, with price, currency, token, raw JSON and signature where the store supplies them.
 */
using System;
using System.Threading.Tasks;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace chat.Droid.App
{
    public class Billing : IBilling
    {
        private static readonly Logger Log = new Logger(typeof(Billing));

        /// <summary>
        /// True only while Purchase runs; the finally block clears it whether the purchase succeeds
        /// or throws.
        /// </summary>
        public bool PurchaseClicked { get; private set; }

        public async Task<PurchaseInfo> Purchase(string sku)
        {
            PurchaseClicked = true;

            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(ItemType.InAppPurchase);
                if (!connected)
                {
                    throw new Exception("Cannot connect to the App Store");
                }
                var tp = ItemType.Subscription;
                var products = await billing.GetProductInfoAsync(tp, sku);
                // First throws when the store returns no product for the SKU; the finally block
                // still disconnects.
                var productInfo = System.Linq.Enumerable.First(products);
                var purchase = await billing.PurchaseAsync(sku, tp, "-");
                Log.Debug($"Purchased: {purchase}");
                // The store reports price in millionths of the currency unit, so a MicrosPrice of
                // 4990000 becomes 4.99.
                return new PurchaseInfo
                {
                    SKU = sku,
                    Currency = productInfo.CurrencyCode,
                    Price = productInfo.MicrosPrice / 1_000_000.0,
                    Token = purchase.PurchaseToken,
                    Data = purchase.OriginalJson,
                    Signature = purchase.Signature
                };
            }
            finally
            {
                await billing.DisconnectAsync();
                PurchaseClicked = false;
            }
        }

        /// <summary>
        /// The latest subscription the store holds for this device's store account; null when the
        /// store holds none or cannot be reached.
        /// </summary>
        public async Task<PurchaseInfo> Restore()
        {
            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync(ItemType.Subscription))
                {
                    return null;
                }
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                // When several subscriptions are in the Purchased state, the last one listed wins;
                // entries in other states are ignored.
                var purchase = System.Linq.Enumerable.LastOrDefault(purchases, x => x.State == PurchaseState.Purchased);
                return purchase == null ? null : new PurchaseInfo
                {
                    SKU = purchase.ProductId,
                    Token = purchase.PurchaseToken,
                    Data = purchase.OriginalJson,
                    Signature = purchase.Signature
                };
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        public void Dispose()
        {
        }
    }
}
