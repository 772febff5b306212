// Part of the Android host stand-in: what the device program and tests call to look at the screen and act on it (tap, type, items, dialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public sealed partial class AndroidHost
    {
        /// <summary>The window on top: a popup, else a dialog, else the top activity's.</summary>
        public Window TopWindow => Invoke(() => openPopups.LastOrDefault()?.Window ?? TopDialog?.Window ?? TopActivity?.Window);

        /// <summary>
        /// A view on screen by id name ("btnLogin", "android:button1"; "spinner#2" for the second of the views
        /// that share an id), searched in the top window first, then the windows below; when no id matches, a
        /// shown view whose text (or hint, or content description) equals it.
        /// </summary>
        public View FindView(string idOrText) => Invoke(() => FindViewOnUi(idOrText));

        /// <summary>The views a user sees in a window, in the order the screen lists them (the toolbar's action views last).</summary>
        private IEnumerable<View> WindowViews(Window w) =>
            VisibleViews(w.DecorView).Concat(w == TopActivity?.Window ? ActionViews(TopActivity) : Enumerable.Empty<View>());

        private IEnumerable<Window> WindowsTopFirst()
        {
            foreach (var p in openPopups.AsEnumerable().Reverse())
            {
                yield return p.Window;
            }
            foreach (var d in openDialogs.AsEnumerable().Reverse())
            {
                yield return d.Window;
            }
            if (TopActivity != null)
            {
                yield return TopActivity.Window;
            }
        }

        private View FindViewOnUi(string idOrText) => Locate(idOrText).View;

        /// <summary>The view, and the window it is in.</summary>
        private (View View, Window Window) Locate(string idOrText)
        {
            // "ID#N": the N-th of the views that share the id, in the order the screen lists them.
            var ordinal = System.Text.RegularExpressions.Regex.Match(idOrText ?? "", "^(.+)#([0-9]+)$");
            var shared = ordinal.Success ? IdFor(ordinal.Groups[1].Value) : 0;
            var id = shared != 0 ? shared : IdFor(idOrText);
            var nth = shared != 0 ? int.Parse(ordinal.Groups[2].Value) : 1;
            foreach (var w in WindowsTopFirst())
            {
                var views = WindowViews(w).ToList();
                var byId = id == 0 ? null : views.Where(v => v.Id == id).Skip(nth - 1).FirstOrDefault();
                if (byId != null)
                {
                    return (byId, w);
                }
                var byText = views.FirstOrDefault(v => v is TextView t && (t.Text == idOrText || (string.IsNullOrEmpty(t.Text) && t.Hint == idOrText)))
                    ?? views.FirstOrDefault(v => v.ContentDescription == idOrText);
                if (byText != null)
                {
                    return (byText, w);
                }
            }
            return (null, null);
        }

        /// <summary>Why a finger cannot act on the view (disabled, or behind an open dialog); null when it can.</summary>
        private string Unreachable(string idOrText)
        {
            var (view, window) = Locate(idOrText);
            if (view == null)
            {
                throw new InvalidOperationException("No view \"" + idOrText + "\" is shown.");
            }
            if (WindowsTopFirst().TakeWhile(w => w != window).Any(w => openDialogs.Any(d => d.Window == w)))
            {
                return $"\"{idOrText}\" is behind the dialog: nothing happens";
            }
            return view.Enabled ? null : $"\"{idOrText}\" is disabled: nothing happens";
        }

        private int IdFor(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            if (name.StartsWith("android:"))
            {
                return Resources.GetIdentifier(name.Substring(8), "id", "android");
            }
            if (name.StartsWith("0x") && int.TryParse(name.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out var raw))
            {
                return raw;
            }
            return Resources.GetIdentifier(name, "id", PackageName);
        }

        /// <summary>Views a user can see: not gone or invisible themselves or through a parent; a pager shows only its current page.</summary>
        private static IEnumerable<View> VisibleViews(View root)
        {
            if (root.Visibility != ViewStates.Visible || root.MovedOffScreen)
            {
                yield break;
            }
            yield return root;
            if (root is ViewGroup group)
            {
                IEnumerable<View> children = group.Children.ToArray();
                if (group is ViewPager pager && pager.CurrentPageView is View page)
                {
                    children = new[] { page };
                }
                if (group is Android.Support.V4.Widget.DrawerLayout drawer)
                {
                    children = children.Where(c => !IsClosedDrawer(drawer, c)).ToArray();
                }
                if (group is RecyclerView rv)
                {
                    // The attached items, in the list's order.
                    children = rv.Holders.Where(h => h?.ItemView.Parent == rv).Select(h => h.ItemView).ToArray();
                }
                foreach (var child in children)
                {
                    foreach (var v in VisibleViews(child))
                    {
                        yield return v;
                    }
                }
            }
        }

        /// <summary>The action views (a search field) of the shown options menu, as the toolbar shows them.</summary>
        private static IEnumerable<View> ActionViews(Activity activity) =>
            activity.OptionsMenu?.Items.Where(i => i.IsVisible && i.ActionView != null).SelectMany(i => VisibleViews(i.ActionView)) ?? Enumerable.Empty<View>();

        private View Require(string idOrText)
        {
            var view = FindViewOnUi(idOrText);
            if (view == null)
            {
                throw new InvalidOperationException("No view \"" + idOrText + "\" is shown.");
            }
            return view;
        }

        /// <summary>
        /// Taps a view: item touch listeners of a list around it, then its touch listener, then its click. A disabled
        /// view, or one behind an open dialog, takes nothing: the answer says why (null when the tap went through).
        /// </summary>
        public string Tap(string idOrText)
        {
            // As a user waits a moment for what the app is still putting on the screen.
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 5000 && Invoke(() => FindViewOnUi(idOrText)) == null;)
            {
                Wait(100);
            }
            var refused = Invoke(() => Unreachable(idOrText) ?? TapView(Require(idOrText), false));
            WaitForIdle();
            return refused;
        }

        /// <summary>Pulls a list down to refresh it (a SwipeRefreshLayout).</summary>
        public void PullToRefresh(string idOrText)
        {
            Invoke(() => ((Android.Support.V4.Widget.SwipeRefreshLayout)Require(idOrText)).PerformRefresh());
            WaitForIdle();
        }

        /// <summary>Swipes a paged list (one with a snap helper) to its next page, or back to the one before; as Tap, the answer says why nothing happened.</summary>
        public string Swipe(string idOrText, bool next)
        {
            var refused = Invoke(() =>
            {
                if (Unreachable(idOrText) is string why)
                {
                    return why;
                }
                ((RecyclerView)Require(idOrText)).Fling(next ? 4000 : -4000, next ? 4000 : -4000);
                return null;
            });
            WaitForIdle();
            return refused;
        }

        /// <summary>Long-taps a view (held for 600 ms); as Tap, the answer says why nothing happened.</summary>
        public string LongTap(string idOrText)
        {
            var refused = Invoke(() => Unreachable(idOrText) ?? TapView(Require(idOrText), true));
            WaitForIdle();
            return refused;
        }

        /// <summary>
        /// Holds a finger on a view for the given time (the view shows pressed), then lifts it there; as Tap, the answer
        /// says why nothing happened.
        /// </summary>
        public string Hold(string idOrText, int millis)
        {
            var refused = Invoke(() =>
            {
                if (Unreachable(idOrText) is string why)
                {
                    return why;
                }
                var view = Require(idOrText);
                view.Pressed = true;
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 1, 1, 0));
                PumpFor(millis);
                view.DispatchTouchEvent(MotionEvent.Obtain(0, millis, MotionEventActions.Up, 1, 1, 0));
                view.Pressed = false;
                return null;
            });
            WaitForIdle();
            return refused;
        }

        /// <summary>Taps a view object directly (tests that hold a view); null, or why a disabled view took nothing.</summary>
        public string TapView(View view, bool longPress)
        {
            var rv = Ancestors(view).OfType<RecyclerView>().FirstOrDefault();
            if (rv != null)
            {
                var holder = rv.FindContainingViewHolder(view);
                if (holder != null && TouchItem(rv, holder.AdapterPosition, longPress))
                {
                    return null;
                }
            }
            // A finger on a view that takes no clicks (or long presses) lands on the nearest ancestor that does (a list row, say).
            if (!longPress && !view.HasOnClickListeners && !view.Clickable &&
                Ancestors(view).TakeWhile(a => !(a is AdapterView)).FirstOrDefault(a => a.HasOnClickListeners) is View clickable)
            {
                view = clickable;
            }
            else if (longPress && !view.HasOnLongClickListeners &&
                Ancestors(view).TakeWhile(a => !(a is AdapterView)).FirstOrDefault(a => a.HasOnLongClickListeners) is View held)
            {
                view = held;
            }
            // A disabled view takes the touch and does nothing.
            if (!view.Enabled)
            {
                return "the view is disabled: nothing happens";
            }
            var down = MotionEvent.Obtain(0, 0, MotionEventActions.Down, 1, 1, 0);
            var up = MotionEvent.Obtain(0, longPress ? 600 : 100, MotionEventActions.Up, 1, 1, 0);
            if (view.DispatchTouchEvent(down))
            {
                if (longPress)
                {
                    PumpFor(600);
                }
                view.DispatchTouchEvent(up);
                return null;
            }
            if (longPress)
            {
                view.PerformLongClick();
            }
            else
            {
                view.PerformClick();
            }
            return null;
        }

        /// <summary>A drawer child (one with a layout_gravity) that is not open is off screen.</summary>
        private static bool IsClosedDrawer(Android.Support.V4.Widget.DrawerLayout drawer, View child) =>
            child.LayoutParameters is Android.Support.V4.Widget.DrawerLayout.LayoutParams lp && lp.Gravity != 0 && !drawer.IsDrawerOpen(child);

        private static IEnumerable<View> Ancestors(View view)
        {
            for (var p = view.Parent as View; p != null; p = p.Parent as View)
            {
                yield return p;
            }
        }

        /// <summary>Runs the UI queue on this (UI) thread for the given time, as a held finger lets time pass.</summary>
        private void PumpFor(int millis)
        {
            var until = DateTime.UtcNow.AddMilliseconds(millis);
            while (DateTime.UtcNow < until)
            {
                MainLooper.RunPending();
                Thread.Sleep(10);
            }
            MainLooper.RunPending();
        }

        /// <summary>A finger on a list item: the item touch listeners first; true when one of them took it.</summary>
        private bool TouchItem(RecyclerView rv, int position, bool longPress)
        {
            var r = rv.ItemRect(position);
            if (r == null)
            {
                return false;
            }
            var x = (r.Left + r.Right) / 2f;
            var y = (r.Top + r.Bottom) / 2f;
            var down = MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0);
            var took = rv.DispatchItemTouch(down);
            if (longPress)
            {
                PumpFor(600);
            }
            var up = MotionEvent.Obtain(0, longPress ? 600 : 100, MotionEventActions.Up, x, y, 0);
            took |= rv.DispatchItemTouch(up);
            return took;
        }

        /// <summary>
        /// Acts on item INDEX of a list-like view: a RecyclerView item is touched (then clicked when no listener
        /// takes the touch), a ListView/GridView item clicked, a Spinner item selected, a ViewPager page turned,
        /// a TabLayout tab selected, a NavigationView menu item chosen. As Tap, the answer says why nothing happened.
        /// </summary>
        public string SelectItem(string listIdOrText, int index, bool longPress = false)
        {
            var refused = Invoke(() =>
            {
                if (Unreachable(listIdOrText) is string why)
                {
                    return why;
                }
                var list = Require(listIdOrText);
                switch (list)
                {
                    case RecyclerView rv:
                        rv.LayoutPass();
                        var holder = rv.FindViewHolderForAdapterPosition(index) ?? throw new InvalidOperationException($"{listIdOrText} has no item {index}.");
                        if (!TouchItem(rv, index, longPress))
                        {
                            if (longPress)
                            {
                                // The finger lands on the row's innermost view that takes long presses.
                                (VisibleViews(holder.ItemView).LastOrDefault(v => v.HasOnLongClickListeners) ?? holder.ItemView).PerformLongClick();
                            }
                            else
                            {
                                // A row where nothing under the finger takes clicks is tapped on its (innermost) button.
                                (RowTarget(holder.ItemView)
                                    ?? VisibleViews(holder.ItemView).LastOrDefault(v => v.HasOnClickListeners) ?? holder.ItemView).PerformClick();
                            }
                        }
                        break;
                    case Spinner spinner:
                        if (index < 0 || index >= spinner.Count)
                        {
                            throw new InvalidOperationException($"{listIdOrText} has no item {index}.");
                        }
                        spinner.SetSelection(index);
                        break;
                    case AdapterView av:
                        var lv = av as ListView;
                        var view = av.ViewForPositionPublic(index) ?? throw new InvalidOperationException($"{listIdOrText} has no item {index}.");
                        var id = av.RawAdapter.GetItemId(index);
                        if (longPress)
                        {
                            av.PerformItemLongClick(view, index + (lv?.HeaderViewsCount ?? 0), id);
                        }
                        else
                        {
                            av.PerformItemClick(view, index + (lv?.HeaderViewsCount ?? 0), id);
                        }
                        break;
                    case ViewPager pager:
                        pager.CurrentItem = index;
                        break;
                    case TabLayout tabs:
                        (tabs.GetTabAt(index) ?? throw new InvalidOperationException($"{listIdOrText} has no tab {index}.")).Select();
                        break;
                    case NavigationView nav:
                        var items = ((Menu)nav.Menu).Items.Where(i => i.IsVisible).ToList();
                        if (index < 0 || index >= items.Count)
                        {
                            throw new InvalidOperationException($"{listIdOrText} has no item {index}.");
                        }
                        nav.PerformItemSelected(items[index]);
                        break;
                    default:
                        throw new InvalidOperationException($"{listIdOrText} is a {list.GetType().Name}, not a list.");
                }
                return null;
            });
            WaitForIdle();
            return refused;
        }

        /// <summary>
        /// The view that a finger in the middle of a row lands on: down through the shown child on top that spans
        /// the row's width, the deepest of them that takes clicks (null when none does).
        /// </summary>
        private static View RowTarget(View row)
        {
            View target = null;
            for (var v = row; v != null; v = (v as ViewGroup)?.Children.Reverse().FirstOrDefault(c =>
                c.Visibility == ViewStates.Visible && (c.LayoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent) == ViewGroup.LayoutParams.MatchParent))
            {
                target = v.HasOnClickListeners ? v : target;
            }
            return target;
        }

        /// <summary>
        /// Types into an edit text: it takes focus and its text becomes TEXT (text watchers run). A disabled field,
        /// or one behind an open dialog, takes nothing: the answer says why (null when typed).
        /// </summary>
        public string TypeText(string idOrText, string text)
        {
            var refused = Invoke(() =>
            {
                var view = Require(idOrText);
                // A field made of several views (a recipients field) takes the text in its edit box, as a finger on it would.
                var edit = view as EditText ?? (view is ViewGroup ? FindViews(view).OfType<EditText>().FirstOrDefault() : null);
                if (edit == null)
                {
                    throw new InvalidOperationException($"\"{idOrText}\" is a {view.GetType().Name}, not an edit text.");
                }
                if (Unreachable(idOrText) is string why)
                {
                    return why;
                }
                edit.RequestFocus();
                edit.Text = text;
                return null;
            });
            WaitForIdle();
            return refused;
        }

        /// <summary>Presses the keyboard's action key (Done, Next, Search, ...) on an edit text.</summary>
        public void PressImeAction(string idOrText, Android.Views.InputMethods.ImeAction action = Android.Views.InputMethods.ImeAction.Done)
        {
            Invoke(() => ((TextView)Require(idOrText)).OnEditorAction(action));
            WaitForIdle();
        }

        /// <summary>Taps a link (ClickableSpan) in a text view: the one whose text is SPANTEXT, else the first.</summary>
        public void TapLink(string idOrText, string spanText = null)
        {
            Invoke(() =>
            {
                var view = (TextView)Require(idOrText);
                var text = view.TextFormatted;
                IEnumerable<(Java.Lang.Object what, int start, int end, Android.Text.SpanTypes flags)> spans = (text as Android.Text.SpannableStringBuilder)?.Spans
                    ?? (text as Android.Text.SpannableString)?.Spans
                    ?? (IEnumerable<(Java.Lang.Object, int, int, Android.Text.SpanTypes)>)Array.Empty<(Java.Lang.Object, int, int, Android.Text.SpanTypes)>();
                var plain = text.ToString();
                var links = spans.Where(s => s.what is Android.Text.Style.ClickableSpan).ToList();
                var link = spanText == null ? links.FirstOrDefault() : links.FirstOrDefault(s => plain.Substring(s.start, s.end - s.start) == spanText);
                if (link.what == null)
                {
                    throw new InvalidOperationException($"\"{idOrText}\" has no link" + (spanText == null ? "." : $" \"{spanText}\"."));
                }
                if (!(view.MovementMethod is Android.Text.Method.LinkMovementMethod))
                {
                    ((Android.Text.Style.ClickableSpan)link.what).OnClick(view);
                    return;
                }
                // A finger on the middle of the link: the view's touch handling (its movement method) follows it.
                var middle = (link.start + link.end) / 2;
                var line = plain.Substring(0, middle).Count(c => c == '\n');
                var x = middle - view.Layout.GetLineStart(line) + view.TotalPaddingLeft - view.ScrollX;
                var y = line * view.LineHeight + view.TotalPaddingTop - view.ScrollY;
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Up, x, y, 0));
            });
            WaitForIdle();
        }

        /// <summary>
        /// Presses a button of the top dialog: "positive"/"negative"/"neutral", or a button's text; for a dialog
        /// list, an item's text chooses that item.
        /// </summary>
        public void PressDialogButton(string which)
        {
            Invoke(() =>
            {
                var dialog = TopDialog ?? throw new InvalidOperationException("No dialog is shown.");
                var root = dialog.Window.DecorView;
                var views = VisibleViews(root).ToList();
                var id = which.ToLowerInvariant() switch
                {
                    "positive" => Android.Resource.Id.Button1,
                    "negative" => Android.Resource.Id.Button2,
                    "neutral" => Android.Resource.Id.Button3,
                    _ => 0,
                };
                var button = id != 0 ? views.FirstOrDefault(v => v.Id == id) : views.OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, which, StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    TapView(button, false);
                    return;
                }
                foreach (var list in views.OfType<AdapterView>())
                {
                    for (var i = 0; i < list.Count; i++)
                    {
                        var item = list.ViewForPositionPublic(i);
                        if (item != null && VisibleViews(item).OfType<TextView>().Any(t => string.Equals(t.Text, which, StringComparison.OrdinalIgnoreCase)))
                        {
                            list.PerformItemClick(item, i, list.RawAdapter.GetItemId(i));
                            return;
                        }
                    }
                }
                var other = views.FirstOrDefault(v => v is TextView t && string.Equals(t.Text, which, StringComparison.OrdinalIgnoreCase) && (v.Clickable || v.HasOnClickListeners));
                if (other != null)
                {
                    TapView(other, false);
                    return;
                }
                throw new InvalidOperationException($"The dialog has no button \"{which}\".");
            });
            WaitForIdle();
        }

        /// <summary>Presses the action of the snackbar shown last.</summary>
        public void PressSnackbarAction()
        {
            Invoke(() =>
            {
                var bar = snackbars.LastOrDefault() ?? throw new InvalidOperationException("No snackbar is shown.");
                if (!bar.PerformAction())
                {
                    throw new InvalidOperationException("The snackbar has no action.");
                }
            });
            WaitForIdle();
        }

        // ---------------------------------------------------------------- listing

        /// <summary>
        /// The screen as text: the top activity and its title, its view tree (id names, types, texts, states),
        /// open dialogs and popups with their views, the options menu, the kept notifications, and the recent toasts and snackbars.
        /// </summary>
        public string DescribeScreen(int recentMessages = 5) => Invoke(() =>
        {
            var sb = new StringBuilder();
            var top = TopActivity;
            if (top == null || InBackground)
            {
                sb.AppendLine(top != null ? $"(in background; top activity {top.GetType().FullName})"
                    : keptTask.Count > 0 ? $"(in background; the app's process ended; top activity {keptTask[^1].type.FullName})" : "(no activity)");
            }
            else
            {
                sb.AppendLine("activity " + top.GetType().FullName + (ScreenTitle(top) is string title ? " \"" + title + "\"" : "")
                    + (top.Window.Attributes.ScreenBrightness == 0 ? " (screen dark)" : ""));
                Number(top.Window);
                DescribeView(sb, top.Window.DecorView, 1);
                if (top.OptionsMenu is Menu menu && menu.Items.Any(i => i.IsVisible))
                {
                    sb.AppendLine("menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible).Select(i => (Resources.IdName(i.ItemId) ?? "-") + (i.Title == null ? "" : " \"" + i.Title + "\"")
                        + (i.Icon?.SourceName == null ? "" : " icon=" + i.Icon.SourceName))));
                    foreach (var item in menu.Items.Where(i => i.IsVisible && i.ActionView != null))
                    {
                        DescribeView(sb, item.ActionView, 1);
                    }
                }
            }
            if (ContextMenu is Menu context)
            {
                sb.AppendLine("context menu" + (context.HeaderTitle == null ? "" : " \"" + context.HeaderTitle + "\"") + ": "
                    + string.Join(", ", context.Items.Select(i => Resources.IdName(i.ItemId) + " \"" + i.Title + "\"")));
            }
            foreach (var d in openDialogs)
            {
                sb.AppendLine("dialog " + d.GetType().Name + (d.Title != null ? " \"" + d.Title + "\"" : ""));
                Number(d.Window);
                DescribeView(sb, d.Window.DecorView, 1);
            }
            foreach (var p in openPopups)
            {
                sb.AppendLine("popup");
                Number(p.Window);
                DescribeView(sb, p.Window.DecorView, 1);
            }
            lock (Notifications)
            {
                var index = 0;
                foreach (var n in Notifications.OrderBy(x => x.Key))
                {
                    sb.AppendLine("notification [" + index++ + "] " + n.Value);
                }
            }
            lock (Messages)
            {
                foreach (var m in Messages.Skip(Math.Max(0, Messages.Count - recentMessages)))
                {
                    sb.AppendLine(m.ToString());
                }
            }
            if (Phone.Playing.Count > 0)
            {
                sb.AppendLine("playing: " + string.Join(", ", Phone.Playing));
            }
            lock (ExternalIntents)
            {
                // The last intent that another app took (a browser, the store, an authenticator app, ...).
                if (ExternalIntents.LastOrDefault() is Android.Content.Intent other)
                {
                    sb.AppendLine("intent for another app: " + other.Action + (other.Data == null ? "" : " " + other.Data) + (other.Package == null ? "" : " (" + other.Package + ")"));
                    // Its extras (a mail's recipients, subject and text, an SMS body), one a line.
                    foreach (var key in other.Extras?.KeySet() ?? new string[0])
                    {
                        sb.AppendLine("  " + key + "=" + ExtraText(other.Extras.Get(key)));
                    }
                }
            }
            ordinals.Clear();
            return sb.ToString();
        });

        private static string ExtraText(object value) => value switch
        {
            string text => "\"" + text + "\"",
            bool flag => flag ? "true" : "false",
            System.Collections.IEnumerable items => "[" + string.Join(", ", items.Cast<object>().Select(ExtraText)) + "]",
            _ => value?.ToString() ?? "null",
        };

        /// <summary>Which of the views that share an id in the window each is: the second and later show as #ID#N.</summary>
        private readonly Dictionary<View, int> ordinals = new Dictionary<View, int>();

        private void Number(Window w)
        {
            ordinals.Clear();
            foreach (var shared in WindowViews(w).Where(v => v.Id > 0).GroupBy(v => v.Id).Where(g => g.Count() > 1))
            {
                var n = 0;
                foreach (var v in shared)
                {
                    ordinals[v] = ++n;
                }
            }
        }

        private static string ScreenTitle(Activity activity)
        {
            if (activity is Android.Support.V7.App.AppCompatActivity compat && compat.SupportActionBar is Android.Support.V7.App.ActionBar bar && bar.Title != null)
            {
                return bar.Title;
            }
            return activity.Title;
        }

        /// <summary>One line per shown view, indented by depth.</summary>
        public string DescribeView(View root) => Invoke(() =>
        {
            var sb = new StringBuilder();
            DescribeView(sb, root, 0);
            return sb.ToString();
        });

        private void DescribeView(StringBuilder sb, View view, int depth)
        {
            if (view.Visibility == ViewStates.Gone || view.MovedOffScreen)
            {
                return;
            }
            var line = Line(view);
            if (line != null)
            {
                sb.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            if (!(view is ViewGroup group) || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            IEnumerable<View> children = group.Children.ToArray();
            if (group is ViewPager pager)
            {
                children = pager.CurrentPageView is View page ? new[] { page } : new View[0];
            }
            if (group is Android.Support.V4.Widget.DrawerLayout drawer)
            {
                children = children.Where(c => !IsClosedDrawer(drawer, c)).ToArray();
            }
            if (group is RecyclerView rv)
            {
                for (var i = 0; i < rv.Holders.Count; i++)
                {
                    if (rv.Holders[i]?.ItemView is View item && item.Parent == rv && item.Visibility != ViewStates.Gone)
                    {
                        sb.Append(' ', depth * 2).AppendLine("[" + i + "]");
                        DescribeView(sb, item, depth + 1);
                    }
                }
                return;
            }
            if (group is AdapterView av && !(group is Spinner))
            {
                var lv = av as ListView;
                var index = 0;
                foreach (var child in children)
                {
                    var position = av.GetPositionForView(child);
                    if (position >= 0)
                    {
                        sb.Append(' ', depth * 2).AppendLine("[" + position + "]");
                        DescribeView(sb, child, depth + 1);
                    }
                    else
                    {
                        DescribeView(sb, child, depth);
                    }
                    index++;
                }
                return;
            }
            foreach (var child in children)
            {
                DescribeView(sb, child, depth);
            }
        }

        /// <summary>A view's line; plain unnamed layouts give null and their children move up a level.</summary>
        private string Line(View v)
        {
            var name = Resources.IdName(v.Id);
            var parts = new List<string>();
            var type = v.GetType();
            var plainLayout = name == null && (type == typeof(LinearLayout) || type == typeof(FrameLayout) || type == typeof(RelativeLayout) || type == typeof(ScrollView)
                || type.FullName == "Android.Support.Design.Widget.CoordinatorLayout" || type.FullName == "Android.Support.V4.Widget.NestedScrollView");
            if (plainLayout)
            {
                return null;
            }
            parts.Add(type.Name);
            if (name != null)
            {
                parts.Add("#" + name + (ordinals.TryGetValue(v, out var nth) && nth > 1 ? "#" + nth : ""));
            }
            switch (v)
            {
                case EditText e:
                    parts.Add("\"" + e.Text + "\"");
                    if (!string.IsNullOrEmpty(e.Hint))
                    {
                        parts.Add("hint=\"" + e.Hint + "\"");
                    }
                    if ((e.InputType & Android.Text.InputTypes.TextVariationPassword) == Android.Text.InputTypes.TextVariationPassword && e.TransformationMethod != null)
                    {
                        parts.Add("password");
                    }
                    break;
                case TextView t:
                    if (!string.IsNullOrEmpty(t.Text))
                    {
                        parts.Add("\"" + t.Text + "\"");
                    }
                    else if (!string.IsNullOrEmpty(t.Hint))
                    {
                        parts.Add("hint=\"" + t.Hint + "\"");
                    }
                    break;
                case TextInputLayout til when til.Hint != null:
                    parts.Add("hint=\"" + til.Hint + "\"");
                    if (til.Error != null)
                    {
                        parts.Add("error=\"" + til.Error + "\"");
                    }
                    break;
                case ImageView iv:
                    if (iv.ImageResourceId != 0)
                    {
                        parts.Add("src=" + Resources.IdName(iv.ImageResourceId));
                    }
                    else if (iv.Drawable != null)
                    {
                        parts.Add("image" + (iv.Drawable.SourceName != null ? "=" + iv.Drawable.SourceName : ""));
                    }
                    break;
                case ProgressBar pb when !pb.Indeterminate:
                    parts.Add("progress=" + pb.Progress + "/" + pb.Max);
                    break;
                case Spinner sp:
                    var selected = sp.SelectedView == null ? null : VisibleViews(sp.SelectedView).OfType<TextView>().FirstOrDefault(x => !string.IsNullOrEmpty(x.Text))?.Text;
                    parts.Add("selected=" + sp.SelectedItemPosition + (selected != null ? " \"" + selected + "\"" : "") + " of " + sp.Count);
                    break;
                case ViewPager vp:
                    parts.Add("page=" + vp.CurrentItem + (vp.Adapter != null ? " of " + vp.Adapter.Count : ""));
                    break;
                case Android.Webkit.WebView wv:
                    parts.Add("url=" + wv.Url);
                    if (!string.IsNullOrEmpty(wv.PageText))
                    {
                        parts.Add("\"" + wv.PageText + "\"");
                    }
                    break;
                case Android.Support.V7.Widget.Toolbar tb when tb.Title != null && tb.TitleShown:
                    parts.Add("\"" + tb.Title + "\"");
                    break;
            }
            if (v is CompoundButton cb)
            {
                parts.Add(cb.Checked ? "checked" : "unchecked");
            }
            if (v is CheckedTextView ctv && ctv.Checked)
            {
                parts.Add("checked");
            }
            if (v.Visibility == ViewStates.Invisible)
            {
                parts.Add("invisible");
            }
            if (!v.Enabled)
            {
                parts.Add("disabled");
            }
            if (v.IsFocused)
            {
                parts.Add("focused");
            }
            if (v.Selected)
            {
                parts.Add("selected");
            }
            if (v.HasOnClickListeners && !(v is Button) && !(v is CompoundButton))
            {
                parts.Add("clickable");
            }
            if (v is Android.Support.V4.Widget.DrawerLayout drawer)
            {
                parts.Add(drawer.IsDrawerOpen((int)GravityFlags.Start) ? "drawer-open" : "drawer-closed");
            }
            if (v is NavigationView nav)
            {
                parts.Add("menu: " + string.Join(", ", ((Menu)nav.Menu).Items.Where(i => i.IsVisible).Select(i => (Resources.IdName(i.ItemId) ?? "-") + (i.Title == null ? "" : " \"" + i.Title + "\"") + (i.IsChecked ? " (checked)" : ""))));
            }
            return string.Join(" ", parts);
        }
    }
}
