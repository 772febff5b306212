/*
 * Contacts picker adapter that works on each row after the base class binds it. It marks the row
 * by whether the view model has that contact selected and places the app logo over the contact's
 * avatar.
 */
using Android.Content;
using Android.Views;
using Chat.Core;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Droid.Views.DataAdapters;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Chat.Droid
{
    public class ContactsDataAdapter : BasePagableContactsDataAdapter
    {
        private readonly ContactsPickerViewModel _contactsContext;
        public ContactsDataAdapter(Context context,
            ContactsPickerViewModel contactsContext,
            IMvxAndroidBindingContext bindingContext)
            : base(context, contactsContext, bindingContext)
        {
            _contactsContext = contactsContext;
        }

        protected override View GetBindableView(View convertView, object dataContext, int templateId)
        {
            // Rows must be bound to Contact objects, because any other data context makes this
            // cast throw.
            var contact = (Contact)dataContext;
            var view = base.GetBindableView(convertView, dataContext, templateId);
            var isSelected = false;
            isSelected = _contactsContext.IsContactSelected(contact);
            SetupAccessory(view, contact, isSelected);
            SetupAppLogoOverContactAvatar(view, contact);
            return view;
        }
    }
}
