using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;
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

        /// <summary>
        /// Runs work that asks the server with the screen busy; a failure shows its message under
        /// the title. False when it failed.
        /// </summary>
        protected async Task<bool> Call(Func<Task> work, string title)
        {
            Busy = true;
            try
            {
                await work();
                return true;
            }
            catch (Exception e)
            {
                Mvx.TaggedTrace("[VM]", "{0} failed: {1}", title, e);
                Mvx.Resolve<IDialogService>().Show(e.Message, title);
                return false;
            }
            finally
            {
                Busy = false;
            }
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
