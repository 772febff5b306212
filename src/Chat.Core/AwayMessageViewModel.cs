/*
 * Holds the away message settings and edits them for the screen. Start loads the saved settings
 * and the escalation contacts from the server, and the save command posts them back. Every
 * property setter goes through Change, which raises the notifications and sets HasBeenModified.
 * Start clears that flag after loading so that only user edits count.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;
using Chat.Core.Client;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace Chat.Core
{
    /// <summary>
    /// The away message and when it applies: from StartDate to EndDate, or Daily between their
    /// times of day; urgent messages can escalate to a contact. Any change marks it modified.
    /// </summary>
    public class AwayMessageViewModel : BaseViewModel
    {
        bool _isAwayEnabled;
        string _awayMessageText;
        DateTime _startDate;
        DateTime _endDate;
        bool _daily;
        bool _isEscalationEnabled;
        Contact _escalationContact;

        public AwayMessageViewModel()
        {
            // Defaults start at the next full hour and end a day later; at 14:35 that is today
            // 15:00 to tomorrow 15:00, and at 23:10 AddHours(24) gives midnight of the next day.
            _startDate = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
            _endDate = _startDate.AddDays(1);
            // Picking a contact goes through the EscalationContact setter, so a different choice
            // marks the settings modified.
            SelectEscalationContactCommand = new MvxCommand<Contact>(contact => EscalationContact = contact);
            ShowInvalidPresenceSettingsCommand = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("The away message has to end after it starts.", "Away message"));
            // The parameter is taken but not read, and the request is the same whether or not the
            // user is leaving; with no escalation contact the id is sent as 0.
            SavePresenceSettingsCommand = new MvxCommand<bool>(async navigatingAway => await Call(() => ApiClient.Post("saveAway", new
            {
                enabled = IsAwayEnabled, text = AwayMessageText, daily = Daily, start = StartDate, end = EndDate,
                escalate = IsEscalationEnabled, escalationUserId = EscalationContact?.UserId ?? 0,
            }), "Away message"));
        }

        /// <summary>Shows the away message the server keeps (once saved) and the contacts to escalate to.</summary>
        public override async void Start()
        {
            base.Start();
            JObject away = null;
            // A false result from Call leaves the screen with its defaults and no escalation
            // contacts.
            if (!await Call(async () => away = await ApiClient.Post("away"), "Away message"))
                return;
            // Escalation contacts are filled before the saved settings are read, so the saved
            // escalation id can be matched against them below.
            foreach (var contact in away["contacts"])
                EscalationContacts.Add(new Contact { UserId = (int)contact["userId"], Name = (string)contact["name"], IsRegisteredUser = true });
            // Saved values are applied only when the server's start value is a date; otherwise the
            // constructor's defaults stay.
            if (away["start"].Type == JTokenType.Date)
            {
                IsAwayEnabled = (bool)away["enabled"];
                AwayMessageText = (string)away["text"];
                Daily = (bool)away["daily"];
                StartDate = (DateTime)away["start"];
                EndDate = (DateTime)away["end"];
                IsEscalationEnabled = (bool)away["escalate"];
                // Null when the saved id is not among the returned contacts, including the id 0
                // sent when no contact was chosen.
                EscalationContact = EscalationContacts.FirstOrDefault(c => c.UserId == (int)away["escalationUserId"]);
                // The assignments above went through Change and set the flag, so it is reset to
                // show the loaded state as unchanged.
                HasBeenModified = false;
            }
        }

        public bool IsAwayEnabled { get => _isAwayEnabled; set => Change(ref _isAwayEnabled, value); }
        public string AwayMessageText { get => _awayMessageText; set => Change(ref _awayMessageText, value); }

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                // The text properties are raised only on a real change, because Change returns
                // false when the value is equal.
                if (Change(ref _startDate, value))
                {
                    RaisePropertyChanged(nameof(StartDateText));
                    RaisePropertyChanged(nameof(StartTimeText));
                }
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (Change(ref _endDate, value))
                {
                    RaisePropertyChanged(nameof(EndDateText));
                    RaisePropertyChanged(nameof(EndTimeText));
                }
            }
        }

        public bool Daily
        {
            get => _daily;
            set
            {
                // The time frame label follows Daily, so it is raised with it.
                if (Change(ref _daily, value))
                    RaisePropertyChanged(nameof(TimeframeText));
            }
        }

        /// <summary>The entry of the time frame choices: "Daily" or "Date range".</summary>
        public string TimeframeText => Daily ? "Daily" : "Date range";

        /// <summary>
        /// The date and time texts use the current culture's short date ("d") and short time ("t")
        /// patterns.
        /// </summary>
        public string StartDateText => StartDate.ToString("d", CultureInfo.CurrentCulture);
        public string StartTimeText => StartDate.ToString("t", CultureInfo.CurrentCulture);
        public string EndDateText => EndDate.ToString("d", CultureInfo.CurrentCulture);
        public string EndTimeText => EndDate.ToString("t", CultureInfo.CurrentCulture);

        public bool IsEscalationEnabled { get => _isEscalationEnabled; set => Change(ref _isEscalationEnabled, value); }

        /// <summary>The contacts urgent messages can escalate to.</summary>
        public ObservableCollection<Contact> EscalationContacts { get; } = new ObservableCollection<Contact>();

        public Contact EscalationContact
        {
            get => _escalationContact;
            set
            {
                if (Change(ref _escalationContact, value))
                    RaisePropertyChanged(nameof(EscalationContactName));
            }
        }

        public string EscalationContactName => EscalationContact?.Name;

        /// <summary>
        /// Becomes true on the first changed value and is cleared by this class only after loading
        /// in Start.
        /// </summary>
        public bool HasBeenModified { get; private set; }

        /// <summary>One that ends before it starts, or a daily one that ends at the time it starts.</summary>
        public bool HasInvalidSettings => Daily ? EndDate.TimeOfDay == StartDate.TimeOfDay : EndDate <= StartDate;

        /// <summary>Takes the contact to escalate to.</summary>
        public IMvxCommand SelectEscalationContactCommand { get; }

        public IMvxCommand ShowInvalidPresenceSettingsCommand { get; }
        public IMvxCommand SavePresenceSettingsCommand { get; }

        /// <summary>
        /// Goes through the Daily setter, so switching the time frame marks the settings modified.
        /// </summary>
        public void InitDaily()
        {
            Daily = true;
        }

        public void InitDuration()
        {
            Daily = false;
        }

        /// <summary>
        /// CallerMemberName fills in the property whose setter called, such as StartDate, which
        /// SetProperty then announces. Equal values, compared with object.Equals, change nothing
        /// and leave the modified flag alone.
        /// </summary>
        bool Change<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            SetProperty(ref field, value, propertyName);
            HasBeenModified = true;
            return true;
        }
    }
}
