/*
 * Shows the enabled items of an IDna view model as ListView rows, one layout per item type, for
 * the Fingerprint and TwoFactor kinds. The constructor filters the items once into an array that
 * fixes Count and positions. GetView creates or reuses a row, binds it from the view model and the
 * current theme, and attaches each click handler only once per row view. A fingerprint row
 * forwards taps to the view model. A TwoFactor row builds a TwoFactorVM asynchronously, saves it
 * under a key and starts TwoFactorAuthenticationActivity through the owning fragment, whose result
 * handling calls NotifyDataSetChanged again.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Dna.Fragments;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Dna;
using CalraRen.Chat.UI.Dna.TwoFactor;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace chat.Droid.App.Dna.Adapters
{
    class DnaItemsListAdapter : BaseAdapter<DnaItem>
    {
        private readonly Context context;
        private readonly ITheme currentTheme;
        private readonly Android.Content.Res.ColorStateList switchColorStateList;
        private readonly AccountManager accMgr = ChatApp.Instance.AccountManager;


        /// <summary>
        /// Only rebinds the visible rows from the view model; the set of rows stays the one chosen
        /// in the constructor.
        /// </summary>
        public void SetTwoFactorVMData()
        {
            NotifyDataSetChanged();
        }

        IDna dnaVM;
        LayoutInflater inflater;
        readonly DnaContentFragment dnaContentFragment;
        private readonly DnaItem[] dnaEnabledItems;

        public DnaItemsListAdapter(Context context, DnaContentFragment dnaContentFragment, IDna dnaVM)
        {
            inflater = LayoutInflater.From(context);
            this.context = context;
            this.dnaContentFragment = dnaContentFragment;
            this.dnaVM = dnaVM;

            var fingerprintAvailable = new Biometrics(ApplicationUtilities.GetInstance(context)).IsFingerprintAvailable &&
                                        !ChatApp.Instance.EnterpriseManager.Enforcements.RestrictAndroidFingerprint;

            // The row set is copied once here. SmartWatch items never appear, and Fingerprint
            // appears only when the device reports fingerprint support and the enterprise
            // enforcement does not restrict it. For items [Fingerprint, TwoFactor, SmartWatch] on
            // a device without fingerprint, the array is [TwoFactor] and Count is 1.
            dnaEnabledItems = this.dnaVM.DnaItems
                .Where(x => x.Type != DnaItemTypes.SmartWatch && (x.Type != DnaItemTypes.Fingerprint || fingerprintAvailable))
                .Select(x => x)
                .ToArray();

            currentTheme = ChatApp.Instance.ThemeManager.CurrentTheme;
            switchColorStateList = ThemeHelper.GetColor(currentTheme.ActionBackgroundColor).SwitchColorStateList(ThemeHelper.GetColor(currentTheme.NavigationForegroundColor));
        }

        public override DnaItem this[int position] => dnaEnabledItems[position];
        public override int Count => dnaEnabledItems.Length;
        public override int ViewTypeCount => 2;
        /// <summary>
        /// Returns 0 for fingerprint rows and 1 for all others; both values must stay below
        /// ViewTypeCount so the ListView hands GetView a recycled view of the matching layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return this[position].Type == DnaItemTypes.Fingerprint ? 0 : 1;
        }
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view;
            var item = this[position];
            // Recycled views are reused as they are. The row layout matches the item type,
            // because a separate view type is reported for each layout.
            if (convertView == null)
            {
                view = ItemView(item);
            }
            else
            {
                view = convertView;
            }

            // The 15 dp top padding is converted to pixels on every bind, so recycled rows get the
            // same spacing as fresh ones.
            view.SetPadding(0, (int)ApplicationUtilities.ConvertDpToPixels(15D), 0, 0);

            switch (item.Type)
            {
                case DnaItemTypes.Fingerprint:
                    var switchView = view.FindViewById<Android.Widget.Switch>(Resource.Id.switchView);
                    view.FindViewById<ImageView>(Resource.Id.imageView).SetImageResource(
                        Resource.Drawable.ic_fingerprint_dna);

                    view.FindViewById<FrameLayout>(Resource.Id.itemView).SetBackgroundColor(Android.Graphics.Color.ParseColor("#55FFFFFF"));

                    // The switch state is taken from the view model on each bind rather than kept
                    // by the view, so a rebind after NotifyDataSetChanged shows the current value.
                    switchView.Checked = dnaVM.IsFingerprintEnabled;
                    switchView.ThumbDrawable.SetTintList(switchColorStateList);
                    switchView.TrackDrawable.SetTintList(switchColorStateList);

                    view.FindViewById<TextView>(Resource.Id.textView).Text = item.Description;
                    view.FindViewById<TextView>(Resource.Id.textView).SetTextColor(new Color(currentTheme.TextColor.R, currentTheme.TextColor.G, currentTheme.TextColor.B));

                    // Recycled rows keep their handlers, so the listener is attached only on the
                    // first bind of a view. Without this check each reuse would add another
                    // handler, and one tap would call the view model several times.
                    if (!switchView.HasOnClickListeners)
                    {
                        switchView.Click += (s, e) =>
                        {
                            dnaVM.FingerprintAuthenticationClicked();
                        };
                    }

                    break;

                case DnaItemTypes.TwoFactor:
                    var twoFacButton = view.FindViewById<ImageView>(Resource.Id.twoFacButton);
                    view.FindViewById<ImageView>(Resource.Id.imageView).SetImageResource(
                        Resource.Drawable.ic_otp_logo);
                    twoFacButton.SetImageResource(Resource.Drawable.ic_keyboard_arrow_right);
                    twoFacButton.SetColorFilter(ThemeHelper.GetColor(currentTheme.NavigationForegroundColor));
                    if (!twoFacButton.HasOnClickListeners)
                    {
                        twoFacButton.Click += (s, e) =>
                        {
                            OneTimePasscodeClicked();
                        };
                    }
                    break;

                // Any item type other than Fingerprint or TwoFactor that passes the constructor
                // filter ends up here and throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            view.FindViewById<ImageView>(Resource.Id.imageView).SetColorFilter(
                    new Color(currentTheme.TextColor.R, currentTheme.TextColor.G, currentTheme.TextColor.B));

            view.FindViewById<TextView>(Resource.Id.tvTitle).Text = item.Title;
            view.FindViewById<TextView>(Resource.Id.tvTitle).SetTextColor(new Color(currentTheme.TextColor.R, currentTheme.TextColor.G, currentTheme.TextColor.B));

            return view;
        }

        /// <summary>
        /// Inflates without a parent, so the ListView supplies layout parameters when it adds the
        /// row; types other than the two handled kinds give null.
        /// </summary>
        private View ItemView(DnaItem item)
        {
            switch (item.Type)
            {
                case DnaItemTypes.Fingerprint:
                    return inflater.Inflate(Resource.Layout.fingerprint_item, null);

                case DnaItemTypes.TwoFactor:
                    return inflater.Inflate(Resource.Layout.two_fa_item, null);

                default:
                    return null;
            }
        }

        private void OneTimePasscodeClicked()
        {
            var chatApp = ChatApp.Instance;
            // The cast requires the fragment to be hosted by MainActivity; otherwise it throws
            // before progress is shown.
            var main = ((Main.MainActivity)dnaContentFragment.Activity);
            main.ShowProgress(true);
            // ObserveOn uses the context captured when the click runs on the UI thread, so the
            // progress update and activity start below run there. The callback passed to
            // CreateTwoFactorVM also hides the progress.
            TwoFactorVM
               .CreateTwoFactorVM(chatApp.AccountManager,
                   chatApp.EvdavanApp, chatApp.Platform, chatApp.EnterpriseManager, () => main.ShowProgress(false))
               .ObserveOn(System.Threading.SynchronizationContext.Current)
               .Subscribe(twoFA =>
               {
                   main.ShowProgress(false);
                   var intent = new Intent(context, typeof(TwoFactorAuthentication.TwoFactorAuthenticationActivity));

                   // The view model is handed to the next activity as a string key from
                   // SaveObject. The request is started through the fragment, so the fragment's
                   // OnActivityResult receives TwoFactorModified.
                   string key = ApplicationUtilities.GetInstance(context).SaveObject(twoFA);
                   intent.PutExtra("2FaVmKey", key);
                   dnaContentFragment.StartActivityForResult(intent, DnaContentFragment.TwoFactorModified);
               });
        }
    }
}
