/*
 * Contacts list adapter that asks its picker view model for more contacts whenever a row is built.
 * Each GetView call starts CheckIfNeedToLoadMoreData and does not wait for it. The check stops
 * when no model was given or the model reports that all contacts are loaded. Otherwise it reloads
 * using the model's current FilterBy value.
 */
using Android.Content;
using Android.Views;
using Chat.Core;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Droid.Views.DataAdapters;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using System;
using System.Threading.Tasks;

namespace Chat.Droid
{
    public class BasePagableContactsDataAdapter : BaseContactsDataAdapter
    {
        private readonly BaseContactsPickerViewModel _contactsContext;
        public BasePagableContactsDataAdapter(Context context,
            BaseContactsPickerViewModel contactsContext,
            IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            _contactsContext = contactsContext;
        }

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            CheckIfNeedToLoadMoreData(position);
            return base.GetView(position, convertView, parent, templateId);
        }

        protected virtual async Task<bool> CheckIfNeedToLoadMoreData(int itemIndex)
        {
            if (_contactsContext == null || _contactsContext.AllContactsAreLoaded)
            {
                return false;
            }

            return await _contactsContext.LoadFilteredLocalContacts(_contactsContext.FilterBy, false);
        }
    }
}
