/*
 * Builds the rows of the settings screen. Each row carries a title, a description, a display type
 * and an action that the screen calls with the user's input. SettingsVM builds the rows once, on
 * the first read of SettingsItems, and keeps them until Refresh clears them. For a choice row, the
 * action gets the chosen label, finds its index in the row's own label array and stores the value
 * at the same index in a parallel value array. For a switch row, the action gets the new bool.
 * Button rows have no action, and the screen acts on the row's Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;

namespace CalraRen.Chat.UI.Settings
{
    public enum SettingsItemType
    {
        SelectTheme,
        ChangeMasterPassword,
        ChangeForgotPasswordQuestion,
        ChangeEmail,
        ChangePhoneNumber,
        ConfirmPhone,
        AddNewPhone,
        AutoLogout,
        ImageQuality,
        Sound
    }

    /// <summary>
    /// A row of choices; the action gets the chosen label.
    /// </summary>
    public interface IChoiceSelector
    {
        string[] Labels { get; }
        int SelectedIndex { get; set; }
    }

    /// <summary>
    /// Holds the choices for one row; SelectedIndex is an index into Labels.
    /// </summary>
    public class ChoiceSelector : IChoiceSelector
    {
        public ChoiceSelector(string[] labels, int selectedIndex)
        {
            Labels = labels;
            SelectedIndex = selectedIndex;
        }

        public string[] Labels { get; }
        public int SelectedIndex { get; set; }
    }

    /// <summary>
    /// A row with a switch; the action gets the new state.
    /// </summary>
    public class SwitchDisplayType
    {
        public SwitchDisplayType(bool state)
        {
            State = state;
        }

        public bool State { get; }
    }

    /// <summary>
    /// A row with a button; pressing it leads to the item's Type.
    /// </summary>
    public class ButtonDisplayType
    {
        public ButtonDisplayType(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }

    /// <summary>
    /// One row of the settings screen. DisplayType is an IChoiceSelector, SwitchDisplayType or
    /// ButtonDisplayType.
    /// </summary>
    public class SettingsItem
    {
        /// <summary>
        /// The action is null for button rows; for other rows it receives a label string or a bool,
        /// depending on the display type.
        /// </summary>
        public SettingsItem(string title, string description, SettingsItemType type, object displayType,
            Action<object> action)
        {
            Title = title;
            Description = description;
            Type = type;
            DisplayType = displayType;
            Action = action;
        }

        public string Title { get; }
        public string Description { get; }
        public SettingsItemType Type { get; }
        public object DisplayType { get; }
        public Action<object> Action { get; }
    }

    public interface ISettings
    {
        SettingsItem[] SettingsItems { get; }
    }

    /// <summary>
    /// The settings screen's rows: the theme, the auto-logout time and the image quality kept in the
    /// user's storage, the notification sound kept per account on the device, and the buttons to
    /// the screens that change the account (the master password only for accounts that have one).
    /// </summary>
    public class SettingsVM : ISettings
    {
        /// <summary>
        /// Index for index the same order as autoLogoutLabels, and the action depends on that; Zero
        /// is the Never choice.
        /// </summary>
        private static readonly TimeSpan[] AutoLogoutTimes =
            {TimeSpan.Zero, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromHours(1)};

        /// <summary>
        /// Must stay in the same order as qualityLabels, since the action and the selected index
        /// both map by position.
        /// </summary>
        private static readonly ImageQuality[] Qualities = {ImageQuality.Original, ImageQuality.Normal, ImageQuality.Medium};

        private readonly AccountManager accountManager;
        private readonly EnterpriseManager enterpriseManager;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly IStorage storage;
        private SettingsItem[] settingsItems;

        public SettingsVM(AccountManager accountManager, EnterpriseManager enterpriseManager,
            IGenericPlatform<IBiometrics, IKeyStore> platform, IStorage storage)
        {
            this.accountManager = accountManager;
            this.enterpriseManager = enterpriseManager;
            this.platform = platform;
            this.storage = storage;
        }

        /// <summary>
        /// Builds the rows lazily and caches them, so a value changed elsewhere shows only after
        /// Refresh.
        /// </summary>
        public SettingsItem[] SettingsItems => settingsItems ?? (settingsItems = CreateItems().ToArray());

        /// <summary>
        /// The rows are built again at the next read, after another screen changed the account.
        /// </summary>
        public void Refresh() => settingsItems = null;

        private IEnumerable<SettingsItem> CreateItems()
        {
            // Null when no account is signed in; it is still used as the key for the sound setting
            // and as the Email row's description.
            var email = accountManager.CurrentAccount?.Email;
            var common = ChatApp.Instance.CommonStorage;
            var change = "settings_change".Tr("Change");

            yield return new SettingsItem("settings_theme".Tr("Theme"), "settings_theme_desc".Tr("The colours and background of the app."),
                SettingsItemType.SelectTheme, new ButtonDisplayType("settings_select".Tr("Select")), null);

            // Looks up the stored tick count in the list; 3,000,000,000 ticks is five minutes and
            // gives index 2, while a value not in the list gives -1.
            var autoLogout = Array.IndexOf(AutoLogoutTimes, TimeSpan.FromTicks(storage.GetAutoLogoutDuration()));
            var autoLogoutLabels = new[]
            {
                "settings_never".Tr("Never"), "settings_1_min".Tr("1 minute"), "settings_5_min".Tr("5 minutes"),
                "settings_15_min".Tr("15 minutes"), "settings_1_hour".Tr("1 hour")
            };
            yield return new SettingsItem("settings_auto_logout".Tr("Auto Logout"),
                "settings_auto_logout_desc".Tr("Sign out when the app has been away this long."), SettingsItemType.AutoLogout,
                new ChoiceSelector(autoLogoutLabels, Math.Max(0, autoLogout)),
                label => storage.SetAutoLogoutDuration(AutoLogoutTimes[Array.IndexOf(autoLogoutLabels, label)].Ticks));

            var qualityLabels = new[] {"settings_original".Tr("Original"), "settings_normal".Tr("Normal"), "settings_medium".Tr("Medium")};
            yield return new SettingsItem("settings_image_quality".Tr("Image Quality"),
                "settings_image_quality_desc".Tr("The quality of the pictures you send."), SettingsItemType.ImageQuality,
                new ChoiceSelector(qualityLabels, Array.IndexOf(Qualities, storage.GetImageQuality())),
                label => storage.SetImageQuality(Qualities[Array.IndexOf(qualityLabels, label)]));

            yield return new SettingsItem("settings_sound".Tr("Sound"), "settings_sound_desc".Tr("Play a sound for new messages."),
                SettingsItemType.Sound, new SwitchDisplayType(common.IsSoundOn(email)), on => common.SetSoundOn(email, (bool) on));

            // Compared with true so that the row also shows when there is no current account, not
            // only for accounts that are not SSO users.
            if (accountManager.CurrentAccount?.IsSsoUser != true)
            {
                yield return new SettingsItem("Reset_Master_Password".Tr("Master Password"),
                    "settings_master_password_desc".Tr("The password that protects your account."), SettingsItemType.ChangeMasterPassword,
                    new ButtonDisplayType(change), null);
            }
            yield return new SettingsItem("NewSecurityQuestion.label".Tr("Security Question"),
                "settings_security_question_desc".Tr("It lets you reset a forgotten master password."),
                SettingsItemType.ChangeForgotPasswordQuestion, new ButtonDisplayType(change), null);
            // The row's description is the current email, or null when no account is signed in.
            yield return new SettingsItem("settings_email".Tr("Email"), email, SettingsItemType.ChangeEmail, new ButtonDisplayType(change), null);
            yield return new SettingsItem("ChatChangePhoneNumber".Tr("Phone Number"), accountManager.CurrentAccount?.Phone,
                SettingsItemType.ChangePhoneNumber, new ButtonDisplayType(change), null);
        }
    }
}
