/*
 * Provides the row models for grouped lists and a few small list and menu models. GroupedListItem
 * identifies its rows by id, and GroupedListElement carries the element itself; both compare by
 * value, so two rows built separately from the same data are equal. GroupedList flattens groups
 * into one sequence, each header followed by its entries. IdSelection, Choice, MenuItem and MenuVM
 * hold selection state, pick-list entries and the main menu's captions and actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Gallery;

namespace CalraRen.Chat.UI
{
    /// <summary>
    /// A row of a grouped list: a group's header, or an item given by its id.
    /// </summary>
    public class GroupedListItem<TGroup> : IEquatable<GroupedListItem<TGroup>>
    {
        /// <summary>
        /// Private, so rows come only from the two factories and a header row always has a null Id.
        /// </summary>
        private GroupedListItem(bool isHeader, TGroup header, string id)
        {
            IsHeader = isHeader;
            Header = header;
            Id = id;
        }

        public static GroupedListItem<TGroup> ForHeader(TGroup header) => new GroupedListItem<TGroup>(true, header, null);
        /// <summary>
        /// Item rows carry their group, so the same id under two groups gives two unequal rows.
        /// </summary>
        public static GroupedListItem<TGroup> ForItem(TGroup group, string id) => new GroupedListItem<TGroup>(false, group, id);

        public bool IsHeader { get; }

        /// <summary>
        /// The group of the row (for an item, the group it is in).
        /// </summary>
        public TGroup Header { get; }

        public string Id { get; }

        public bool Equals(GroupedListItem<TGroup> other)
        {
            // A header row and an item row never match because IsHeader differs, even when their
            // groups are equal.
            return other != null && IsHeader == other.IsHeader && Id == other.Id
                   && EqualityComparer<TGroup>.Default.Equals(Header, other.Header);
        }

        public override bool Equals(object obj) => Equals(obj as GroupedListItem<TGroup>);
        /// <summary>
        /// Agrees with Equals as long as TGroup's hash agrees with its own equality.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(IsHeader, Id, Header);
    }

    /// <summary>
    /// A row of a grouped list: a group's header, or an element of the group.
    /// </summary>
    public class GroupedListElement<THeader, TElement> : IEquatable<GroupedListElement<THeader, TElement>>
    {
        /// <summary>
        /// Element is left at its default value for a header row.
        /// </summary>
        public GroupedListElement(THeader header)
        {
            IsHeader = true;
            Header = header;
        }

        /// <summary>
        /// IsHeader stays false, so an element row with a default element still differs from the
        /// header row of the same group.
        /// </summary>
        public GroupedListElement(THeader header, TElement element)
        {
            Header = header;
            Element = element;
        }

        public bool IsHeader { get; }
        public THeader Header { get; }
        public TElement Element { get; }

        public bool Equals(GroupedListElement<THeader, TElement> other)
        {
            return other != null && IsHeader == other.IsHeader
                                 && EqualityComparer<THeader>.Default.Equals(Header, other.Header)
                                 && EqualityComparer<TElement>.Default.Equals(Element, other.Element);
        }

        public override bool Equals(object obj) => Equals(obj as GroupedListElement<THeader, TElement>);
        public override int GetHashCode() => HashCode.Combine(IsHeader, Header, Element);
    }

    /// <summary>
    /// Flattens groups into rows: each group's header, then its items.
    /// </summary>
    public static class GroupedList
    {
        /// <summary>
        /// Lazy through yield, so rows are rebuilt on each enumeration. For example, groups A {x,
        /// y} and B {z} give: header A, A/x, A/y, header B, B/z. An empty group yields only its
        /// header.
        /// </summary>
        public static IEnumerable<GroupedListItem<TGroup>> FromGroupedData<TGroup>(IEnumerable<IGrouping<TGroup, string>> groups)
        {
            foreach (var group in groups)
            {
                yield return GroupedListItem<TGroup>.ForHeader(group.Key);
                foreach (var id in group)
                {
                    yield return GroupedListItem<TGroup>.ForItem(group.Key, id);
                }
            }
        }

        /// <summary>
        /// Same flattening for gallery groups, so the output of GalleryVM.GetImages can be passed
        /// in directly.
        /// </summary>
        public static IEnumerable<GroupedListElement<GalleryGroupHeader, GalleryItem>> FromItemGroups(
            IEnumerable<IGrouping<GalleryGroupHeader, GalleryItem>> groups)
        {
            foreach (var group in groups)
            {
                yield return new GroupedListElement<GalleryGroupHeader, GalleryItem>(group.Key);
                foreach (var item in group)
                {
                    yield return new GroupedListElement<GalleryGroupHeader, GalleryItem>(group.Key, item);
                }
            }
        }
    }

    /// <summary>
    /// The ids picked in a list, in the order they were picked.
    /// </summary>
    public class IdSelection
    {
        /// <summary>
        /// A list rather than a set, so that pick order is kept; lookups are linear.
        /// </summary>
        private readonly List<string> selected = new List<string>();

        /// <summary>
        /// Returns a fresh copy on each read, so callers cannot change the selection through it.
        /// </summary>
        public string[] Selected => selected.ToArray();

        /// <summary>
        /// A null id is never selected.
        /// </summary>
        public bool IsSelected(string id) => id != null && selected.Contains(id);

        /// <summary>
        /// Replaces the selection.
        /// </summary>
        public void Select(string[] ids)
        {
            selected.Clear();
            // A null array clears the selection, nulls are dropped and duplicates keep their first
            // position: ["b", "a", "b", null] gives ["b", "a"].
            selected.AddRange((ids ?? new string[0]).Where(x => x != null).Distinct());
        }

        public void ToggleSelection(string id)
        {
            if (id == null)
            {
                return;
            }
            // Remove returns false when the id is absent, and the id is then added at the end;
            // toggling twice removes it again.
            if (!selected.Remove(id))
            {
                selected.Add(id);
            }
        }
    }

    /// <summary>
    /// One choice of a list the user picks from: its label and its value.
    /// </summary>
    public class Choice<T>
    {
        public Choice(string label, T value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public T Value { get; }
    }

    public enum MenuItemType
    {
        Logout
    }

    /// <summary>
    /// An entry of the main menu: its caption and what choosing it does.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string caption, Action<MenuItemType> action)
        {
            Caption = caption;
            Action = action;
        }

        public string Caption { get; }
        /// <summary>
        /// Null for every entry except log out, so check it before invoking.
        /// </summary>
        public Action<MenuItemType> Action { get; }
    }

    /// <summary>
    /// The main menu's entries.
    /// </summary>
    public class MenuVM
    {
        private readonly Messenger messenger;
        private readonly LicenseManager licenseManager;

        public MenuVM(Messenger messenger, LicenseManager licenseManager)
        {
            this.messenger = messenger;
            this.licenseManager = licenseManager;
            // Only LogoutMenuItem gets an action; the other entries are created with a null one.
            ChatMenuItem = new MenuItem("menu_chat".Tr("Chat"), null);
            VaultMenuItem = new MenuItem("menu_vault".Tr("Vault"), null);
            DNAMenuItem = new MenuItem("menu_dna".Tr("DNA"), null);
            SettingsMenuItem = new MenuItem("menu_settings".Tr("Settings"), null);
            AccountMenuItem = new MenuItem("menu_account".Tr("Account"), null);
            HelpMenuItem = new MenuItem("menu_help".Tr("Help"), null);
            PrivacyMenuItem = new MenuItem("menu_privacy".Tr("Privacy Policy"), null);
            RateMenuItem = new MenuItem("menu_rate".Tr("Rate Us"), null);
            // The MenuItemType argument is ignored; logging out goes through ChatApp.Instance
            // rather than the constructor's arguments.
            LogoutMenuItem = new MenuItem("menu_logout".Tr("Log Out"), _ => ChatApp.Instance.AccountManager.Logout());
        }

        public MenuItem ChatMenuItem { get; }
        public MenuItem VaultMenuItem { get; }
        public MenuItem DNAMenuItem { get; }
        public MenuItem SettingsMenuItem { get; }
        public MenuItem AccountMenuItem { get; }
        public MenuItem HelpMenuItem { get; }
        public MenuItem PrivacyMenuItem { get; }
        public MenuItem RateMenuItem { get; }
        public MenuItem LogoutMenuItem { get; }
    }
}
