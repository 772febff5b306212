/*
 * Application subclass that keeps a static reference to itself, records the main thread id and
 * starts cold-start telemetry on creation, registers a LifecycleHelper for activity callbacks, and
 * binds the transfer service.
 */
using System;
using Android.App;
using Android.Runtime;
using Chat.Core;
using Chat.Core.Helpers;
using Chat.Core.Helpers.Telemetry;
using Chat.Droid;
using Chat.Droid.Helpers;
using Android.OS;


namespace com.fentalor.taltazo.android.v3
{
    [Application(Debuggable = false)]
    public class HipaaApplication : Application
    {
        /// <summary>
        /// Either constructor sets this, so it is non-null once Android has created the application
        /// object.
        /// </summary>
        public static HipaaApplication Instance => _instance;
        private static HipaaApplication _instance;

        private LifecycleHelper _helper;


        public bool IsBound { get; set; }

        public DroidTransferServiceBinder Binder { get; set; }

        public HipaaApplication() { _instance = this; }

        public HipaaApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { _instance = this; }

        public override void OnCreate()
        {
            // This is captured in OnCreate, which runs on the main thread, before any other
            // startup work.
            DebugEx.MainThreadId = System.Environment.CurrentManagedThreadId;

            CTQ.Start(CTQ.Scenarios.ColdStart, true);

            _helper = new LifecycleHelper();
            RegisterActivityLifecycleCallbacks(_helper);

            // The chat's uploads and downloads run in the transfer service, reached through Binder once bound.
            BindService(new Android.Content.Intent(this, typeof(DroidTransferService)), new DroidTransferServiceConnection(this), Android.Content.Bind.AutoCreate);
        }
    }
}
