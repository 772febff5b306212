// Stand-in for Plugin.CurrentActivity (CrossCurrentActivity.Current.Activity): holds the activity the app or the host sets as current.
using System;
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> implementation =
            new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => implementation.Value;
    }

    /// <summary>
    /// Like the plugin, it keeps only a weak reference, so a finished activity that nothing else holds
    /// can be collected.
    /// </summary>
    public class CurrentActivityImplementation : ICurrentActivity
    {
        private WeakReference<Activity> activity;

        public Activity Activity
        {
            get
            {
                Activity current = null;
                activity?.TryGetTarget(out current);
                return current;
            }
            set
            {
                activity = value == null ? null : new WeakReference<Activity>(value);
            }
        }
    }
}
