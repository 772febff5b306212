/*
 * Shows and edits a group's details: a member list with call buttons, an editable group name and a
 * picture chooser. The list goes through GroupInfoContactsDataAdapter, and the binding set ties
 * the list to the view model's Contacts. The group information is saved whenever the name field
 * loses focus and again on every pause. Contacts.CollectionChanged is subscribed in OnResume and
 * removed in OnPause, so the adapter is told to redraw only while the screen is active.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;

using Chat.Core.Helpers;
using Chat.Core.Resources;
using Chat.Core.ViewModels;
using Chat.Droid.Services;
using Chat.Droid.Views.DataAdapters;

namespace Chat.Droid.Views
{
    public class GroupInfoView : BaseActivity
    {
        /// <summary>
        /// Created in OnCreate; ContentCollectionChanged tells it to redraw when Contacts changes.
        /// </summary>
        GroupInfoContactsDataAdapter _adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.GroupInfoView);

            ActionBar.SetDisplayHomeAsUpEnabled(true);

            _adapter = new GroupInfoContactsDataAdapter(this, (MvxAndroidBindingContext)BindingContext);

            MvxListView groupMembersMvxListView = FindViewById<MvxListView>(Resource.Id.groupinfo_participantsListView);
            groupMembersMvxListView.Adapter = _adapter;
            // Rows handle their own call-button clicks, so whole list items are kept from taking
            // focus.
            groupMembersMvxListView.ItemsCanFocus = false;

            Button btnAddContacts = FindViewById<Button>(Resource.Id.groupinfo_addContactButton);
            btnAddContacts.Text = LocalizedResources.ContactsPicker_AddContactsPrompt;
            
            var bindingSet = this.CreateBindingSet<GroupInfoView, GroupInfoViewModel>();
            bindingSet.Bind(groupMembersMvxListView).To(viewmodel => viewmodel.Contacts);
            bindingSet.Apply();

            ImageButton btnChoosePicture = FindViewById<ImageButton>(Resource.Id.groupinfo_photoChooserButton);
            btnChoosePicture.Click += choosePictureButton_Clicked;
            
            // The handlers below capture this instance, so they keep using the view model that was
            // bound when the view was created.
            var viewModel = TypedViewModel<GroupInfoViewModel>();

            // A call starts only if the command accepts the contact and the camera permission
            // check passes; otherwise the click does nothing.
            _adapter.VideoCallClicked += contact =>
            {
                if (viewModel.StartVideoCall.CanExecute(contact))
                {
                    if (Helpers.PermissionHelper.CheckVideoCameraPermissions(true))
                    {
                        viewModel.StartVideoCall.Execute(contact);
                    }
                }
            };

            _adapter.AudioCallClicked += contact =>
            {
                if (viewModel.StartAudioCall.CanExecute(contact))
                {
                    // Audio calls go through the same camera permission check as video calls.
                    if (Helpers.PermissionHelper.CheckVideoCameraPermissions(true))
                    {
                        viewModel.StartAudioCall.Execute(contact);
                    }
                }
            };

            EditText txtGroupName = FindViewById<EditText>(Resource.Id.groupinfo_groupName);
            txtGroupName.KeyPress += (sender, e) =>
            {
                // Only an Enter key-down is consumed. It clears focus, which fires the FocusChange
                // handler below and saves the name, and then hides the keyboard.
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
                {
                    txtGroupName.ClearFocus();
                    HideKeyboard();
                    e.Handled = true;
                }
            };
            
            // Losing focus, whether by Enter or by touching elsewhere, saves the group
            // information.
            txtGroupName.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus)
                {
                    viewModel.SaveGroupInformation.Execute(null);
                }
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            var viewModel = TypedViewModel<GroupInfoViewModel>();
            

			// Paired with the removal in OnPause, so each resume adds exactly one handler.
			viewModel.Contacts.CollectionChanged += ContentCollectionChanged;
            // Asks the view model to reload each time the screen comes back.
            viewModel.NeedsRefresh();
        }

        protected override void OnPause()
        {
            var viewModel = TypedViewModel<GroupInfoViewModel>();

            //Unbind the events because if you return on multiple cases the previous one is also binded
            viewModel.Contacts.CollectionChanged -= ContentCollectionChanged;

            // Saves before the base pause so edits are kept even if focus never left the name
            // field.
            viewModel.SaveGroupInformation.Execute(null);

            base.OnPause();
        }

        void ContentCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _adapter.NotifyDataSetChanged();
        }

        void choosePictureButton_Clicked(object sender, EventArgs e)
        {
            // With photo access allowed, the user chooses camera or library from a dialog;
            // otherwise the camera opens directly.
            if (Settings.LoggedUser.PhotoAccessAllowed)
            {                
                Helpers.PictureChooseHelper.CreateDialog(this, OnDialogItemClicked, false, true).Show();
            }
            else
            {
                var vm = TypedViewModel<GroupInfoViewModel>();
                //Open Camera
                if (vm.PickImageFromCamera.CanExecute(null))
                {
                    vm.PickImageFromCamera.Execute(null);
                }
            }
        }

        void OnDialogItemClicked(object sender, DialogClickEventArgs e)
        {
            var vm = TypedViewModel<GroupInfoViewModel>();

            // Item index 0 opens the camera and 1 the photo library; any other index does nothing.
            switch (e.Which)
            {
                case 0:
                    //Open Camera
                    if (vm.PickImageFromCamera.CanExecute(null))
                        vm.PickImageFromCamera.Execute(null);
                    break;
                case 1:
                    //Open library
                    if (vm.PickImage.CanExecute(null))
                        vm.PickImage.Execute(null);
                    break;
            }
        }

        private void HideKeyboard()
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Uses the focused view's window token, or the window's own view when nothing has
            // focus, as happens just after focus is cleared from the name field.
            imm.HideSoftInputFromWindow((CurrentFocus ?? Window.DecorView).WindowToken, 0);
        }        
    }
}
