/*
 * Screen for choosing a storage upgrade plan, driven by an IUpgrade view model. OnCreate restores
 * the view model from the saved state bundle or creates a new one. It then builds the toolbar, an
 * information panel, a grid of plan options and the upgrade button from it. Switching plan group
 * through the segmented control snapshots the old options, asks the view model to change group,
 * diffs the grid and rebuilds the information panel. A MessagingCenter subscription keeps the
 * toolbar title in step with the view model until the screen is left or destroyed, and billing
 * results are handed to the in-app billing plugin.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using static chat.Droid.Framework.ApplicationUtilities;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using DraneNex.Models;
using System.Collections.Generic;
using Android.Widget;
using static Android.Views.LayoutInflater;
using static chat.Droid.App.Common.Extensions.CustomSegmentedControlExtensions;
using CalraRen.Chat;
using Android.Support.V7.Widget;
using chat.Droid.App.UpgradeAccount.Adapters;
using chat.Droid.App.Common.ItemDecorations;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Graphics.Drawable;
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using static chat.Droid.App.Common.Extensions.ThemeHelper;
using Plugin.InAppBilling;
using CalraRen.Chat.Logging;

namespace chat.Droid.App.UpgradeAccount
{
    [Activity(Label = "UpgradeAccountActivity", Theme = "@style/DraneNexTheme")]
    public class UpgradeAccountActivity : EvdavanBaseActivity
    {
        private static readonly Logger Log = new Logger(typeof(UpgradeAccountActivity));

        private IUpgrade upgradeVM;
        private LinearLayout llContainer;
        private FrameLayout flInformation;
        private View currentPlanView;
        private RecyclerView rvPlans;
        private int spanCount;
        private UpgradeOptionsAdapter upgradesAdapter;

        private const string UpgradeVmKey = "UpgradeVm";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The base may already have finished the activity, and nothing below should run then.
            if (IsFinishing) return;

            if (savedInstanceState == null)
            {
                upgradeVM = new UpgradeViewModel();
            }
            else
            {
                // Reverses OnSaveInstanceState, which stored the view model as a serialized string
                // under UpgradeVmKey.
                var tempData = savedInstanceState.GetString(UpgradeVmKey);
                upgradeVM = ApplicationUtilities.GetInstance(this).RetrieveObject<UpgradeViewModel>(tempData);
            }

            SetContentView(chat.Droid.Resource.Layout.UpgradeAccountLayout);

            this.SetupToolbar(upgradeVM.Title, -1, true);

            // Position of the current plan group among its enum's declared values, used as the
            // initially selected segment; if it is the second declared value, this is 1.
            var selectedValue = System.Array.IndexOf(Enum.GetValues(upgradeVM.SelectedPlanGroup.GetType()), upgradeVM.SelectedPlanGroup);

            llContainer = FindViewById<LinearLayout>(Resource.Id.llContainer);
            llContainer.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).CurrentTheme);

            flInformation = FindViewById<FrameLayout>(Resource.Id.flInformation);
            ShowRelevantDescription();

            var displayMetrics = Resources.DisplayMetrics;
            // Five columns when the screen is wider than tall, two otherwise; for example, 2340 by
            // 1080 pixels gives 5.
            spanCount = (displayMetrics.WidthPixels > displayMetrics.HeightPixels) ? 5 : 2;
            var gridItemDecoration = new GridSpacingItemDecoration(spanCount, spanWidth, false);
            rvPlans = FindViewById<RecyclerView>(Resource.Id.rvPlans);
            upgradesAdapter = new UpgradeOptionsAdapter(upgradeVM.UpgradeOptions);
            // IndexOf yields -1 when the selected option is not in the list, and then no row is
            // highlighted.
            var selectedIdx = upgradeVM.UpgradeOptions.IndexOf(upgradeVM.SelectedUpgradeOption);
            upgradesAdapter.SelectedIdx = selectedIdx;

            rvPlans.SetAdapter(upgradesAdapter);
            rvPlans.SetLayoutManager(new GridLayoutManager(this, spanCount));
            rvPlans.AddItemDecoration(gridItemDecoration);
            // Without an item animator, diff updates and repaints happen in place without the
            // default change animation.
            rvPlans.SetItemAnimator(null);
            // Nested scrolling turned off, together with the wrap-content height set below, lets
            // the grid take its full content height.
            ViewCompat.SetNestedScrollingEnabled(rvPlans, false);

            llContainer.ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor), false);

            if (upgradeVM.IsPlanGroupSelectorVisible)
            {
                // The two segments, in order, switch the grid to the Plus and Family plan groups.
                CustomSegmentedControlExtensions.Init(new List<Tuple<string, Action>>
                {
                    new Tuple<string, Action>("chat_website_pricing_plus".Tr(), () =>
                    {
                        UpdateOptions(PlanGroup.Plus);
                    }),
                    new Tuple<string, Action>("chat_checkout_chat_family".Tr(), () =>
                    {
                        UpdateOptions(PlanGroup.Family);
                    })
                }, this, selectedValue);
            }

            var options = FindViewById<TextView>(Resource.Id.tvOptions);
            options.Text = "chat_checkout_choose_storage".Tr();

            if (rvPlans.LayoutParameters is Android.Widget.RelativeLayout.LayoutParams layoutParams)
            {
                layoutParams.Height = ViewGroup.LayoutParams.WrapContent;
                layoutParams.AddRule(Android.Widget.LayoutRules.Below, options.Id);
            }

            var upgradeButton = FindViewById<TextView>(Resource.Id.tvUpgrade);
            upgradeButton.Text = upgradeVM.ActionButtonTitle;
            upgradeButton.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionForegroundColor));
            upgradeButton.Click += (object sender, EventArgs e) => upgradeVM.Upgrade();

            var res = ContextCompat.GetDrawable(this, Resource.Drawable.bg_upgrade_button).Mutate();
            if (res is GradientDrawable bgDrawable)
            {
                bgDrawable.SetColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
                bgDrawable.SetCornerRadius(ConvertDpToPixels(5));
                upgradeButton.Background = bgDrawable;
            }

            // Retitles the toolbar whenever the view model announces an update; unsubscribed in
            // both OnBackPressed and OnDestroy.
            MessagingCenter.Subscribe<IUpgrade>(this, "updated", (upgrade) =>
            {
                this.SetToolbarTitle(upgrade.Title);
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow behaves like the back button, so the view model's Back also
            // runs.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            var serialisedData = ApplicationUtilities.GetInstance(this).SaveObject(upgradeVM);
            outState.PutString(UpgradeVmKey, serialisedData);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            MessagingCenter.Unsubscribe<IUpgrade>(this, "updated");
            // The view model's Back runs after the activity has begun finishing.
            upgradeVM.Back();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MessagingCenter.Unsubscribe<IUpgrade>(this, "updated");
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The result is forwarded to the billing plugin only when a purchase was started,
            // after which the screen is closed through OnBackPressed.
            if (ApplicationUtilities.GetInstance(this).PurchaseClicked)
            {
                InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
                OnBackPressed();
            }
        }

        private void ShowRelevantDescription()
        {
            // The current plan panel takes precedence over the group description; with neither
            // flag set, the panel is left as it was.
            if (upgradeVM.IsCurrentPlanVisible)
            {
                BuildCurrentPlanView();
            }
            else if (upgradeVM.IsPlanGroupDescriptionVisible)
            {
                BuildTextInfo();
            }
        }

        private void UpdateOptions(PlanGroup planGroup)
        {
            // Snapshot taken before SelectPlanGroup changes the options, so DiffUtil can compare
            // old and new rows.
            var oldUpgradeOptions = new IUpgradeOption[upgradeVM.UpgradeOptions.Count];
            upgradeVM.UpgradeOptions.CopyTo(oldUpgradeOptions, 0);

            upgradeVM.SelectPlanGroup(planGroup);
            var selectedIdx = upgradeVM.UpgradeOptions.IndexOf(upgradeVM.SelectedUpgradeOption);
            // Set before dispatching the diff, so rebound rows highlight the new selection.
            upgradesAdapter.SelectedIdx = selectedIdx;

            upgradesAdapter.UpdateOptions(oldUpgradeOptions, upgradeVM.UpgradeOptions, selectedIdx);

            ShowRelevantDescription();
        }

        private void BuildCurrentPlanView()
        {
            // Clearing first also detaches the reused view, which must have no parent before it is
            // added again.
            flInformation.RemoveAllViews();

            // Inflated once and kept for later group switches.
            if (currentPlanView == null)
            {
                var inflater = From(this);
                currentPlanView = inflater.Inflate(Resource.Layout.UpgradeCurrentPlanLayout, null);
            }

            flInformation.AddView(currentPlanView);

            // These lookups run after AddView, so the activity can find the panel's views.
            FindViewById<TextView>(Resource.Id.tvCurrentPlanLabel).Text = "ChatCurrentPlan".Tr();
            FindViewById<TextView>(Resource.Id.tvCurrentPlan).Text = upgradeVM.CurrentPlan;

            FindViewById<TextView>(Resource.Id.tvExpiryDateLabel).Text = "kfg_expire".Tr();
            FindViewById<TextView>(Resource.Id.tvExpiryDate).Text = upgradeVM.ExpirationDate;

            FindViewById<TextView>(Resource.Id.tvSettingsUsedStorageLabel).Text = "files_checkoutpage_file_storage".Tr();
            FindViewById<TextView>(Resource.Id.tvSettingsUsedStorage).Text = upgradeVM.UsedStorageString;
            // UsedStorage is scaled by 100 and truncated, so 0.425 gives 42 on the progress bar.
            FindViewById<ProgressBar>(Resource.Id.pbSettingsUsedStorage).SetProgress((int)(upgradeVM.UsedStorage * 100d), true);
        }

        private void BuildTextInfo()
        {
            flInformation.RemoveAllViews();

            var textInfo = new TextView(this)
            {
                Text = upgradeVM.PlanGroupDescription
            };
            flInformation.AddView(textInfo);

            // AddView has just given the text view default frame layout parameters, which are then
            // set to wrap its content.
            if (textInfo.LayoutParameters is FrameLayout.LayoutParams layoutParameters)
            {
                layoutParameters.Width = ViewGroup.LayoutParams.WrapContent;
                layoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
            }
        }

        /// <summary>
        /// A field initializer, so it is already set when OnCreate uses it for grid spacing.
        /// </summary>
        private readonly int spanWidth = ConvertDpToPixels(16);
    }
}
