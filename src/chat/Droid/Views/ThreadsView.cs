/*
 * Lists the user's conversation threads through ThreadsListDataAdapter and offers a long-press
 * context menu whose delete item removes the chosen thread through the view model. The row's data
 * context supplies the LastThread to delete.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Chat.Core.Model;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Chat.Core.ViewModels;
using Chat.Droid.Views.DataAdapters;
using Chat.Core.Resources;

namespace Chat.Droid.Views
{
    /// <summary>
    /// Threads view
    /// </summary>
    public class ThreadsView : BaseActivity
    {
        internal ThreadsViewModel ViewModelInstance { get { return TypedViewModel<ThreadsViewModel>(); } }      
        MvxListView _threadsListBox;

        // ========================================================================
        // Override methods
        // ========================================================================

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ThreadsView);

            _threadsListBox = FindViewById<MvxListView>(Resource.Id.threadViews_listView);            
            // Long-pressing a row opens the menu built in OnCreateContextMenu.
            RegisterForContextMenu(_threadsListBox);
            _threadsListBox.Adapter = new ThreadsListDataAdapter(this, BindingContext);
            _threadsListBox.Visibility = ViewStates.Visible;                
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater.Inflate(Resource.Menu.thread_list_item_popup_menu, menu);
            menu.SetHeaderTitle("Conversation");
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            var vm = TypedViewModel<ThreadsViewModel>();
            int id = item.ItemId;
            // Takes the pressed row from the menu info and reads the LastThread bound to it.
            var lastThread = (LastThread)((MvxListItemView)((AdapterView.AdapterContextMenuInfo)item.MenuInfo).TargetView).DataContext;

            if (id == Resource.Id.menu_delete)
            {
                if(vm.DeleteGroupCommand.CanExecute(null))
                {
                    // The command receives a one-element array holding only the pressed thread.
                    vm.DeleteGroupCommand.Execute(new LastThread[] { lastThread });
                }

                // The delete item counts as handled even when the command cannot run.
                return true;
            }

            // Any other menu item goes to the base handling.
            return base.OnContextItemSelected(item);
        }
    }
}
