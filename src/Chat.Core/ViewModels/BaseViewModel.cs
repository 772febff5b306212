using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.ViewModels
{
    /// <summary>
    /// Base of the screens' view models: the screen tells it when it comes to the front and when it
    /// leaves, and binds its busy state and Back.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        bool _busy;
        IMvxCommand _navigateBack;

        public bool Busy
        {
            get => _busy;
            set => SetProperty(ref _busy, value);
        }

        /// <summary>Whether the screen offers video calls besides audio calls.</summary>
        public bool VideoCallEnabled { get; protected set; } = true;

        /// <summary>Closes the screen.</summary>
        public IMvxCommand NavigateBack => _navigateBack ?? (_navigateBack = new MvxCommand(() => Close(this)));

        /// <summary>The screen came to the front.</summary>
        public virtual void OnActivated()
        {
        }

        /// <summary>The screen left the front.</summary>
        public virtual void OnDeactivated()
        {
        }

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
