/*
 * Drives the spinner that lists the view model's two-factor methods and builds the setup panel for
 * the method the user picks. Closed and drop-down rows both go through ItemViewHolder, which
 * reuses or inflates a platform spinner row, picks an icon by method type and stores the row, its
 * parent and its method in fields that GetView and GetDropDownView then read. ChosenTwoFactorCase
 * clears a caller-supplied container, inflates a layout for the chosen method and re-themes its
 * text input layouts. The static prompt text is written by ChosenTwoFactorCase before
 * InitCommonViews reads it, so that order must hold, and all instances share it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Dna.TwoFactor;
using Java.Lang;
using TextInputLayout = Android.Support.Design.Widget.TextInputLayout;
using Object = Java.Lang.Object;
using System;
using System.Linq;
using Android.Views;
using Android.Text;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.TwoFactorAuthentication.Adapters
{
    class TwoFactorSpinnerAdapter: BaseAdapter
    {
        readonly Context context;
        private readonly ITwoFactor twoFactorVM;

        private ViewGroup viewParent;
        private View view;
        private readonly ITheme currentTheme = ChatApp.Instance.ThemeManager.CurrentTheme;

        public TwoFactorSpinnerAdapter(Context context, ITwoFactor twoFactorVm)
        {
            this.context = context;
            twoFactorVM = twoFactorVm;
            // Count and row lookup read this array taken once at construction, not the view
            // model's property on each call.
            twoFactors = twoFactorVm.TwoFactorChoices;
        }
        private PhoneRegion[] Regions
        {
            get
            {
                // Uses the first text-message method's region list; First throws
                // InvalidOperationException when there is none. Only the text-message and default
                // branch of ChosenTwoFactorCase reads it.
                var textMsgSent = twoFactorVM.TwoFactorChoices.OfType<ITextMessage2Fa>().First();
                return textMsgSent.PhoneRegions;
            }
        }
        /// <summary>
        /// Reassigned on every row render, so it holds the method of the row drawn most recently,
        /// not necessarily the selected one.
        /// </summary>
        public I2FaMethod TwoFactor { get; private set; }
        private readonly I2FaMethod[] twoFactors;

        public override Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Shared by both row kinds; isDropDownView only changes which RSA icon is used. The result
        /// is returned as a holder, but callers take the row itself from the view field set here.
        /// </summary>
        private TwoFactorSpinnerAdapterViewHolder ItemViewHolder(int position, View convertView, ViewGroup parent, bool isDropDownView)
        {
            viewParent = parent;
            view = convertView;
            TwoFactorSpinnerAdapterViewHolder holder = null;
            // Local helper using the holder assigned below; it must only run after holder is set.
            // A resId of -1 clears the start drawable, yet the 15 dp padding is applied either
            // way. The resource is decoded to a bitmap, converted to an SKBitmap and passed with
            // the size to GetPic; Mutate gives the drawable its own state so later changes don't
            // reach other users of it.
            void SetDrawable(int resId, int size)
            {
                var drawable = resId != -1
                    ? ApplicationUtilities.GetPic(context, size,
                        BitmapFactory.DecodeResource(context.Resources, resId).ToSKBitmap()).Mutate()
                    : null;
                holder.ItemCheckedTextView.SetCompoundDrawablesRelativeWithIntrinsicBounds(drawable, null, null, null);
                holder.ItemCheckedTextView.CompoundDrawablePadding = ApplicationUtilities.ConvertDpToPixels(15);
            }

            TwoFactor = twoFactors[position];
            // A recycled row keeps its holder in Tag; if the Tag is missing or of another type, a
            // new row is inflated instead.
            if (view != null)
            {
                holder = view.Tag as TwoFactorSpinnerAdapterViewHolder;
            }
            if (holder == null)
            {
                holder = new TwoFactorSpinnerAdapterViewHolder();
                var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(Android.Resource.Layout.SimpleSpinnerDropDownItem, parent, false);
                view.Tag = holder;
                holder.ItemCheckedTextView = view.FindViewById<CheckedTextView>(Android.Resource.Id.Text1);
            }
            switch (TwoFactor)
            {
                case IRsa2Fa _:
                    // RSA is the only method with different icons for the closed spinner and the
                    // drop-down list.
                    SetDrawable(isDropDownView ? Resource.Drawable.key_drop_down : Resource.Drawable.key, 120);
                    break; 
                
                case IDuo2Fa _:
                    SetDrawable(Resource.Drawable.duo_drop_down, 60);
                    break;
                
                default:
                    SetDrawable(-1, 0);
                    break;
            }

            // RSA rows show their icon with no text; every other method shows its Title.
            holder.ItemCheckedTextView.Text = TwoFactor is IRsa2Fa ? "" : TwoFactor.Title;
            return holder;
        }
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Only the closed spinner gets the theme's navigation foreground colour; drop-down
            // rows keep the layout's own text colour.
            ItemViewHolder(position, convertView, parent, false).ItemCheckedTextView
                .SetTextColor(currentTheme.NavigationForegroundColor.GetColor());
            return view;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            ItemViewHolder(position, convertView, parent, true);
            return view;
        }


        /// <summary>
        /// Duo and DNA return early, so the container is left empty and no theming runs. DNA hides
        /// the button with Invisible, which keeps its space in the layout, while every other case
        /// shows it. Layouts are inflated against the parent last captured by ItemViewHolder.
        /// </summary>
        public void ChosenTwoFactorCase(I2FaMethod twoFactor, RelativeLayout rlChoiceCorresponder, TextView tvNext)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            var corresponderLayout = (View)null;
            rlChoiceCorresponder.RemoveAllViews();
            tvNext.Visibility = ViewStates.Visible;
            switch (twoFactor)
            {
                case ITextMessage2Fa _:
                // In a C# switch, default is only taken when no other case matches, whatever its
                // position. Authenticator, RSA, Duo and DNA methods still reach their own cases,
                // and only unmatched types share the text-message setup.
                default:
                    // Must be set before PopulateRegionsAndDrawSpinnerTheme, because
                    // InitCommonViews copies this static into the description text.
                    pleaseEnterCode = "two_factor_channel_sms".Tr();
                    corresponderLayout = inflater
                        .Inflate(Resource.Layout.authenticator_setup, viewParent, false);
                    tvNext.Text = "Save".Tr();
                    PopulateRegionsAndDrawSpinnerTheme(corresponderLayout);
                    break;
                case IAuthenticator2Fa _:
                    pleaseEnterCode = "two_factor_channel_google".Tr();
                    corresponderLayout = inflater.Inflate(Resource.Layout.authenticator_setup_code, viewParent, false);
                    tvNext.Text = "Save".Tr();
                    InitQrView(corresponderLayout);
                    break;
                case IRsa2Fa _:
                    corresponderLayout = inflater
                        .Inflate(Resource.Layout.authenticator_setup_duo, viewParent, false);
                    tvNext.Text = "Next".Tr();
                    break;
                case IDuo2Fa _:
                    tvNext.Text = "Next".Tr();
                    return;
                case IDna2Fa _:
                    tvNext.Visibility = ViewStates.Invisible;
                    return;
            }
            rlChoiceCorresponder.AddView(corresponderLayout);
            rlChoiceCorresponder.ApplyForegroundColors(this.currentTheme.NavigationForegroundColor.GetColor());
            SetTILColors(rlChoiceCorresponder);
        }

        private void SetTILColors(ViewGroup vg)
        {
            for (var i = 0; i < vg.ChildCount; i++)
            {
                // TextInputLayout is itself a ViewGroup, so it is excluded here. It falls through
                // to the branch below rather than being searched as a plain container.
                if (vg.GetChildAt(i) is ViewGroup child && !(vg.GetChildAt(i) is TextInputLayout))
                {
                    SetTILColors(child);
                }
                else if (vg.GetChildAt(i) is TextInputLayout til)
                {
                    til.SetAccentColor(ApplicationUtilities.GetInstance(vg.Context).CurrentTheme.TextColor.GetColor(), ApplicationUtilities.GetInstance(vg.Context).CurrentTheme.ActionBackgroundColor.GetColor());
                    til.SetHintTextAppearance(Resource.Style.AppTheme_TextInputHint);
                    // After each edit the accent is recomputed from the field's content through
                    // ToggleTILAccentColor, and the hint style is applied again.
                    til.EditText.TextChanged += (sender, args) =>
                    {
                        til.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(til.EditText), ApplicationUtilities.GetInstance(vg.Context).CurrentTheme.ActionBackgroundColor.GetColor());
                        til.SetHintTextAppearance(Resource.Style.AppTheme_TextInputHint);
                    };
                }
            }
        }

        static string pleaseEnterCode = "";

        /// <summary>
        /// Fills the country-code spinner with the region captions, tints it with the action
        /// background colour, adds 8 dp of start padding and then sets up the shared code-entry
        /// views.
        /// </summary>
        private void PopulateRegionsAndDrawSpinnerTheme(View view)
        {
            var spCountryCode = view.FindViewById<Spinner>(Resource.Id.sp_country_code);
            SpinnerHelper.SpinnerChoices(context, spCountryCode, Regions, r => r.Caption, currentTheme);
            SpinnerHelper.ApplySpinnerColor(spCountryCode,
                currentTheme.ActionBackgroundColor.GetColor());
            spCountryCode.SetPadding(ApplicationUtilities.ConvertDpToPixels(8), 0, 0, 0);
            InitCommonViews(view);
        }

        private static void InitQrView(View view)
        {
            var ivQrCode = view.FindViewById<ImageView>(Resource.Id.iv_qrCode);
            var etTotpSecret = view.FindViewById<TextView>(Resource.Id.et_code);
            var tvScanQr = view.FindViewById<TextView>(Resource.Id.tv_scan_qr);
            tvScanQr.Text = "two_factor_scan_qr".Tr();
            InitCommonViews(view);
        }

        /// <summary>
        /// Static and shared by the SMS and authenticator layouts, so both must contain the
        /// description, code field and input layout ids. The accent is set once from the current
        /// text and again on every text change.
        /// </summary>
        private static void InitCommonViews(View view)
        {
            var tvReceive = view.FindViewById<TextView>(Resource.Id.tv_receive_description);
            var et2FaTotp = view.FindViewById<EditText>(Resource.Id.et_2fa_code);
            var til2FaTotp = view.FindViewById<TextInputLayout>(Resource.Id.inputLayout_2fa_code);
            tvReceive.Text = pleaseEnterCode;
            til2FaTotp.Hint = "enter_your_code_here".Tr();
            til2FaTotp.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(et2FaTotp), ApplicationUtilities.GetInstance(view.Context).CurrentTheme.ActionBackgroundColor.GetColor());
            et2FaTotp.TextChanged += (sender, args) =>
            {
                til2FaTotp.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(et2FaTotp), ApplicationUtilities.GetInstance(view.Context).CurrentTheme.ActionBackgroundColor.GetColor());
            };
        }

        /// <summary>
        /// Reports zero rows when the choices array is null.
        /// </summary>
        public override int Count => twoFactors?.Length ?? 0;
    }

    /// <summary>
    /// Extends Java.Lang.Object so that it can be stored in View.Tag.
    /// </summary>
    class TwoFactorSpinnerAdapterViewHolder : Object
    {
        public CheckedTextView ItemCheckedTextView { get; set; }
    }
}
