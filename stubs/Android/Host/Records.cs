// Part of the Android host stand-in: what the phone shows besides activities (dialogs, toasts, snackbars, notifications, the options menu).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>A toast or snackbar the app showed.</summary>
    public sealed class MessageRecord
    {
        public MessageRecord(string kind, string text, string action)
        {
            Kind = kind;
            Text = text;
            Action = action;
            Time = DateTime.Now;
        }

        public string Kind { get; }
        public string Text { get; }
        public string Action { get; }
        public DateTime Time { get; }

        public override string ToString() => Action == null ? $"{Kind}: {Text}" : $"{Kind}: {Text} [{Action}]";
    }

    public sealed partial class AndroidHost
    {
        private readonly List<Dialog> openDialogs = new List<Dialog>();

        /// <summary>Toasts and snackbars, oldest first.</summary>
        public List<MessageRecord> Messages { get; } = new List<MessageRecord>();

        /// <summary>Notifications currently posted, by id.</summary>
        public Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        /// <summary>Dialogs now showing, bottom first.</summary>
        public IReadOnlyList<Dialog> OpenDialogs => openDialogs.ToArray();

        public Dialog TopDialog => openDialogs.LastOrDefault();

        internal void DialogShown(Dialog dialog)
        {
            openDialogs.Remove(dialog);
            openDialogs.Add(dialog);
        }

        internal void DialogHidden(Dialog dialog, bool dismissed) => openDialogs.Remove(dialog);

        private readonly List<Android.Widget.PopupWindow> openPopups = new List<Android.Widget.PopupWindow>();

        /// <summary>Popup windows now showing, bottom first.</summary>
        public IReadOnlyList<Android.Widget.PopupWindow> OpenPopups => openPopups.ToArray();

        internal void PopupShown(Android.Widget.PopupWindow popup)
        {
            openPopups.Remove(popup);
            openPopups.Add(popup);
        }

        internal void PopupHidden(Android.Widget.PopupWindow popup) => openPopups.Remove(popup);

        internal void AddMessage(string kind, string text, string action = null)
        {
            lock (Messages)
            {
                Messages.Add(new MessageRecord(kind, text, action));
            }
        }

        // ---------------------------------------------------------------- options menu

        internal void InvalidateOptionsMenu(Activity activity)
        {
            if (activity.MenuInvalidated)
            {
                return;
            }
            activity.MenuInvalidated = true;
            Post(() =>
            {
                activity.MenuInvalidated = false;
                if (activity.State != ActivityState.Destroyed)
                {
                    BuildOptionsMenu(activity);
                }
            });
        }

        internal void BuildOptionsMenu(Activity activity)
        {
            var menu = new Menu(activity);
            var show = activity.OnCreateOptionsMenu(menu);
            if (activity is Android.Support.V4.App.FragmentActivity fa)
            {
                foreach (var f in fa.AllMenuFragments().ToList())
                {
                    f.OnCreateOptionsMenu(menu, activity.MenuInflater);
                }
            }
            // Only the activity's own create and prepare answers decide here whether the menu
            // shows. In the support FragmentActivity, a fragment that adds menu items also makes
            // it show.
            show &= activity.OnPrepareOptionsMenu(menu);
            if (activity is Android.Support.V4.App.FragmentActivity fa2)
            {
                foreach (var f in fa2.AllMenuFragments().ToList())
                {
                    f.OnPrepareOptionsMenu(menu);
                }
            }
            activity.OptionsMenu = show ? menu : null;
        }

        /// <summary>The context menu shown over its activity (a long press on a list that the activity registered), until an item or Back closes it.</summary>
        public Menu ContextMenu { get; private set; }

        /// <summary>Builds and shows the activity's context menu for the view; false when it has no items.</summary>
        internal bool ShowContextMenu(Activity activity, View view, IContextMenuContextMenuInfo info)
        {
            var menu = new Menu(activity);
            activity.OnCreateContextMenu(menu, view, info);
            foreach (var item in menu.Items)
            {
                item.MenuInfo = info;
            }
            ContextMenu = menu.Items.Count > 0 ? menu : null;
            return ContextMenu != null;
        }

        /// <summary>The top activity's options menu as built by OnCreateOptionsMenu (null when none shows).</summary>
        public Menu OptionsMenu => Invoke(() => TopActivity?.OptionsMenu);

        /// <summary>
        /// Selects a menu item of the top activity by id name or title: its options menu, else a toolbar's own menu,
        /// else a navigation drawer's menu ("home"/"up" presses the toolbar's up button). False when no such item is visible
        /// (an item's handler that returns false has still run), or when it is behind an open dialog (only a context menu is above it).
        /// </summary>
        public bool SelectMenuItem(string idOrTitle)
        {
            var done = Invoke(() =>
            {
                var activity = TopActivity;
                if (activity == null || (openDialogs.Count > 0 && FindMenuItem(ContextMenu, idOrTitle) == null))
                {
                    return false;
                }
                if (FindMenuItem(ContextMenu, idOrTitle) is MenuItem chosen)
                {
                    var owner = (Activity)ContextMenu.Context;
                    ContextMenu = null;
                    owner.OnContextItemSelected(chosen);
                    return true;
                }
                if (idOrTitle == "home" || idOrTitle == "up")
                {
                    var toolbar = FindViews(activity.Window.DecorView).OfType<Android.Support.V7.Widget.Toolbar>().FirstOrDefault(t => t.OwnerActivity == activity);
                    if (toolbar != null && toolbar.PerformNavigationClick())
                    {
                        return true;
                    }
                    return DispatchMenuItem(activity, new MenuItem(new Menu(activity), 0, Android.Resource.Id.Home, 0, "home"));
                }
                var item = FindMenuItem(activity.OptionsMenu, idOrTitle);
                if (item != null)
                {
                    DispatchMenuItem(activity, item);
                    return true;
                }
                foreach (var toolbar in FindViews(activity.Window.DecorView).OfType<Android.Support.V7.Widget.Toolbar>())
                {
                    var tbItem = FindMenuItem((Menu)toolbar.Menu, idOrTitle);
                    if (tbItem != null)
                    {
                        toolbar.PerformMenuItemClick(tbItem);
                        return true;
                    }
                }
                foreach (var nav in FindViews(activity.Window.DecorView).OfType<Android.Support.Design.Widget.NavigationView>())
                {
                    var navItem = FindMenuItem((Menu)nav.Menu, idOrTitle);
                    if (navItem != null)
                    {
                        nav.PerformItemSelected(navItem);
                        return true;
                    }
                }
                return false;
            });
            WaitForIdle();
            return done;
        }

        private MenuItem FindMenuItem(Menu menu, string idOrTitle)
        {
            if (menu == null)
            {
                return null;
            }
            var id = Resources.GetIdentifier(idOrTitle, "id", PackageName);
            foreach (var item in menu.Items)
            {
                if (item.IsVisible && ((id != 0 && item.ItemId == id) || string.Equals(item.Title, idOrTitle, StringComparison.OrdinalIgnoreCase)))
                {
                    return item;
                }
                if (item.SubMenuValue != null && FindMenuItem(item.SubMenuValue, idOrTitle) is MenuItem sub)
                {
                    return sub;
                }
            }
            return null;
        }

        private static bool DispatchMenuItem(Activity activity, IMenuItem item)
        {
            if (activity.OnOptionsItemSelected(item))
            {
                return true;
            }
            if (activity is Android.Support.V4.App.FragmentActivity fa)
            {
                foreach (var f in fa.AllMenuFragments().ToList())
                {
                    if (f.OnOptionsItemSelected(item))
                    {
                        return true;
                    }
                }
            }
            if (item.ItemId == Android.Resource.Id.Home && activity is Android.Support.V7.App.AppCompatActivity compat)
            {
                return compat.OnSupportNavigateUp();
            }
            return false;
        }

        internal static IEnumerable<View> FindViews(View root)
        {
            yield return root;
            if (root is ViewGroup group)
            {
                foreach (var child in group.Children.ToArray())
                {
                    foreach (var v in FindViews(child))
                    {
                        yield return v;
                    }
                }
            }
        }
    }
}
