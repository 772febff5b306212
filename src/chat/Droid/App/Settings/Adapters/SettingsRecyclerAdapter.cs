/*
 * Shows the settings list as a RecyclerView whose rows are buttons, switches or dropdowns, chosen
 * from the display type of each item in the settings view model. When GetItemViewType first sees a
 * switch or dropdown position, it records that position in a shared dictionary as unclaimed.
 * OnCreateViewHolder then claims the first unclaimed entry of its kind and wires the new holder's
 * control to that item, once. OnBindViewHolder only sets theme colours, titles, descriptions and
 * button captions. The holders report clicks, toggles and selections back with their current
 * adapter position, and the adapter's handlers look that item up and run its action or open the
 * matching screen.
 */
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Settings.Dialogs;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Logging;
using CalraRen.Chat.UI.Settings;

namespace chat.Droid.App.Settings.Adapters
{
    class SettingsRecyclerAdapter: RecyclerView.Adapter
    {
        private readonly Context context;
        private readonly ISettings settingsVm;
    	/// <summary>
    	/// Switch tint built once in the constructor from the theme current at that moment; later
    	/// theme changes do not reach it.
    	/// </summary>
    	private readonly ColorStateList swTintList;
        /// <summary>
        /// Keys are positions of switch and dropdown items; the value turns true once a view holder
        /// has been wired to that item in OnCreateViewHolder.
        /// </summary>
        private readonly Dictionary<int, bool> settingsItemPairs = new Dictionary<int, bool>();

        /// <summary>
        /// View type codes returned by GetItemViewType and switched on in OnCreateViewHolder.
        /// </summary>
        private const int ButtonType = 0;
        private const int SwitchType = 1;
        private const int DropdownType = 2;

        public SettingsRecyclerAdapter(Context context, ISettings settingsVm)
        {
            this.context = context;
            this.settingsVm = settingsVm;
            swTintList = SwitchExtensions.SwitchColorStateList(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(context).CurrentTheme.ActionBackgroundColor), ThemeHelper.GetColor(ApplicationUtilities.GetInstance(context).CurrentTheme.NavigationForegroundColor));
        }

        /// <summary>
        /// Besides mapping the display type to a view type code, this registers switch and dropdown
        /// positions as unclaimed, which OnCreateViewHolder depends on to find an item to wire.
        /// Button positions are never registered.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            switch (settingsVm.SettingsItems[position].DisplayType)
            {
                case IChoiceSelector _:
                    if (!settingsItemPairs.ContainsKey(position))
                    {
                        settingsItemPairs.Add(position, false);
                    }
                    return DropdownType;
                case SwitchDisplayType _:
                    if (!settingsItemPairs.ContainsKey(position))
                    {
                        settingsItemPairs.Add(position, false);
                    }
                    return SwitchType;
                case ButtonDisplayType _:
                    return ButtonType;
                default:
                    // Any display type other than the three known kinds stops the list with an
                    // exception.
                    throw new System.Exception("Unknown display type");
            }
        }

        /// <summary>
        /// Only the newly created switch or dropdown holder gets its control wired here. For
        /// example, with items [button, switch, dropdown], GetItemViewType(1) stores {1: false};
        /// creating a SwitchType holder finds key 1, marks it true and wires the holder to item 1's
        /// SwitchDisplayType.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(context);

            switch (viewType)
            {
                case DropdownType:
                    // When no unbound dropdown entry is left, FirstOrDefault returns the default pair
                    // (0, false); the test then checks the stored entry, so position 0 is not claimed again.
                    var pairDropdownType = settingsItemPairs.FirstOrDefault(x => !x.Value && settingsVm.SettingsItems[x.Key].DisplayType is IChoiceSelector);
                    var viewToReturnDropdown = new SettingsDropdownViewHolder(inflater.Inflate(Resource.Layout.SettingsDropdownLayout, parent, false), ItemSelected);
                    if (pairDropdownType.Key >= 0 && !pairDropdownType.Value && settingsItemPairs.TryGetValue(pairDropdownType.Key, out var dropdownBound) && !dropdownBound && settingsVm.SettingsItems[pairDropdownType.Key].DisplayType is IChoiceSelector)
                    {
                        // Marking the entry as claimed keeps the next holder of this kind from
                        // being wired to the same item.
                        settingsItemPairs[pairDropdownType.Key] = true;
                        var setting = settingsVm.SettingsItems[pairDropdownType.Key];
                        // Wiring happens only at creation, so a recycled holder keeps the
                        // selection and listener from the item it was first created for.
                        viewToReturnDropdown.SetSelectionAndListeners(context, (IChoiceSelector)setting.DisplayType);
                    }
                    return viewToReturnDropdown;
                case SwitchType:
                    var pairSwitchType = settingsItemPairs.FirstOrDefault(x => !x.Value && settingsVm.SettingsItems[x.Key].DisplayType is SwitchDisplayType);
                    var viewToReturnSwitch = new SettingsSwitchViewHolder(inflater.Inflate(Resource.Layout.SettingsSwitchLayout, parent, false), Switched);
                    if (pairSwitchType.Key >= 0 && !pairSwitchType.Value && settingsItemPairs.TryGetValue(pairSwitchType.Key, out var switchBound) && !switchBound && settingsVm.SettingsItems[pairSwitchType.Key].DisplayType is SwitchDisplayType)
                    {
                        settingsItemPairs[pairSwitchType.Key] = true;

                        var setting = settingsVm.SettingsItems[pairSwitchType.Key];
                        viewToReturnSwitch.SetSelectionAndListeners((SwitchDisplayType)setting.DisplayType, swTintList);
                    }
                    return viewToReturnSwitch;
                case ButtonType:
                    // Button holders need no wiring to an item: the click handler looks the item
                    // up by position when the click happens.
                    return new SettingsButtonViewHolder(inflater.Inflate(Resource.Layout.SettingsButtonLayout, parent, false), ItemClicked);
                default:
                    throw new System.Exception("Unknown type to inflate view");
            }     
        }

        /// <summary>
        /// Resolves the clicked row to its settings item and acts on that item's type.
        /// </summary>
        private void ItemClicked(SettingsButtonViewHolder.ClickedEventArgs clickedEventArgs)
        {
            var item = settingsVm.SettingsItems[clickedEventArgs.Position];
            ChooseButtonAction(item.Type);
        }

        /// <summary>
        /// The item's Action is cast to Action&lt;dynamic&gt; and called with the switch's checked
        /// state; an action of another delegate type makes the cast throw at run time.
        /// </summary>
        private void Switched(SettingsSwitchViewHolder.SwitchEventArgs switchEventArgs)
        {
            ((System.Action<dynamic>)settingsVm.SettingsItems[switchEventArgs.Position].Action)(switchEventArgs.ViewHolder.SState.Checked);
        }

        private void ItemSelected(SettingsDropdownViewHolder.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            var vm = settingsVm.SettingsItems[itemSelectedEventArgs.Position];
            var displayType = (IChoiceSelector)vm.DisplayType;
            // The action receives the label text at the spinner's selected index, not the index; a
            // null action is skipped.
            vm.Action?.Invoke(displayType.Labels[itemSelectedEventArgs.ViewHolder.SSpinner.SelectedItemPosition]);

            // While a logout is under way the action still runs, but the chosen index is not
            // written back to the display type.
            if (!ChatApp.Instance.AccountManager.LogoutStarted)
            {
                displayType.SelectedIndex = itemSelectedEventArgs.ViewHolder.SSpinner.SelectedItemPosition;
            }
        }

        /// <summary>
        /// Rebinding applies theme colours and texts only; it does not change which item a holder's
        /// switch or spinner listener acts on.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var settingsItem = settingsVm.SettingsItems[position];

            if (viewHolder is SettingsViewHolder settingsViewHolder)
            {
                // Titles are always shown bold and in capitals, coloured from the theme current at
                // bind time.
                settingsViewHolder.TvTitle.SetAllCaps(true);
                settingsViewHolder.TvTitle.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                settingsViewHolder.TvTitle.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(settingsViewHolder.ItemView.Context).CurrentTheme.TextColor));
                settingsViewHolder.TvDescription.SetTextColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(settingsViewHolder.ItemView.Context).CurrentTheme.TextColor));
                settingsViewHolder.FlSeparator.SetBackgroundColor(ThemeHelper.GetColor(ApplicationUtilities.GetInstance(settingsViewHolder.ItemView.Context).CurrentTheme.NavigationForegroundColor));
                settingsViewHolder.TvTitle.Text = settingsItem.Title;
                settingsViewHolder.TvDescription.Text = settingsItem.Description;
            }
            // The caption comes from the item's ButtonDisplayType, so a button holder bound to an
            // item of another display type would fail this cast.
            if (viewHolder is SettingsButtonViewHolder SButtonViewHolder)
            {
                SButtonViewHolder.TvButton.Text = ((ButtonDisplayType)settingsItem.DisplayType).Caption;
            }
        }

        /// <summary>
        /// Screens are opened through the adapter's context; the theme dialog needs that context to
        /// be an AppCompatActivity for its fragment manager.
        /// </summary>
        private void ChooseButtonAction(SettingsItemType type)
        {
            switch (type)
            {
                case SettingsItemType.SelectTheme:
                    var themeDialog = new ThemeDialog();
                    themeDialog.Show(((AppCompatActivity)context).SupportFragmentManager, "themeSelector");
                    break;
                case SettingsItemType.ChangeMasterPassword:
                    var resetMasterPasswordIntent = new Intent(context, typeof(ResetMasterPasswordActivity));
                    context.StartActivity(resetMasterPasswordIntent);
                    break;
                case SettingsItemType.ChangeForgotPasswordQuestion:
                    var resetSecurityQuestionIntent = new Intent(context, typeof(ResetSecurityQuestionActivity));
                    context.StartActivity(resetSecurityQuestionIntent);
                    break;
                case SettingsItemType.ChangeEmail:
                    var changeEmailIntent = new Intent(context, typeof(ChangeEmailActivity));
                    context.StartActivity(changeEmailIntent);
                    break;
                case SettingsItemType.ChangePhoneNumber:
                    var changePhoneNumberIntent = new Intent(context, typeof(ChangePhoneNumberActivity));
                    context.StartActivity(changePhoneNumberIntent);
                    break;
                // These two item types have no action on click.
                case SettingsItemType.ConfirmPhone:
                case SettingsItemType.AddNewPhone:
                    break;
            }
        }

        /// <summary>
        /// The row count always follows the current length of the view model's item array.
        /// </summary>
        public override int ItemCount => settingsVm.SettingsItems.Length;
    }

    /// <summary>
    /// Finds the title, description and separator views shared by all three row layouts.
    /// </summary>
    public class SettingsViewHolder : RecyclerView.ViewHolder
    {
        public TextView TvTitle;
        public TextView TvDescription;
        public FrameLayout FlSeparator;

        public SettingsViewHolder(View itemView) : base(itemView)
        {
            TvTitle = itemView.FindViewById<TextView>(Resource.Id.tv_title);
            TvDescription = itemView.FindViewById<TextView>(Resource.Id.tv_description);
            FlSeparator = itemView.FindViewById<FrameLayout>(Resource.Id.fl_separator);
        }
    }

    public class SettingsButtonViewHolder : SettingsViewHolder
    {
        public TextView TvButton;

        public SettingsButtonViewHolder(View itemView, System.Action<ClickedEventArgs> itemClicked) : base(itemView)
        {
            TvButton = itemView.FindViewById<TextView>(Resource.Id.bt_settings_item);
            // Applies the shared action-button style to the row's button; the 2.5 argument is
            // passed through unchanged.
            ApplicationUtilities.StyleActionButtonSettings(TvButton, 2.5);

            // Reads AdapterPosition when the click happens, so the position reflects the row this
            // holder shows at that time.
            TvButton.Click += (sender, args) =>
            {
                itemClicked(new ClickedEventArgs
                {
                    Position = AdapterPosition,
                });
            };
        }

        public class ClickedEventArgs : System.EventArgs
        {
            public int Position;
        }
    }

    /// <summary>
    /// Holds a spinner; its choices and listener are only set up once SetSelectionAndListeners is
    /// called.
    /// </summary>
    public class SettingsDropdownViewHolder : SettingsViewHolder
    {
        public Spinner SSpinner;
        private readonly System.Action<ItemSelectedEventArgs> itemSelected;
        public SettingsDropdownViewHolder(View itemView, System.Action<ItemSelectedEventArgs> itemSelected) : base(itemView)
        {
            SSpinner = itemView.FindViewById<Spinner>(Resource.Id.spinner);
            this.itemSelected = itemSelected;
        }
        /// <summary>
        /// Fills the spinner with the selector's labels, tints it with the theme action colour and
        /// selects the stored index before adding the listener.
        /// </summary>
        public void SetSelectionAndListeners(Context context, IChoiceSelector dropdownType)
        {
            SpinnerHelper.SpinnerChoices(context, SSpinner, dropdownType.Labels, (string s) => s,
                            ApplicationUtilities.GetInstance(context).CurrentTheme, true
                            );
            SpinnerHelper.ApplySpinnerColor(SSpinner, ThemeHelper.GetColor(ApplicationUtilities.GetInstance(context).CurrentTheme.ActionBackgroundColor));
            SSpinner.SetSelection(dropdownType.SelectedIndex);

            // Each call adds another handler, so a holder set up twice reports every selection
            // twice.
            SSpinner.ItemSelected += (sender, args) =>
            {
                itemSelected(new ItemSelectedEventArgs
                {
                    Position = AdapterPosition,
                    ViewHolder = this
                });
            };
        }

        public class ItemSelectedEventArgs : System.EventArgs
        {
            public int Position;
            public SettingsDropdownViewHolder ViewHolder;
        }
    }
}
