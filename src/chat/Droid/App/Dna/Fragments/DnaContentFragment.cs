/*
 * Hosts the list of Dna items and keeps one IDna view model across recreation. When its view is
 * created, it builds the adapter and a header row for the ListView. It rebinds the rows when it
 * becomes visible again, or when the two-factor screen started by the adapter returns Ok. The view
 * model is stored with SaveObject under the same key that OnCreate reads back.
 */
using Android.OS;
using Android.Content;
using chat.Droid.App.Dna.Adapters;
using Android.Views;
using Android.Content.Res;
using Android.Graphics.Drawables;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Dna;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat.UI.Dna.TwoFactor;
using CalraRen.Chat;
using System.Reactive.Linq;
using Android.Widget;

namespace chat.Droid.App.Dna.Fragments
{
    class DnaContentFragment : Main.MainAnimationHelperFragment
    {
        private static readonly Logger Log = new Logger(typeof(DnaContentFragment));

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A view model already assigned through the DnaVM property is kept, so a caller can
            // set it before the fragment is created.
            if (DnaVM != null)
            {
                return;
            }

            if (savedInstanceState == null)
            {
                DnaVM = new DnaVM(ChatApp.Instance.Platform, ChatApp.Instance.AccountManager);
            }
            else
            {
                // A restored key that yields no object falls back to a fresh view model, so DnaVM
                // is set after OnCreate either way.
                DnaVM = ApplicationUtilities.GetInstance(Activity).RetrieveObject<DnaVM>(savedInstanceState.GetString("dnaViewModel"), false)
                    ?? new DnaVM(ChatApp.Instance.Platform, ChatApp.Instance.AccountManager);
            }
        }

        DnaItemsListAdapter dnaItemsListAdapter;

        public IDna DnaVM { get; set; }
        public const int TwoFactorModified = 12;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Debug("View Created.");

            var view = inflater.Inflate(Resource.Layout.dna_content, container, false);
            // A new adapter is built for each created view, and it filters the items of DnaVM as
            // they are at this moment.
            dnaItemsListAdapter = new DnaItemsListAdapter(Activity, this, DnaVM);
            view.FindViewById<ListView>(Resource.Id.listView).Adapter = dnaItemsListAdapter;
            var header = LayoutInflater.From(Activity).Inflate(Resource.Layout.item_dna_header, null);
            // The header becomes the first ListView row, above the adapter's rows. After theme
            // colors are applied, its image's color filter is cleared so the image keeps its own
            // colors; this requires that drawable to be a BitmapDrawable.
            view.FindViewById<ListView>(Resource.Id.listView).AddHeaderView(header);
            ((RelativeLayout)view).ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(Activity).CurrentTheme.TextColor),
                false);

            ((RelativeLayout)header).ApplyForegroundColors(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(Activity).CurrentTheme.TextColor), false);
            ((BitmapDrawable)header.FindViewById<ImageView>(Resource.Id.imageView).Drawable).ClearColorFilter();
            header.FindViewById<FrameLayout>(Resource.Id.itemView).SetBackgroundColor(Android.Graphics.Color.ParseColor("#55FFFFFF"));

            return view;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            // Shown again: the rows are bound again, so the fingerprint switch shows what the finger decided.
            if (!hidden)
            {
                dnaItemsListAdapter?.NotifyDataSetChanged();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("dnaViewModel", ApplicationUtilities.GetInstance(Activity).SaveObject(DnaVM));
            base.OnSaveInstanceState(outState);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an Ok result for the request code used by the adapter triggers a rebind of the
            // rows.
            if (resultCode == (int)Android.App.Result.Ok && requestCode == TwoFactorModified)
            {
                dnaItemsListAdapter.NotifyDataSetChanged();
            }
        }
    }
}
