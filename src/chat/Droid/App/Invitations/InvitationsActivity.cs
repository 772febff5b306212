/*
 * Shows chat invitations as tabs. OnCreate inflates the layout, sets the toolbar title and binds a
 * TabsPagerAdapter, keyed by this activity's full type name, to a ViewPager whose tabs a TabLayout
 * mirrors. OnStart subscribes to the messenger's theme-update stream so the tabs are restyled on
 * the UI thread. OnStop clears that subscription, so each start opens exactly one subscription and
 * each stop closes it.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using chat.Droid.App.Common.Extensions;
using chat.Droid.App.Main.Adapters;
using chat.Droid.Framework;
using Android.Support.Design.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Utils;
using Plugin.CurrentActivity;
using Android.Support.V4.View;

namespace chat.Droid.App.Invitations {
    [Activity(Label = "InvitationsActivity", Theme = "@style/DraneNexTheme")]
    public class InvitationsActivity : EvdavanBaseActivity {
        ViewPager vpContent;

        TabLayout tlContent;
        TabsPagerAdapter mContentAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the base OnCreate has already begun finishing the activity, returning here
            // skips all view setup, which leaves tlContent null; OnStart's own IsFinishing check
            // keeps it from touching that field.
            if (IsFinishing)
            {
                return;
            }

            SetContentView(Resource.Layout.InvitationsActivity);
            this.SetupToolbar(TranslationExtensions.Tr("ChatInvitations"), -1);

            mContentAdapter = new TabsPagerAdapter(SupportFragmentManager, typeof(InvitationsActivity).FullName);

            tlContent = FindViewById<TabLayout>(Resource.Id.tlContent);
            vpContent = FindViewById<ViewPager>(Resource.Id.vpContent);

            vpContent.Adapter = mContentAdapter;

            // Runs after the adapter is assigned so the tab layout can build one tab per adapter
            // page.
            tlContent.SetupWithViewPager(vpContent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (IsFinishing) return;

            // SynchronizationContext.Current is captured in OnStart, on the UI thread, so
            // ApplyTabTheme runs where views may be touched.
            CalraRen.Chat.ChatApp.Instance.Messenger.WhenThemeUpdated
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe((x) => {
                    tlContent.ApplyTabTheme();
                }).AddToDisposable(this.disposables);
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            // The toolbar's Up button reports the Home id and is handled like Back; the base call
            // still runs afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Clearing disposes the current subscriptions but keeps the composite usable, so a
            // later OnStart can subscribe again.
            this.disposables.Clear();
        }

        /// <summary>
        /// Holds the theme subscription between OnStart and OnStop.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
    }
}
