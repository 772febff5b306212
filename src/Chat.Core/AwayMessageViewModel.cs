using System;
using System.Runtime.CompilerServices;
using Chat.Core.Interfaces;
using Chat.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core
{
    /// <summary>
    /// The away message and when it applies: from StartDate to EndDate, or Daily between their
    /// times of day. Any change marks it modified.
    /// </summary>
    public class AwayMessageViewModel : BaseViewModel
    {
        DateTime _startDate;
        DateTime _endDate;
        bool _daily;

        public AwayMessageViewModel()
        {
            _startDate = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
            _endDate = _startDate.AddDays(1);
            ShowInvalidPresenceSettingsCommand = new MvxCommand(() =>
                Mvx.Resolve<IDialogService>().Show("The away message has to end after it starts.", "Away message"));
            SavePresenceSettingsCommand = new MvxCommand<bool>(navigatingAway => throw new NotImplementedException());
        }

        public DateTime StartDate { get => _startDate; set => Change(ref _startDate, value); }
        public DateTime EndDate { get => _endDate; set => Change(ref _endDate, value); }
        public bool Daily { get => _daily; set => Change(ref _daily, value); }

        public bool HasBeenModified { get; private set; }

        /// <summary>One that ends before it starts, or a daily one that ends at the time it starts.</summary>
        public bool HasInvalidSettings => Daily ? EndDate.TimeOfDay == StartDate.TimeOfDay : EndDate <= StartDate;

        public IMvxCommand ShowInvalidPresenceSettingsCommand { get; }
        public IMvxCommand SavePresenceSettingsCommand { get; }

        public void InitDaily()
        {
            Daily = true;
        }

        public void InitDuration()
        {
            Daily = false;
        }

        void Change<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            SetProperty(ref field, value, propertyName);
            HasBeenModified = true;
        }
    }
}
