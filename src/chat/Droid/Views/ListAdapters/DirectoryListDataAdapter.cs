/*
 * MvvmCross list adapter for a directory screen that mixes contacts, groups, a loading row and an
 * end-of-data row, each with its own row layout. Every entry is classified into one of four view
 * types, which picks both Android's recycling bucket and the layout template, ignoring the
 * template id the base class passes in. Each bound row gets a DirectoryViewHolder stored in the
 * view's Tag that remembers the click handlers it attached, so a recycled view drops its old
 * handlers before new ones that capture the current entry are added. Group rows start a new search
 * in the DirectoryViewModel; contact rows open a profile or change the selection.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Chat.Core;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore;

namespace Chat.Droid.Views.ListAdapters
{
    public class DirectoryListDataAdapter : MvxAdapter
    {
        #region fields

        private readonly Context _context;
        /// <summary>
        /// Shared by all instances; keys are DirectoryEntryViewType values cast to int, and values
        /// are layout resource ids.
        /// </summary>
        private static readonly Dictionary<int, int> _viewTypeToTemplateMapping;

        #endregion

        #region c'tor

        static DirectoryListDataAdapter()
        {
            var mapping = new Dictionary<int, int>();
            mapping.Add((int)DirectoryEntryViewType.Contact, Resource.Layout.DirectoryContactItem);
            mapping.Add((int)DirectoryEntryViewType.Group, Resource.Layout.DirectoryGroupItem);
            mapping.Add((int)DirectoryEntryViewType.Loading, Resource.Layout.DirectoryLoadingItem);
            mapping.Add((int)DirectoryEntryViewType.EnfOfData, Resource.Layout.DirectoryEndOfDataItem);
            _viewTypeToTemplateMapping = mapping;
        }

        public DirectoryListDataAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            _context = context;
        }

        #endregion

        #region properties

        /// <summary>
        /// Reports one type per mapped layout, four in all, so GetItemViewType must stay within 0
        /// to 3 to match.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return _viewTypeToTemplateMapping.Count;
            }
        }

        #endregion

        #region methods

        public override int GetItemViewType(int position)
        {
            var directoryEntryItem = GetRawItem(position) as DirectoryEntry;
            return ConvertDirectoryEntryToViewType(directoryEntryItem);
        }

        /// <summary>
        /// Groups are tested first, then contacts, then the loading and end-of-data markers; an
        /// entry matching none returns -1, and a null entry throws on the first check.
        /// </summary>
        private int ConvertDirectoryEntryToViewType(DirectoryEntry dirEntry)
         {
             int viewType = -1;

             if (dirEntry.IsGroup())
             {
                 viewType = (int)DirectoryEntryViewType.Group;
             }
             else if (dirEntry.IsContact())
             {
                 viewType = (int)DirectoryEntryViewType.Contact;
             }
             else if (dirEntry is DirectoryLoading)
             {
                 viewType = (int)DirectoryEntryViewType.Loading;
             }
             else if (dirEntry is DirectoryEndOfData)
             {
                 viewType = (int)DirectoryEntryViewType.EnfOfData;
             }
             
             return viewType;
         }

        #region Get view

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            // Delegates to GetBindableView, which replaces templateId with the layout mapped from
            // the entry's type.
            var itemSource = GetRawItem(position);
            return GetBindableView(convertView, itemSource, templateId);
        }

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            var directoryEntryItem = (DirectoryEntry)source;
            var viewType = ConvertDirectoryEntryToViewType(directoryEntryItem);
            // A -1 view type has no key here, so the indexer throws KeyNotFoundException.
            templateId = _viewTypeToTemplateMapping[viewType];

            var currentView = base.GetBindableView(convertView, source, templateId);

            DirectoryViewHolder viewHolder = null;
            if (convertView != null)
            {
                // Reuses the holder left on a recycled view so that its recorded handlers can be
                // detached.
                viewHolder = convertView.Tag as DirectoryViewHolder;
            }

            if (viewHolder == null)
            {
                viewHolder = new DirectoryViewHolder();
            }

            // Loading and end-of-data rows get no click handling.
            if (directoryEntryItem is DirectoryGroup)
            {
                HandleDirectoryGroupUI(currentView, viewHolder, directoryEntryItem as DirectoryGroup);
            }
            else if (directoryEntryItem is DirectoryContact)
            {
                HandleDirectoryContactUI(currentView, viewHolder, directoryEntryItem as DirectoryContact);
            }

            // Saving the holder lets the next reuse of this view find and detach these handlers.
            currentView.Tag = viewHolder;
            return currentView;
        }

        #endregion

        #region ui handling

        private void HandleDirectoryGroupUI(View viewToModify, DirectoryViewHolder viewHolder, DirectoryGroup directoryGroup)
        {
            // If the holder still records a profile button handler from a contact row, it is
            // detached and forgotten before the group handling.
            if (viewHolder.directoryContactProfileInfoHandler != null)
            {
                viewHolder.directoryContactProfileInfo.Click -= viewHolder.directoryContactProfileInfoHandler;
                viewHolder.directoryContactProfileInfoHandler = null;
            }

            EventHandler directoryGroupClickEventHandler = (sender, e) =>
            {
                var dataContext = (DirectoryViewModel)BindingContext.DataContext;
                // The adapter's context must be a DirectoryView; otherwise this cast throws on
                // click.
                DirectoryView directoryView = (DirectoryView)this._context;
                // The search is scoped to the tapped group and carries the view's extra list info
                // and the current search text.
                DirectoryNavigationData localData = new DirectoryNavigationData(directoryGroup.group_id, directoryView.ExtraInfoForList, dataContext.SearchText);
                if (dataContext.NewSearchCommand.CanExecute(localData))
                {
                    dataContext.NewSearchCommand.Execute(localData);
                }
                
                // Display the back button only after search pressed
                directoryView.DisplayBackButton();
            };

            if (viewHolder.directoryViewClickHandler != null)
            {
                // Removing the previous row handler keeps exactly one click handler on the view,
                // so one tap cannot fire for an old entry.
                viewHolder.directoryView.Click -= viewHolder.directoryViewClickHandler;
            }

            viewHolder.directoryView = viewToModify;
            viewHolder.directoryView.Click += directoryGroupClickEventHandler;
            viewHolder.directoryViewClickHandler = directoryGroupClickEventHandler;
        }

        private void HandleDirectoryContactUI(View viewToModify, DirectoryViewHolder viewHolder, DirectoryContact directoryContact)
        {
            // If the directory contact already exists (we're reusing a view!) we need to disconnect the view info button from the old event handler
            if (viewHolder.directoryContactProfileInfo == null)
            {
                // The button is looked up once per holder; a reused holder keeps the button it
                // found before.
                viewHolder.directoryContactProfileInfo = viewToModify.FindViewById<ImageButton>(Resource.Id.directoryContactProfileInfo);
            }

            EventHandler directoryContactProfileInfoClickHandler = (sender, e) =>
            {
                var dataContext = (DirectoryViewModel)BindingContext.DataContext;
                // The profile command runs with the contact's eb_contact_id only when its
                // CanExecute allows it.
                if (dataContext.ShowDirectoryContactProfileCommand.CanExecute(directoryContact.eb_contact_id))
                {
                    dataContext.ShowDirectoryContactProfileCommand.Execute(directoryContact.eb_contact_id);
                }
            };

            if (viewHolder.directoryContactProfileInfoHandler != null)
            {
                viewHolder.directoryContactProfileInfo.Click -= viewHolder.directoryContactProfileInfoHandler;
            }

            viewHolder.directoryContactProfileInfo.Click += directoryContactProfileInfoClickHandler;
            viewHolder.directoryContactProfileInfoHandler = directoryContactProfileInfoClickHandler;

            // the only handling of the overall view needed should be if the directory contact is a registered user (so they can be added to the picklist).
            EventHandler directoryViewClickHandler = (sender, e) =>
            {
                if (directoryContact.IsRegisteredUser)
                {
                    var dataContext = (DirectoryViewModel)BindingContext.DataContext;
                    // Selection is keyed by SmId and executed without a CanExecute check.
                    dataContext.SelectionChangedCommand.Execute(directoryContact.SmId);
                }
            };

            if (viewHolder.directoryViewClickHandler != null)
            {
                viewHolder.directoryView.Click -= viewHolder.directoryViewClickHandler;
            }

            viewHolder.directoryView = viewToModify;
            viewHolder.directoryView.Click += directoryViewClickHandler;
            viewHolder.directoryViewClickHandler = directoryViewClickHandler;
        }

        #endregion

        #endregion

        #region internal classes

        // Create a reference-type variable (class) that holds references to the views
        // and to the event handlers that are bound to them.
        // This class can be used as the view holder for the Tag view
        internal class DirectoryViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Row view and its current click handler, kept as a pair so that the handler can be
            /// removed later.
            /// </summary>
            public View directoryView { get; set; }
            public EventHandler directoryViewClickHandler { get; set; }

            /// <summary>
            /// Profile info button and its handler, set only for contact rows.
            /// </summary>
            public ImageButton directoryContactProfileInfo { get; set; }
            public EventHandler directoryContactProfileInfoHandler { get; set; }
        }

        #endregion

        #region enums

        /// <summary>
        /// Values double as Android view type ids and dictionary keys, so they must stay contiguous
        /// from 0.
        /// </summary>
        private enum DirectoryEntryViewType
        {
            Contact = 0,
            Group = 1,
            Loading = 2,
            EnfOfData = 3,
        }

        #endregion
    }
}
