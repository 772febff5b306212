/*
 * Shows the family plan invite screen: the number of invites left, an email field with an invite
 * button, and the list of invited members. OnCreate builds FamilyPlanVm first, because the adapter
 * reads it for every count and bind. It then themes the views and wires the handlers. The view
 * model's member-update stream refreshes the count, the list and the visibility of the invite
 * fields on the UI thread. A second stream keeps isInviting current so repeat clicks are ignored.
 * All subscriptions end in OnDestroy.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.FamilyPlanInvites.Adapters;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Utils;

namespace chat.Droid.App.FamilyPlanInvites
{
    [Activity(Label = "FamilyPlanInviteActivity", Theme = "@style/DraneNexTheme")]
    public class FamilyPlanInviteActivity : Common.EvdavanBaseActivity
    {
        readonly CompositeDisposable disposables = new CompositeDisposable();
        FamilyPlanInvitesAdapter fpAdapter;
        WeakReference<FamilyPlanVm> familyPlanVmWR;

        internal FamilyPlanVm FamilyPlanVm;
        RelativeLayout rlInvite;
        TextInputLayout tilEmail;
        TextView tvBtnInvite;
        /// <summary>
        /// Set only by the WhenInviting subscription and read by the invite click handler to drop
        /// clicks while an invite is running.
        /// </summary>
        bool isInviting = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            FamilyPlanVm = new FamilyPlanVm(ChatApp.Instance.Platform.Popups);
            familyPlanVmWR = new WeakReference<FamilyPlanVm>(FamilyPlanVm);
            SetContentView(Resource.Layout.layout_fampplaninvite);

            var layoutMain = FindViewById<LinearLayout>(Resource.Id.main_linearLayout);

            this.SetupToolbar("fp_invites".Tr(), showToolbar: true);

            ThemeHelper.ApplyBackgroundImage(layoutMain, this, ApplicationUtilities.GetInstance(this).CurrentTheme);

            var themeMainForegroundColor = ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor);
            ThemeHelper.ApplyForegroundColors(layoutMain, themeMainForegroundColor, false);

            FindViewById<TextView>(Resource.Id.tvAvailableInvites).Text = "ChatInvitations".Tr();
            FindViewById<TextView>(Resource.Id.tvNoOfInvites).Text = FamilyPlanVm.InvitesAvailableString;

            rlInvite = FindViewById<RelativeLayout>(Resource.Id.rlInvite);
            tilEmail = FindViewById<TextInputLayout>(Resource.Id.tilInviteAdminEmail);
            tilEmail.SetAccentColor(themeMainForegroundColor, ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            var etEmail = FindViewById<TextInputEditText>(Resource.Id.tietInviteAdminEmail);

            tvBtnInvite = FindViewById<TextView>(Resource.Id.tvBtnInviteAdmin);
            tvBtnInvite.Background = ContextCompat.GetDrawable(this, Resource.Drawable.borderless_button).Mutate();
            tvBtnInvite.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionForegroundColor));
            tvBtnInvite.BackgroundTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor, alpha: 170));
            tvBtnInvite.SetText("family_plan_invite_action".Tr(), TextView.BufferType.Normal);

            // With activityCreated true, the fields are only hidden when no invites are left;
            // otherwise the layout's own visibility stands.
            ToggleFieldsNecessary(true);

            etEmail.TextChanged += (sender, e) =>
            {
                FamilyPlanVm.Email = etEmail.Text;
                // The button is tinted fully opaque (alpha 255) when the view model reports
                // CanInvite, and dimmed to alpha 170 otherwise. The email is copied into the view
                // model first so CanInvite reflects the new text.
                tvBtnInvite.BackgroundTintList = ColorStateList.ValueOf(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor, alpha: FamilyPlanVm.CanInvite ? (byte)255 : (byte)170));
                tilEmail.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etEmail), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor));
            };

            tvBtnInvite.Click += async (sender, e) =>
            {
                if (isInviting)
                    return;
                // The email is re-read from the field right before inviting, so the view model
                // holds the current text even if no change event fired.
                FamilyPlanVm.Email = FindViewById<TextInputEditText>(Resource.Id.tietInviteAdminEmail).Text;
                await FamilyPlanVm.Invite();

                // The field is cleared only if the view model still reports CanInvite once Invite
                // completes.
                if (FamilyPlanVm.CanInvite)
                {
                    etEmail.Text = "";
                }
            };

            FindViewById<TextView>(Resource.Id.tvListHeaderTitle).Text = "share_people".Tr();
            var rvInvitedContacts = FindViewById<RecyclerView>(Resource.Id.rvInvitedContacts);

            var layoutManager = new LinearLayoutManager(this);

            fpAdapter = new FamilyPlanInvitesAdapter(this);
            rvInvitedContacts.SetAdapter(fpAdapter);
            rvInvitedContacts.SetLayoutManager(layoutManager);

            BuildSubscriptions();
        }

        /// <summary>
        /// For example, with NumInvitesAvailable at 0, the email field and button are hidden and
        /// the invite block gets a 24dp bottom margin, converted to pixels. With a positive count
        /// on a later update, both are shown and the margin is reset to 0.
        /// </summary>
        private void ToggleFieldsNecessary(bool activityCreated = false)
        {
            if (FamilyPlanVm.NumInvitesAvailable <= 0)
            {
                tilEmail.Visibility = ViewStates.Gone;
                tvBtnInvite.Visibility = ViewStates.Gone;

                if (rlInvite.LayoutParameters is LinearLayout.LayoutParams rlp)
                {
                    rlp.BottomMargin = ApplicationUtilities.ConvertDpToPixels(24);
                }
            }
            else
            {
                if (!activityCreated)
                {
                    tilEmail.Visibility = ViewStates.Visible;
                    tvBtnInvite.Visibility = ViewStates.Visible;
                    if (rlInvite.LayoutParameters is LinearLayout.LayoutParams rlp)
                    {
                        rlp.BottomMargin = 0;
                    }
                }
            }
        }
        private void BuildSubscriptions()
        {
            // SynchronizationContext.Current is captured here, during OnCreate on the UI thread,
            // so the handler can touch views safely.
            FamilyPlanVm.WhenFamilyMembersUpdated
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(unit =>
                {
                    FindViewById<TextView>(Resource.Id.tvNoOfInvites).Text = FamilyPlanVm.InvitesAvailableString;
                    fpAdapter.NotifyDataSetChanged();
                    ToggleFieldsNecessary();
                })
                .AddToDisposable(disposables);

            // This subscription has no ObserveOn because it only stores a flag.
            FamilyPlanVm.WhenInviting.Subscribe(isInviting => this.isInviting = isInviting).AddToDisposable(disposables);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // After going back, the item is still passed to the base handler.
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            disposables.Dispose();
            base.OnDestroy();
        }
    }
}
