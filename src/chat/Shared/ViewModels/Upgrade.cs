/*
 * Backs the upgrade screen: it shows the licence's plan and storage use and lists the fixed
 * subscriptions of the chosen plan group. Choosing a group refills UpgradeOptions and selects the
 * group's first plan, and an option's Select changes that selection. Upgrade restores or buys a
 * subscription through the platform's billing, passes the receipt to the server and syncs. It then
 * reports the outcome in a dialog and sends an "updated" message, whether the upgrade worked or
 * not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using CalraRen.API.Evdavan;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using DraneNex.Models;

namespace chat.Shared.ViewModels
{
    public enum PlanGroup
    {
        Plus,
        Family
    }

    /// <summary>
    /// A plan the user can buy.
    /// </summary>
    public interface IUpgradeOption
    {
        string Plan { get; }
        string Price { get; }
        void Select();
    }

    /// <summary>
    /// The upgrade screen: the current plan, the storage used and the plans on offer.
    /// </summary>
    public interface IUpgrade
    {
        string Title { get; }
        string CurrentPlan { get; }
        string ExpirationDate { get; }
        string UsedStorageString { get; }
        string ActionButtonTitle { get; }
        string PlanGroupDescription { get; }

        /// <summary>
        /// The part of the storage used, from 0 to 1.
        /// </summary>
        double UsedStorage { get; }

        bool IsCurrentPlanVisible { get; }
        bool IsPlanGroupDescriptionVisible { get; }
        bool IsPlanGroupSelectorVisible { get; }
        ObservableCollection<IUpgradeOption> UpgradeOptions { get; }
        IUpgradeOption SelectedUpgradeOption { get; }
        PlanGroup SelectedPlanGroup { get; }
        void SelectPlanGroup(PlanGroup planGroup);
        void Upgrade();
        void Back();
    }

    public class UpgradeViewModel : IUpgrade
    {
        private static readonly Logger Log = new Logger(typeof(UpgradeViewModel));

        /// <summary>
        /// The store's subscriptions: the product id, its group, its storage and the price the store lists it at.
        /// </summary>
        private static readonly (string Sku, PlanGroup Group, string Storage, string Price)[] Plans =
        {
            ("chat.plus.100gb", PlanGroup.Plus, "100 GB", "$2.99"),
            ("chat.plus.1tb", PlanGroup.Plus, "1 TB", "$9.99"),
            ("chat.family.100gb", PlanGroup.Family, "100 GB", "$4.99"),
            ("chat.family.1tb", PlanGroup.Family, "1 TB", "$14.99"),
        };

        /// <summary>
        /// One entry of Plans shown as a choice. Plan holds the storage label, and Select makes
        /// this option the owner's selected one.
        /// </summary>
        private class UpgradeOption : IUpgradeOption
        {
            private readonly UpgradeViewModel owner;

            public UpgradeOption(UpgradeViewModel owner, string sku, string plan, string price)
            {
                this.owner = owner;
                Sku = sku;
                Plan = plan;
                Price = price;
            }

            public string Sku { get; }
            public string Plan { get; }
            public string Price { get; }

            public void Select()
            {
                owner.SelectedUpgradeOption = this;
            }
        }

        public UpgradeViewModel()
        {
            // Fills the options with the Plus plans at once, so the screen opens with 100 GB at
            // $2.99 selected.
            SelectPlanGroup(PlanGroup.Plus);
        }

        /// <summary>
        /// A placeholder licence stands in when none is loaded, so every property below reads from
        /// an object and never from null.
        /// </summary>
        private static ChatLicense License => ChatApp.Instance.LicenseManager.License ?? new ChatLicense(null, null);

        public string Title => "ChatUpgradeYourAccount".Tr("Upgrade Your Account");
        public string CurrentPlan => License.Summary;
        public string ExpirationDate => License.ExpirationDateString;
        /// <summary>
        /// The licence's used and total storage fill the two placeholders, in that order.
        /// </summary>
        public string UsedStorageString => "GalleryStorageXXX".TrXXX("XXX of XXX used", License.UsedStorageString, License.TotalStorageSpaceString);
        public string ActionButtonTitle => "kfg_upgrade".Tr("Upgrade");

        /// <summary>
        /// Family gets the text about sharing; Plus, the only other group, gets the storage text.
        /// </summary>
        public string PlanGroupDescription => SelectedPlanGroup == PlanGroup.Family
            ? "DraneNexUpgradeFamilyPlanDesc".Tr("Share your plan with up to 5 family members, each with their own account.")
            : "checkout_secure_file_storage".Tr("More storage for your private gallery and attachments.");

        public double UsedStorage => License.UsedStorageFraction;
        public bool IsCurrentPlanVisible => License.Status == LicenseStatus.Paid;
        /// <summary>
        /// Both are fixed to true, so the description and the group selector always show.
        /// </summary>
        public bool IsPlanGroupDescriptionVisible => true;
        public bool IsPlanGroupSelectorVisible => true;
        public ObservableCollection<IUpgradeOption> UpgradeOptions { get; } = new ObservableCollection<IUpgradeOption>();
        public IUpgradeOption SelectedUpgradeOption { get; private set; }
        public PlanGroup SelectedPlanGroup { get; private set; }

        public void SelectPlanGroup(PlanGroup planGroup)
        {
            SelectedPlanGroup = planGroup;
            // The list is cleared and refilled in the order of Plans. For example, choosing Family
            // gives 100 GB at $4.99 and then 1 TB at $14.99, and the 100 GB plan becomes the
            // selected one.
            UpgradeOptions.Clear();
            foreach (var plan in Plans.Where(x => x.Group == planGroup))
            {
                UpgradeOptions.Add(new UpgradeOption(this, plan.Sku, plan.Storage, plan.Price));
            }
            SelectedUpgradeOption = UpgradeOptions.FirstOrDefault();
        }

        /// <summary>
        /// Hands the server the subscription the store already holds, else buys the selected one;
        /// the server checks the store's signature before it records the plan. Says how it went.
        /// </summary>
        public async void Upgrade()
        {
            var dialogs = ChatApp.Instance.Platform.Dialogs;
            var billing = ChatApp.Instance.Platform.Billing;
            // This is null when nothing is selected. It is used only when there is nothing to
            // restore.
            var sku = (SelectedUpgradeOption as UpgradeOption)?.Sku;
            string title, message;
            try
            {
                var restored = await billing.Restore();
                // A restored subscription wins over the selection, so the selected plan is bought
                // only when Restore gives null.
                var purchase = restored ?? await billing.Purchase(sku);
                await ChatApp.Instance.EvdavanApp.Command("purchase", new
                {
                    authorization = ChatApp.Instance.AccountManager.CurrentAccount.Authorization,
                    sku = purchase.SKU,
                    token = purchase.Token,
                    data = purchase.Data,
                    signature = purchase.Signature
                });
                // The sync runs before the dialog is built, so its message, CurrentPlan, is read
                // after the sync.
                await ChatApp.Instance.Sync.Sync();
                title = restored != null ? "restore_success_title".Tr("Purchase Restored") : "ChatInAppPurchaseSuccess".Tr("Thank you for your purchase!");
                message = CurrentPlan;
            }
            catch (Exception e)
            {
                Log.Error(e);
                title = "InAppPurchaseCancelled".Tr("The purchase did not go through.");
                // Any failure in the purchase, the server call or the sync is logged. Only server
                // errors show their text; any other failure leaves the message empty.
                message = e is EvdavanException ? e.Message : "";
            }
            dialogs.MessageDialog(title, message).Subscribe();
            // The message goes out after success and failure alike, so its listeners get it either
            // way.
            MessagingCenter.Send<IUpgrade>(this, "updated");
        }

        /// <summary>
        /// Brings the licence the server holds, for the screens below.
        /// </summary>
        public void Back()
        {
            ChatApp.Instance.LicenseManager.RefreshEvdavanLicense();
        }
    }
}
