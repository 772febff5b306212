/*
 * Shows Android dialogs and reports the user's choices as Rx streams. Most helpers hand their
 * content to Dialog<T>. It builds and shows an AlertDialog when subscribed, sends button taps
 * through OnNext, completes through DismissListener when the dialog closes, and dismisses the
 * dialog when the subscription is disposed. The static constructor wires two shared subjects: a
 * flag stream that shows or hides one shared ProgressDialog, and an error stream that opens a
 * message dialog for each string. OptionsDialog, MessageCustomDialog and YesNoCustomDialog instead
 * return a built Dialog that is not yet shown. ShowPopup returns a Subject that a build posted to
 * the application's main thread fills later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;
using Plugin.CurrentActivity;
using Uri = System.Uri;

namespace chat.Droid.Framework
{
    public static class DialogHelper
    {
        /// <summary>
        /// Bridges a managed Action to Android's dismiss callback. Deriving from Java.Lang.Object
        /// lets Android hold it as a Java listener. Dialog&lt;T&gt; and ShowPopup pass an
        /// observer's OnCompleted here, so their stream completes however the dialog closes:
        /// button, back key, outside tap or code.
        /// </summary>
        public class DismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action action;

            public DismissListener(Action action)
            {
                this.action = action;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                this.action();
            }
        }

        /// <summary>
        /// Adapter for image-and-label rows. Rows are reused through the view's Tag holder; an item
        /// that is not a Tuple&lt;string, Bitmap&gt; shows its text with no image.
        /// </summary>
        private class DialogListAdapter : BaseAdapter
        {
            /// <summary>
            /// Caches a row's child views in the row's Tag, so a recycled row skips the
            /// FindViewById lookups.
            /// </summary>
            private class DialogViewHolder : Java.Lang.Object
            {
                public ImageView IvImg;

                public TextView TvSelector;
            }

            private readonly IList list;

            /// <summary>
            /// The row view produced by the last ViewHolder call. GetView and GetDropDownView read
            /// it right after that call, so the call and the read must stay paired on one thread.
            /// </summary>
            private View view;

            public DialogListAdapter(IList list)
            {
                this.list = list;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // The cast throws InvalidCastException for an item that is not a Java.Lang.Object.
                return (Java.Lang.Object) this.list[position];
            }

            public override long GetItemId(int position)
            {
                // The id is the item's hash code, so items that compare equal share an id.
                return this.list[position].GetHashCode();
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                this.ViewHolder(position, convertView, parent);
                return this.view;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                this.ViewHolder(position, convertView, parent);
                return this.view;
            }

            public override int Count => this.list.Count;

            /// <summary>
            /// Reuses convertView when its Tag already holds a holder; otherwise it inflates
            /// dialog_item and stores a new holder in the Tag. The result is left in the view field
            /// for the caller to return.
            /// </summary>
            private DialogViewHolder ViewHolder(int position, View convertView, ViewGroup parent)
            {
                this.view = convertView;
                DialogViewHolder holder = null;
                
                var listItem = this.list[position] as Tuple<String, Bitmap>;
                if (this.view != null)
                {
                    holder = this.view.Tag as DialogViewHolder;
                }

                if (holder == null)
                {
                    holder = new DialogViewHolder();
                    var inflator = LayoutInflater.From(parent.Context);
                    // attachToRoot is false because the list view attaches the returned row
                    // itself.
                    this.view = inflator.Inflate(Resource.Layout.dialog_item, parent, false);
                    holder.IvImg = this.view.FindViewById<ImageView>(Resource.Id.logoSplash);
                    holder.TvSelector = this.view.FindViewById<TextView>(Resource.Id.textView_selector);
                    this.view.Tag = holder;
                }

                // A tuple shows Item1; any other item shows its ToString, and a null item shows no
                // text.
                holder.TvSelector.Text = listItem != null ? listItem.Item1 : this.list[position]?.ToString();
                // A null bitmap clears any image left on a recycled row, so plain-text rows never
                // show a stale picture.
                holder.IvImg.SetImageBitmap(listItem?.Item2);

                return holder;
            }
        }

        private static readonly Logger Log = new Logger(typeof(DialogHelper));
        /// <summary>
        /// Captured when the static constructor runs, so it holds the context of whichever thread
        /// first touches DialogHelper. Dialog&lt;T&gt; subscribes on it, which is why that first
        /// touch should happen on the UI thread.
        /// </summary>
        private static readonly SynchronizationContext MainThreadContext = SynchronizationContext.Current;

        /// <summary>
        /// Progress requests: true asks for the progress dialog, false asks to hide it.
        /// </summary>
        private static readonly Subject<bool> StandardProgressSubject = new Subject<bool>();

        /// <summary>
        /// The single shared progress dialog; it is null while none is showing.
        /// </summary>
        private static ProgressDialog progressDialog;

        public static IObserver<bool> StandardProgressObserver => StandardProgressSubject;

        private static readonly Subject<string> StandardErrorSubject = new Subject<string>();
        public static IObserver<string> StandardErrorObserver => StandardErrorSubject;

        static DialogHelper()
        {
            // Requests do not nest or count. true, true, false shows one dialog and closes it at
            // the first false, and a false with nothing showing is ignored. A new dialog is opened
            // on the activity that is current at that moment.
            StandardProgressSubject.ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    Log.Debug($"Progress {x}");

                    if (x && progressDialog == null)
                    {
                        progressDialog = ShowProgressDialog(CrossCurrentActivity.Current.Activity);
                    }
                    else if (progressDialog != null && !x)
                    {
                        progressDialog.Dismiss();
                        progressDialog = null;
                    }
                });

            // SelectMany subscribes to one message dialog per error string, using an empty title.
            // The empty Subscribe keeps the pipeline running, and the Unit emitted by the OK tap
            // is dropped.
            StandardErrorSubject
                .SelectMany(x => MessageDialog(CrossCurrentActivity.Current.Activity, "", x))
                .Subscribe();
        }

        /// <summary>
        /// The body is empty on purpose: calling it forces the static constructor to run. That
        /// fixes MainThreadContext and the subject subscriptions to the calling thread, so call it
        /// from the UI thread at startup.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Nothing is built until a subscription arrives, and each subscription builds and shows
        /// its own dialog. The caller's callback adds content and wires buttons to the observer.
        /// The dismiss listener is set after that callback, so it replaces any dismiss listener the
        /// callback set.
        /// </summary>
        private static IObservable<T> Dialog<T>(Context context, Action<AlertDialog.Builder, IObserver<T>> dialogBuilder )
        {
            return Observable.Create<T>(observer =>
            {
                var builder = new AlertDialog.Builder(context);
                dialogBuilder(builder, observer);
                builder.SetOnDismissListener(new DismissListener(observer.OnCompleted));
                var dialog = builder.Create();
                // The cast means the context must be an Activity; any other Context throws
                // InvalidCastException. A finishing activity gets the dialog built but not shown,
                // so no button can emit.
                if (!((Activity) context).IsFinishing)
                {
                    dialog.Show();
                }

                // Disposing the subscription closes the dialog, letting callers close it from
                // code.
                return Disposable.Create(() => { dialog.Dismiss(); });
            }).SubscribeOn(MainThreadContext);
        }

        /// <summary>
        /// The dialog is already showing when returned, and the caller owns dismissing it. It is
        /// made non-cancelable so the back key cannot close it. Without a message, the
        /// "Please_wait" key is passed through Tr.
        /// </summary>
        public static ProgressDialog ShowProgressDialog(Context context, string message = null)
        {
            var dlg = new ProgressDialog(context);

            dlg.SetMessage(message ?? "Please_wait".Tr());
            dlg.Show();
            dlg.SetCancelable(false);
            return dlg;
        }

        /// <summary>
        /// Emits the chosen element of choices, not its label, when OK is tapped. Cancel completes
        /// with no value. The radio handler is empty, so a tap only moves the check mark and the
        /// choice is read when OK is tapped. selectedDefault is the row checked at first.
        /// </summary>
        public static IObservable<T> SingleChoiceDialog<T>(Context context, string title, T[] choices,
            Func<T, string> labelSelector, int selectedDefault = 0)
        {
            return Dialog<T>(context, (builder, observer) =>
            {
                // Labels keep the order of choices, so a checked list position also indexes the
                // choices array.
                var list = new List<String>(choices.Select(labelSelector));
                var adapter = new ArrayAdapter<string>(context, Resource.Layout.simple_list_item_single_choice, list);
                builder.SetTitle(title);
                builder.SetSingleChoiceItems(adapter, selectedDefault, (s, e) => { });
                builder.SetNegativeButton("Cancel".Tr(), (s, e) => { observer.OnCompleted(); });
                builder.SetPositiveButton("OK".Tr(),
                    (s, e) =>
                    {
                        // CheckedItemPosition is -1 when no row is checked, and then OK emits
                        // nothing. Either way the button closes the dialog, and the dismiss
                        // listener completes the stream.
                        var lView = ((AlertDialog) s).ListView;
                        if (lView.CheckedItemPosition > -1)
                        {
                            observer.OnNext(choices[lView.CheckedItemPosition]);
                        }
                    });
            });
        }

        /// <summary>
        /// Emits the index of the tapped row, not the item. Tapping a row closes the list dialog,
        /// which completes the stream.
        /// </summary>
        public static IObservable<int> ItemChoiceDialog<T>(
            Context context,
            string title,
            T[] items)
        {
            return Dialog<int>(context, (builder, observer) =>
            {
                builder.SetTitle(title);

                // A string array uses the built-in list; any other element type goes through
                // DialogListAdapter, which shows Tuple<string, Bitmap> items with their image.
                if (items is String[] stringItems)
                {
                    builder.SetItems(stringItems, (s, e) => { observer.OnNext(e.Which); });
                }
                else
                {
                    // T[] implements IList, so any array can feed the adapter directly.
                    var listAdapter = new DialogListAdapter(items);
                    builder.SetAdapter(
                        listAdapter,
                        (sender, args) =>
                        {
                            observer.OnNext(args.Which);
                           
                            // Once a row is picked, every bitmap in a tuple array is recycled and
                            // disposed. The same array cannot be shown or drawn again afterwards.
                            if(items is Tuple<string, Bitmap>[] tupleArray1)
                            {
                                foreach (var t in tupleArray1)
                                {
                                    t.Item2.Recycle();
                                    t.Item2.Dispose();
                                }
                            }
                        });
                }
            });
        }

        /// <summary>
        /// No button is wired to the observer, so this stream emits no value. It only completes
        /// when the dialog is dismissed or the subscription is disposed.
        /// </summary>
        public static IObservable<T> CustomDialog<T>(Context context, string title, View view)
        {
            return Dialog<T>(context, (builder, observer) =>
            {
                builder.SetTitle(title);
                builder.SetView(view);
            });
        }


        /// <summary>
        /// Creates a cancelable dialog whose window sits with its top-left corner at pixel offset
        /// (x, y) from the screen's top-left. The dialog is returned unshown, and showing it is
        /// left to the caller.
        /// </summary>
        public static Dialog OptionsDialog(Context context, AlertDialog.Builder dlgBldr, int x, int y)
        {
            var dialog = dlgBldr.Create();
            dialog.SetCancelable(true);
            dialog.SetCanceledOnTouchOutside(true);
            dialog.RequestWindowFeature(1);
            var lp = dialog.Window.Attributes;
            lp.Gravity = GravityFlags.Left | GravityFlags.Top;
            lp.X = x;
            lp.Y = y;
            return dialog;
        }

        /// <summary>
        /// Emits Unit when the positive button is tapped; closing it any other way completes with
        /// no value. A customView replaces the message text rather than adding to it. The title
        /// font falls back to DefaultBold, and the button text falls back to the "OK" key passed
        /// through Tr.
        /// </summary>
        public static IObservable<Unit> MessageDialog(Context context, string title, string message,
            string postiveButtonText = null, Typeface titleTf = null, View customView = null)
        {
            return Dialog<Unit>(context, (builder, observer) =>
            {
                var titleView = new TextView(context)
                {
                    Text = title
                };
                // 25 dp is converted to pixels, so the title padding stays the same physical size
                // on any screen density.
                var paddingSize = ApplicationUtilities.ConvertDpToPixels(25);
                titleView.SetPaddingRelative(paddingSize, paddingSize, paddingSize, paddingSize);
                titleView.Typeface = titleTf ?? Typeface.DefaultBold;
                builder.SetCustomTitle(titleView);
                
                if (customView == null)
                {
                    builder.SetMessage(message);
                }
                else
                {
                    builder.SetView(customView);
                }

                builder.SetPositiveButton(postiveButtonText ?? "OK".Tr(), (s, e) => { observer.OnNext(Unit.Default); });
            });
        }

        /// <summary>
        /// Emits the field's text when OK is tapped; Cancel completes with no value. The content is
        /// a padded vertical layout holding the message and then an EditText.
        /// </summary>
        public static IObservable<string> InputDialog(Context context, string title, string message)
        {
            return Dialog<string>(context, (builder, observer) =>
            {
                var titleView = new TextView(context)
                {
                    Text = title
                };
                var paddingSize = ApplicationUtilities.ConvertDpToPixels(25);
                titleView.SetPaddingRelative(paddingSize, paddingSize, paddingSize, paddingSize);
                titleView.Typeface = Typeface.DefaultBold;
                builder.SetCustomTitle(titleView);

                var layout = new LinearLayout(context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent),
                    Orientation = Orientation.Vertical,
                };
                layout.SetPaddingRelative(paddingSize, 0, paddingSize, 0);

                var tvMessage = new TextView(context)
                {
                    Text = message
                };
                layout.AddView(tvMessage);
                // MatchWidth runs after AddView because adding a view to a parent is what gives it
                // the LayoutParameters that MatchWidth edits.
                MatchWidth(tvMessage);

                var et = new EditText(context) { Id = Resource.Id.et_input_dialog };
                layout.AddView(et);
                MatchWidth(et);

                builder.SetView(layout);

                // The text is read at tap time, so it is whatever the user typed last.
                builder.SetPositiveButton("OK".Tr(), (s, e) => { observer.OnNext(et.Text); });
                builder.SetNegativeButton("Cancel".Tr(), (sender, args) => { observer.OnCompleted(); });
            });
        }

        /// <summary>
        /// Extension on Context that returns an unshown dialog. The layout at resId must contain
        /// textView1, alert_message and button1 TextViews. The button's parent must be a
        /// LinearLayout, or the layout-params cast yields null and the width assignment throws. The
        /// button width is half the screen, e.g. 540 px on a 1080 px display, and its height is
        /// twice the text size. The window background is made transparent so the layout's own
        /// background shows. The button only dismisses the dialog.
        /// </summary>
        public static Dialog MessageCustomDialog(this Context context, string title, string message, int resId)
        {
            var view = LayoutInflater.From(context).Inflate(resId, null);
            var tvTitle = view.FindViewById<TextView>(Resource.Id.textView1);
            var tvMessage = view.FindViewById<TextView>(Resource.Id.alert_message);
            var tvButton = view.FindViewById<TextView>(Resource.Id.button1);
            tvTitle.Text = title;
            tvMessage.Text = message;
            tvButton.Text = "OK".Tr();
            var lp = tvButton.LayoutParameters as LinearLayout.LayoutParams;
            lp.Width = context.Resources.DisplayMetrics.WidthPixels / 2;
            lp.Height = (int) (tvButton.TextSize * 2);
            tvButton.LayoutParameters = lp;
            tvButton.Background = new ColorDrawable(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(context).CurrentTheme.ActionBackgroundColor, 0));
            var alertBuilder = new AlertDialog.Builder(context);
            alertBuilder.SetView(view);

            var dlg = alertBuilder.Create();
            dlg.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            tvButton.Click += (sender, args) => { dlg.Dismiss(); };

            return dlg;
        }

        /// <summary>
        /// Replaces the builder's title with a teal, 18-size TextView padded 25 dp on the start and
        /// top only. It returns the same builder so calls can chain.
        /// </summary>
        private static AlertDialog.Builder SetTitleChat(this AlertDialog.Builder builder, Context context, string title)
        {
            TextView titleView = new TextView(context);
            titleView.SetTextColor(Color.Teal);
            titleView.Text = title;
            titleView.TextSize = 18;
            var paddingSize = ApplicationUtilities.ConvertDpToPixels(25);
            titleView.SetPaddingRelative(paddingSize, paddingSize, 0, 0);
            builder.SetCustomTitle(titleView);
            return builder;
        }

        /// <summary>
        /// Emits true for the positive button and false for the negative one. With cancelable
        /// false, the back key cannot close it, so the user must pick one of the two buttons. A
        /// cancel that is allowed completes with no value.
        /// </summary>
        public static IObservable<bool> YesNoDialog(Context context, string title, string message,
            string positiveButtonText, string negativeButtonText, bool cancelable = true)
        {
            return Dialog<bool>(context, (builder, observer) =>
            {
                builder.SetTitleChat(context, title);
                builder.SetMessage(message);
                builder.SetPositiveButton(positiveButtonText, (s, e) => { observer.OnNext(true); });
                builder.SetNegativeButton(negativeButtonText, (s, e) => { observer.OnNext(false); });
                builder.SetCancelable(cancelable);
            });
        }

        /// <summary>
        /// Builds an unshown dialog from AlertYesNoCustom. Yes runs pAction and then dismisses; No
        /// runs nAction, if given, and then dismisses. Each image name is looked up as an embedded
        /// resource in the assembly that holds ImageCache, decoded with SkiaSharp, and drawn
        /// whenever its canvas view paints.
        /// </summary>
        public static Dialog YesNoCustomDialog(Context context, string title, string message, string positiveButtonText, string negativeButtonText, string headerFName, string optionalFName, Action pAction, Action nAction = null)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.AlertYesNoCustom, null);

            var alertBuilder = new AlertDialog.Builder(context);

            // The pattern test is false for null, so passing null for an image name skips that
            // image.
            if (headerFName is string)
            {
                System.IO.Stream stream = typeof(CalraRen.Chat.Model.ImageCache).Assembly.GetManifestResourceStream(headerFName);
                var headerSkBitmap = SkiaSharp.SKBitmap.Decode(stream);
                var headerSkCanvasView = view.FindViewById<SkiaSharp.Views.Android.SKCanvasView>(Resource.Id.card_header);
                headerSkCanvasView.PaintSurface += (sender, args) => ApplicationUtilities.DrawImage(args, headerSkBitmap);
            }

            if (optionalFName is string)
            {
                System.IO.Stream stream = typeof(CalraRen.Chat.Model.ImageCache).Assembly.GetManifestResourceStream(optionalFName);
                var optionalSkBitmap = SkiaSharp.SKBitmap.Decode(stream);
                var optionalSkCanvasView = view.FindViewById<SkiaSharp.Views.Android.SKCanvasView>(Resource.Id.card_optional);
                var oip = (optionalSkCanvasView.LayoutParameters as LinearLayout.LayoutParams);
                var width = context.Resources.DisplayMetrics.WidthPixels / 3;
                // The optional image keeps its aspect ratio at one third of the screen width. On a
                // 1080 px screen with a 200×100 bitmap, width = 360 and height = 100*360/200 =
                // 180. Multiplying before dividing keeps integer precision.
                var height = optionalSkBitmap.Height * width / optionalSkBitmap.Width;
                oip.Width = width;
                oip.Height = height;
                optionalSkCanvasView.LayoutParameters = oip;
                optionalSkCanvasView.PaintSurface += (sender, args) => ApplicationUtilities.DrawImage(args, optionalSkBitmap);
            }

            var tvViewText = view.FindViewById<TextView>(Resource.Id.textView_header);
            var tvTitle = view.FindViewById<TextView>(Resource.Id.textView1);
            var tvMessage = view.FindViewById<TextView>(Resource.Id.textView_msg);
            var tvNo = view.FindViewById<TextView>(Resource.Id.button2);
            var tvYes = view.FindViewById<TextView>(Resource.Id.textView_yes);
            var tvNoLp = tvNo.LayoutParameters as LinearLayout.LayoutParams;
            // Each button gets half the screen width minus 50 dp, leaving room for margins between
            // and around them.
            tvNoLp.Width = context.Resources.DisplayMetrics.WidthPixels / 2 - ApplicationUtilities.ConvertDpToPixels(50);
            tvNo.LayoutParameters = tvNoLp;
            var tvYesLp = tvYes.LayoutParameters as LinearLayout.LayoutParams;
            tvYesLp.Width = context.Resources.DisplayMetrics.WidthPixels / 2 - ApplicationUtilities.ConvertDpToPixels(50);
            tvYes.LayoutParameters = tvYesLp;

            ApplicationUtilities.StyleActionButtonSettings(tvYes);

            tvViewText.Text = "Password Manager & Secure Digital Vault";
            tvViewText.SetTextColor(Color.White);
            tvTitle.Text = title;
            tvMessage.Text = message;
            tvNo.Text = negativeButtonText;
            tvYes.Text = positiveButtonText;

            alertBuilder.SetView(view);

            var dlg = alertBuilder.Create();

            tvNo.Click += (sender, args) =>
            {
                nAction?.Invoke();
                dlg.Dismiss();
            };

            tvYes.Click += (sender, args) =>
            {
                pAction();
                dlg.Dismiss();
            };

            return dlg;
        }

        /// <summary>
        /// The view must already have a parent, because a view not yet added has no
        /// LayoutParameters to edit.
        /// </summary>
        internal static void MatchWidth(View view)
        {
            var lp = view.LayoutParameters;
            lp.Width = ViewGroup.LayoutParams.MatchParent;
            lp.Height = ViewGroup.LayoutParams.WrapContent;
            view.LayoutParameters = lp;
        }

        /// <summary>
        /// The Subject is returned before the dialog is built, because the build is posted to the
        /// main thread. It emits only once a button is tapped; other ways of closing it complete it
        /// with no value.
        /// </summary>
        public static IObservable<CalraRen.Chat.Utils.ObservableExtensions.DialogOptions> ShowPopup(
            Context context,
            string title,
            string message,
            string remindMeLaterText,
            string yesText,
            string noText,
            PopupStyler popupStyler)
        {
            // Returned before the dialog exists, because the build below is posted to the main
            // thread's queue. When called on the main thread, the build runs only after this
            // method returns, which gives the caller time to subscribe. Being a plain Subject, it
            // does not replay a value to later subscribers.
            var result = new Subject<CalraRen.Chat.Utils.ObservableExtensions.DialogOptions>();
          
            Android.App.Application.SynchronizationContext.Post((_) =>
                {
                    ITheme theme = ChatApp.Instance.ThemeManager.CurrentTheme;

                    var inflator = LayoutInflater.From(context);
                    var infView = inflator.Inflate(Resource.Layout.AlertPopup, null);
                    var tvTitle = infView.FindViewById<TextView>(Resource.Id.textView1);
                    var tvMessage = infView.FindViewById<TextView>(Resource.Id.alert_message);
                    var btnAccept = infView.FindViewById<TextView>(Resource.Id.button1);
                    var btnCancel = infView.FindViewById<TextView>(Resource.Id.button2);
                    tvTitle.Text = title;
                    btnAccept.Text = yesText;
                    // An empty or null remind-later text hides the second button entirely.
                    btnCancel.Visibility = String.IsNullOrEmpty(remindMeLaterText)
                        ? ViewStates.Gone
                        : ViewStates.Visible;
                    btnCancel.Text = remindMeLaterText;
                    // Newlines become <br/> because Html.FromHtml collapses plain line breaks;
                    // legacy mode applies the classic paragraph spacing.
                    var spanned = Android.Text.Html.FromHtml(message.Replace("\n", "<br/>"), Android.Text.FromHtmlOptions.ModeLegacy);
                    tvMessage.TextFormatted = spanned;
                    var hasPopupStyler = popupStyler != null;
                    if (hasPopupStyler)
                    {
                        btnAccept.SetAllCaps(popupStyler.AcceptAllCaps);
                        btnCancel.SetAllCaps(popupStyler.CancelAllCaps);
                    }

                    var aParams = btnAccept.LayoutParameters as LinearLayout.LayoutParams;
                    aParams.Width = context.Resources.DisplayMetrics.WidthPixels / 2;
                    btnAccept.LayoutParameters = aParams;

                    btnAccept.Background =
                        new ColorDrawable(ThemeHelper.GetColor(theme.ActionBackgroundColor, 0));
                    btnCancel.SetTextColor(ThemeHelper.GetColor(theme.MenuForegroundColor, 0));
                    AlertDialog.Builder alertBuilder = new AlertDialog.Builder(context);
                    alertBuilder.SetView(infView);
                    var dlg = alertBuilder.Create();
                    // Completes the Subject on any close. Button handlers also call OnCompleted
                    // after Dismiss, and the Subject ignores the repeat.
                    dlg.SetOnDismissListener(new DismissListener(result.OnCompleted));
                    if (hasPopupStyler)
                    {
                        // CannotDismiss blocks both the back key and outside taps, so only a
                        // button can close the popup. Without a styler, the builder's defaults
                        // stay in place.
                        dlg.SetCancelable(!popupStyler.CannotDismiss);
                        dlg.SetCanceledOnTouchOutside(!popupStyler.CannotDismiss);
                    }

                    dlg.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                    // The height is set on a later pass because LineCount is only known after the
                    // text has been laid out. For example, a 40 px text on 2 lines gives 40*2*2 =
                    // 160 px.
                    btnAccept.Post(() => { aParams.Height = (int) (btnAccept.TextSize * btnAccept.LineCount * 2); });

                    // The remind-later button is resized and recolored only when a cancel color is
                    // given. Otherwise it keeps the layout's size with a themed text color.
                    if (popupStyler?.CancelColor != null)
                    {
                        var lp = btnCancel.LayoutParameters as LinearLayout.LayoutParams;
                        if (lp != null)
                        {
                            lp.Width = context.Resources.DisplayMetrics.WidthPixels / 2;
                            btnCancel.Post(() =>
                            {
                                lp.Height = (int) (btnCancel.TextSize * btnCancel.LineCount * 2);
                            });
                        }

                        btnCancel.Background =
                            new ColorDrawable(ThemeHelper.GetColor(popupStyler.CancelColor, 0));
                    }

                    btnAccept.Click += (sender, e) =>
                    {
                        result.OnNext(CalraRen.Chat.Utils.ObservableExtensions.DialogOptions.Ok);
                        dlg.Dismiss();
                        result.OnCompleted();
                    };
                    btnCancel.Click += (sender, e) =>
                    {
                        result.OnNext(CalraRen.Chat.Utils.ObservableExtensions.DialogOptions.Later);
                        dlg.Dismiss();
                        result.OnCompleted();
                    };
                    // A third button appears only when noText is set and the inflated root is a
                    // LinearLayout. It shares btnCancel's LayoutParameters object, so size changes
                    // to either button apply to both.
                    if (!String.IsNullOrEmpty(noText))
                    {
                        TextView btnNeverRemind = new TextView(context);
                        if (infView is LinearLayout layout)
                        {
                            layout.AddView(btnNeverRemind);
                            btnNeverRemind.Text = noText;
                            btnNeverRemind.SetAllCaps(true);
                            btnNeverRemind.LayoutParameters = btnCancel.LayoutParameters;
                            btnNeverRemind.Gravity = GravityFlags.Center;

                            btnNeverRemind.Click += (sender, e) =>
                            {
                                result.OnNext(CalraRen.Chat.Utils.ObservableExtensions.DialogOptions.Dismiss);
                                dlg.Dismiss();
                                result.OnCompleted();
                            };

                            if (hasPopupStyler)
                            {
                                btnNeverRemind.SetAllCaps(popupStyler.DismissAllCaps);
                            }

                            if (popupStyler?.DismissColor != null)
                            {
                                var lp = btnNeverRemind.LayoutParameters as LinearLayout.LayoutParams;
                                if (lp != null)
                                {
                                    lp.Width = context.Resources.DisplayMetrics.WidthPixels / 2;
                                    btnNeverRemind.Post(() =>
                                    {
                                        lp.Height = (int) (btnNeverRemind.TextSize * btnNeverRemind.LineCount * 2);
                                    });
                                }

                                btnNeverRemind.Background =
                                    new ColorDrawable(ThemeHelper.GetColor(popupStyler.DismissColor, 0));
                            }

                            // Removing and re-adding btnCancel moves it below the new button, so
                            // the remind-later option ends up last.
                            layout.RemoveView(btnCancel);
                            layout.AddView(btnCancel);
                        }
                    }
                    
                    dlg.Show();

                    // After the first layout, the window height becomes the content height plus 80
                    // dp. The current attributes are copied first so that only the height changes.
                    infView.Post(() =>
                    {
                        var lp = new WindowManagerLayoutParams();
                        lp.CopyFrom(dlg.Window.Attributes);
                        var height = infView.Height + ApplicationUtilities.ConvertDpToPixels(80);
                        lp.Height = height;
                        dlg.Window.Attributes = lp;
                    });
                }, 
                null);

            return result;
        }
    }
}
