/*
 * Form for creating a new contact or editing an existing one, backed by an IContactEdit view
 * model. The "isNew" and "contactId" intent extras choose the mode. New mode builds an empty model
 * and shows a floating save button. Edit mode loads the contact by id, pre-fills the fields and
 * uses the options menu instead. The region spinner and the model's PhoneRegion are kept in step
 * both ways. SaveContact copies the fields into the model and calls Invite. On success it reports
 * Result.Ok, sets DraneNex.NewContactAdded and closes.
 */
using Android.App;
using Android.Widget;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Content.Res;
using chat.Droid.Framework;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Listeners;
using chat.Droid.App.Common.Extensions;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Contacts;
using static CalraRen.Chat.TranslationExtensions;
using Resource = chat.Droid.Resource;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Views;

namespace chat.Droid.App.NewEditContact
{
    [Activity(Label = "CreateEditContactActivity", WindowSoftInputMode = SoftInput.AdjustResize, Theme = "@style/DraneNexTheme")]
    public class CreateEditContactActivity : EvdavanBaseActivity
    {
        IContactEdit contactVm;
        ScrollView svScroller;
        LinearLayout llContainer;
        TextInputLayout tilName, tilPhone, tilEmail;
        TextInputEditText etName, etPhone, etEmail;
        Spinner spRegion;
        FloatingActionButton fabInvite;
        bool isNew;
        string contactId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (IsFinishing)
            {
                return;
            }
            SetContentView(Resource.Layout.updated_activity_create_edit_contact_activity);
            SetupViews();

            // Missing extra defaults to false, meaning edit mode.
            isNew = Intent.GetBooleanExtra("isNew", false);
            contactId = Intent.GetStringExtra("contactId");

            var app = ChatApp.Instance;
            if (isNew)
            {
                SetTextFieldHints();
                this.SetupToolbar(Tr("ChatNewContact", "New Contact"),Resource.Drawable.ic_check_white);
                contactVm = ContactVM.CreateNew(app.AccountManager, app.ContactsManager, app.Platform.Dialogs);

                // The floating button exists only in new mode; edit mode saves through the menu
                // instead.
                fabInvite = FindViewById<FloatingActionButton>(Resource.Id.fabInvite);
                fabInvite.BackgroundTintList = ColorStateList.ValueOf(ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
                fabInvite.Click += (s, e) => { SaveContact(); };
                fabInvite.Visibility = ViewStates.Visible;
            }
            else if (!string.IsNullOrEmpty(contactId))
            {
                // The "as" cast yields null when the found contact is not a ChatContact.
                var contactItem = ViewModelFactory.CreateContactsVM(ContactSource.Other).GetContactById(contactId) as ChatContact;

                this.SetupToolbar(Tr("ChatEditContact", "Edit Contact"), Resource.Drawable.ic_check_white);
                contactVm = ContactVM.CreateNew(contactItem, app.AccountManager, app.ContactsManager, app.Platform.Dialogs);

                // Fields are filled before SetTextFieldHints attaches the TextChanged handlers, so
                // this initial fill does not run them.
                etName.Text = contactVm.Name;
                etPhone.Text = contactVm.PhoneNumber;
                etEmail.Text = contactVm.Email;
                SetTextFieldHints();
            }

            // Spinner items come from PhoneRegions in order, which lets a list index map straight
            // back to a region.
            SpinnerHelper.SpinnerChoices(this, spRegion, contactVm.PhoneRegions, x => x.Caption, ApplicationUtilities.GetInstance(this).CurrentTheme, true, false);
            SpinnerHelper.ApplySpinnerColor(spRegion, ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
            if (!isNew)
            {
                // Restores the stored region by its position in PhoneRegions; IndexOf relies on
                // the region's equality.
                var regionIndex = contactVm.PhoneRegions.ToList().IndexOf(contactVm.PhoneRegion);
                spRegion.SetSelection(regionIndex);
            }
        }

        void SetupViews()
        {
            svScroller = FindViewById<ScrollView>(Resource.Id.svScroll);
            llContainer = FindViewById<LinearLayout>(Resource.Id.llContainer);
            svScroller.ApplyBackgroundImage(this, ApplicationUtilities.GetInstance(this).CurrentTheme);
            llContainer.ApplyForegroundColors(ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor.GetColor());

            tilName = FindViewById<TextInputLayout>(Resource.Id.tilName);
            tilPhone = FindViewById<TextInputLayout>(Resource.Id.tilPhone);
            tilEmail = FindViewById<TextInputLayout>(Resource.Id.tilEmail);
            etName = FindViewById<TextInputEditText>(Resource.Id.etName);
            etPhone = FindViewById<TextInputEditText>(Resource.Id.etPhone);
            etEmail = FindViewById<TextInputEditText>(Resource.Id.etEmail);
            // The editor action on the email field, the last field, saves directly.
            etEmail.SetOnEditorActionListener(new OnEditorActionListener(SaveContact));
            spRegion = FindViewById<Spinner>(Resource.Id.spRegion);

            SpinnerHelper.ApplySpinnerColor(spRegion, ApplicationUtilities.GetInstance(this).CurrentTheme.NavigationForegroundColor.GetColor());
            // Keeps the model's region in step with the spinner; this also runs after the
            // SetSelection call in OnCreate.
            spRegion.ItemSelected += (s, e) =>
            {
                contactVm.PhoneRegion = contactVm.PhoneRegions[spRegion.SelectedItemPosition];
            };
        }

        /// <summary>
        /// Each call adds new TextChanged handlers, so it is called once per OnCreate in whichever
        /// branch runs.
        /// </summary>
        void SetTextFieldHints()
        {
            tilName.Hint = Tr("fastfill_customfield_name");
            tilPhone.Hint = Tr("Phone");
            tilEmail.Hint = Tr("Email");

            tilName.SetAccentColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor(), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
            tilPhone.SetAccentColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor(), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
            tilEmail.SetAccentColor(ApplicationUtilities.GetInstance(this).CurrentTheme.TextColor.GetColor(), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());

            tilName.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);
            tilPhone.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);
            tilEmail.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);

            etName.TextChanged += (object sender, TextChangedEventArgs args) => {
                // Each keystroke recomputes the label accent from the field's state and reapplies
                // the small hint style.
                tilName.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etName), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
                tilName.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);
            };

            etPhone.TextChanged += (object sender, TextChangedEventArgs args) => {
                tilPhone.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etPhone), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
                tilPhone.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);
            };

            etEmail.TextChanged += (object sender, TextChangedEventArgs args) => {
                tilEmail.SetAccentColor(ApplicationUtilities.ToggleTILAccentColor(etEmail), ApplicationUtilities.GetInstance(this).CurrentTheme.ActionBackgroundColor.GetColor());
                tilEmail.SetHintTextAppearance(Resource.Style.updatedTextInputLayoutSmallHintTextAppearance);
            };
        }

        void SaveContact()
        {
            contactVm.Name = etName.Text;
            contactVm.Email = etEmail.Text;
            contactVm.PhoneNumber = etPhone.Text;
            // Region is read again from the spinner position so the save does not depend on
            // ItemSelected having fired.
            contactVm.PhoneRegion = contactVm.PhoneRegions[spRegion.SelectedItemPosition];

            // When Invite returns false the activity stays open with the entered values kept.
            if (contactVm.Invite())
            {
                SetResult(Result.Ok);
                DraneNex.NewContactAdded = true;
                Finish();
            }
        }

        /// <summary>
        /// Chooses which edit-mode menu is inflated; it starts true.
        /// </summary>
        bool enabledInput = true;

        void EnableInput(bool enable)
        {
            for (var i = 0; i < llContainer.ChildCount; i++)
            {
                // enabledInput is set inside the loop, so with zero children it keeps its previous
                // value.
                llContainer.GetChildAt(i).Enabled = enabledInput = enable;
            }
            // Makes Android rebuild the menu through OnCreateOptionsMenu so it reflects the new
            // enabledInput.
            InvalidateOptionsMenu();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // New mode inflates no menu. Edit mode picks new_edit_contact_activity_menu while
            // input is enabled, else the _edit variant.
            if (!isNew)
            {
                MenuInflater.Inflate(enabledInput ? Resource.Menu.new_edit_contact_activity_menu : Resource.Menu.new_edit_contact_activity_menu_edit, menu);
                ApplicationUtilities.SetMenuIconColors(menu, this);
            }
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    Finish();
                    break;

                case Resource.Id.inviteContactAction:
                    SaveContact();
                    break;

                // Re-enables every field in the form container and rebuilds the menu.
                case Resource.Id.editContactAction:
                    EnableInput(true);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
