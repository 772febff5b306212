using System;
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
        AddNewPhone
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

    public class SettingsVM : ISettings
    {
        private readonly AccountManager accountManager;
        private readonly EnterpriseManager enterpriseManager;
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly IStorage storage;

        public SettingsVM(AccountManager accountManager, EnterpriseManager enterpriseManager,
            IGenericPlatform<IBiometrics, IKeyStore> platform, IStorage storage)
        {
            this.accountManager = accountManager;
            this.enterpriseManager = enterpriseManager;
            this.platform = platform;
            this.storage = storage;
        }

        public SettingsItem[] SettingsItems => throw new NotImplementedException();
    }
}
