// Part of the Android host stand-in: support fragments (Fragment, FragmentManager, transactions, DialogFragment, FragmentActivity).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;
    using ViewGroup = Android.Views.ViewGroup;

    /// <summary>
    /// Imitates support-library fragments with a step-by-step state ladder. The FragmentActivity
    /// lifecycle overrides call FragmentManager.MoveAll, which moves each added fragment up or down
    /// one FragmentState at a time through MoveTo, running the matching callbacks and then the
    /// fragment's child manager. Transactions record ops and run later on the main looper, or at
    /// once with CommitNow, and a back-stack pop replays a transaction's ops in reverse. Every
    /// lifecycle callback here gets a null Bundle, so no saved state is ever restored, unlike in
    /// the library.
    /// </summary>
    internal enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4,
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager childFragmentManager;
        internal FragmentState State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal ViewGroup Container;
        internal bool Added;

        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public FragmentActivity Activity => Manager?.HostActivity;

        public Context Context => Activity;

        public Android.Content.Res.Resources Resources => Activity?.Resources;

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public int Id => ContainerId;

        public View View { get; private set; }

        public FragmentManager FragmentManager => Manager;

        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(this);

        public Fragment ParentFragment => Manager?.ParentFragment;

        public bool IsAdded => Added && Manager != null;

        public bool IsHidden { get; internal set; }

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsShown;

        public bool IsResumed => State == FragmentState.Resumed;

        public bool IsDetached { get; internal set; }

        public bool IsRemoving { get; internal set; }

        /// <summary>
        /// This stub always returns false, while the library returns true for a fragment inflated
        /// from a layout fragment tag.
        /// </summary>
        public bool IsInLayout => false;

        /// <summary>
        /// This stub always returns false, unlike the library, which reports true once the host has
        /// saved its state.
        /// </summary>
        public bool IsStateSaved => false;

        public bool HasOptionsMenu { get; set; }

        public bool IsMenuVisible { get; private set; } = true;

        public bool RetainInstance { get; set; }

        public bool UserVisibleHint { get; set; } = true;

        public bool AllowEnterTransitionOverlap { get; set; } = true;

        public bool AllowReturnTransitionOverlap { get; set; } = true;

        public Fragment TargetFragment { get; private set; }

        public int TargetRequestCode { get; private set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            HasOptionsMenu = hasMenu;
            if (IsAdded)
            {
                Activity?.InvalidateOptionsMenu();
            }
        }

        public virtual void SetMenuVisibility(bool menuVisible) => IsMenuVisible = menuVisible;

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");

        public Context RequireContext() => RequireActivity();

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivity(Intent intent, Bundle options) => Activity.StartActivity(intent, options);

        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityFromFragment(this, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidHost.Current.RequestPermissionsForFragment(this, permissions, requestCode);

        /// <summary>
        /// This stub always returns false, while the library asks the host activity whether a
        /// rationale should be shown.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>
        /// The body is empty in this stub, while the library makes the fragment the view's
        /// context-menu listener, so OnCreateContextMenu is never reached this way here.
        /// </summary>
        public void RegisterForContextMenu(View view)
        {
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnAttach(Android.App.Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual LayoutInflater OnGetLayoutInflater(Bundle savedInstanceState) => LayoutInflater.From(Activity);

        internal virtual void PerformCreateView(LayoutInflater inflater)
        {
            View = OnCreateView(inflater, Container, null);
            if (View != null)
            {
                if (Container != null && View.Parent == null)
                {
                    Container.AddView(View);
                }
                if (IsHidden)
                {
                    View.Visibility = ViewStates.Gone;
                }
                OnViewCreated(View, null);
            }
        }

        internal void PerformDestroyView()
        {
            OnDestroyView();
            if (View != null)
            {
                (View.Parent as ViewGroup)?.RemoveView(View);
            }
            View = null;
        }

        internal void DispatchChildren(FragmentState state) => childFragmentManager?.MoveAll(state);

        public override string ToString() => GetType().Name + "{" + Tag + "}";
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> active = new List<Fragment>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        private readonly List<IOnBackStackChangedListener> backStackListeners = new List<IOnBackStackChangedListener>();
        private bool executing;

        internal FragmentManager(FragmentActivity activity)
        {
            HostActivityValue = activity;
        }

        internal FragmentManager(Fragment parent)
        {
            ParentFragment = parent;
        }

        private FragmentActivity HostActivityValue { get; }

        internal Fragment ParentFragment { get; }

        internal FragmentActivity HostActivity => HostActivityValue ?? ParentFragment?.Activity;

        /// <summary>The state fragments follow: the activity's, or the parent fragment's.</summary>
        internal FragmentState HostState { get; set; }

        /// <summary>The added fragments, in order.</summary>
        public List<Fragment> Fragments => active.Where(f => f.Added).ToList();

        public int BackStackEntryCount => backStack.Count;

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// This stub always returns false, so no call on this manager fails after state is saved,
        /// unlike in the library.
        /// </summary>
        public bool IsStateSaved => false;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => active.LastOrDefault(f => f.Added && f.Tag == tag) ?? active.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => active.LastOrDefault(f => f.Added && f.ContainerId == id);

        /// <summary>Keeps a reference to the fragment in the bundle, as its place among the manager's fragments.</summary>
        public void PutFragment(Bundle bundle, string key, Fragment fragment)
        {
            var index = active.IndexOf(fragment);
            if (index < 0)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
            }
            bundle.PutInt(key, index);
        }

        public void AddOnBackStackChangedListener(IOnBackStackChangedListener listener) => backStackListeners.Add(listener);

        public void RemoveOnBackStackChangedListener(IOnBackStackChangedListener listener) => backStackListeners.Remove(listener);

        public void PopBackStack() => Looper.MainLooper.Post(() => PopBackStackImmediate());

        public void PopBackStack(string name, int flags) => Looper.MainLooper.Post(() => PopBackStackImmediate(name, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
            {
                return false;
            }
            var t = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            t.Reverse();
            foreach (var l in backStackListeners.ToArray())
            {
                l.OnBackStackChanged();
            }
            return true;
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            var index = name == null ? backStack.Count - 1 : backStack.FindLastIndex(t => t.Name == name);
            if (index < 0)
            {
                return false;
            }
            if ((flags & PopBackStackInclusive) == 0)
            {
                index++;
            }
            var popped = false;
            while (backStack.Count > index)
            {
                PopBackStackImmediate();
                popped = true;
            }
            return popped;
        }

        public const int PopBackStackInclusive = 1;

        public bool ExecutePendingTransactions()
        {
            if (executing)
            {
                return false;
            }
            var any = false;
            executing = true;
            try
            {
                while (pending.Count > 0)
                {
                    var t = pending[0];
                    pending.RemoveAt(0);
                    t.Run();
                    any = true;
                }
            }
            finally
            {
                executing = false;
            }
            return any;
        }

        internal void Enqueue(FragmentTransaction t)
        {
            pending.Add(t);
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        internal void AddToBackStack(FragmentTransaction t)
        {
            backStack.Add(t);
            foreach (var l in backStackListeners.ToArray())
            {
                l.OnBackStackChanged();
            }
        }

        internal void AddFragment(Fragment f, int containerId, string tag)
        {
            f.Manager = this;
            f.ContainerId = containerId;
            if (f is DialogFragment df && containerId != 0)
            {
                // As on a phone, a dialog fragment added into a view is shown there, not as a dialog.
                df.ShowsDialog = false;
            }
            if (tag != null)
            {
                f.Tag = tag;
            }
            f.Added = true;
            f.IsRemoving = false;
            if (!active.Contains(f))
            {
                active.Add(f);
            }
            if (HostActivity != null && f.HasOptionsMenu)
            {
                HostActivity.InvalidateOptionsMenu();
            }
            MoveTo(f, HostState);
        }

        internal void RemoveFragment(Fragment f)
        {
            if (!active.Contains(f))
            {
                return;
            }
            f.IsRemoving = true;
            MoveTo(f, FragmentState.Initializing);
            f.Added = false;
            active.Remove(f);
            f.Manager = null;
        }

        internal void SetHidden(Fragment f, bool hidden)
        {
            if (f.IsHidden == hidden)
            {
                return;
            }
            f.IsHidden = hidden;
            if (f.View != null)
            {
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            f.OnHiddenChanged(hidden);
        }

        internal ViewGroup FindContainer(int id)
        {
            if (id == 0)
            {
                return null;
            }
            if (ParentFragment != null)
            {
                return ParentFragment.View?.FindViewById(id) as ViewGroup;
            }
            return HostActivity?.FindViewById(id) as ViewGroup;
        }

        internal void MoveAll(FragmentState state)
        {
            HostState = state;
            ExecutePendingTransactions();
            foreach (var f in active.ToArray())
            {
                if (f.Added)
                {
                    MoveTo(f, state);
                }
            }
            if (state == FragmentState.Initializing)
            {
                IsDestroyed = true;
            }
        }

        internal void MoveTo(Fragment f, FragmentState target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentState.Initializing:
                        f.OnAttach((Context)HostActivity);
                        f.OnAttach((Android.App.Activity)HostActivity);
                        f.OnCreate(null);
                        f.State = FragmentState.Created;
                        f.DispatchChildren(FragmentState.Created);
                        break;
                    case FragmentState.Created:
                        f.Container = FindContainer(f.ContainerId);
                        if (f.ContainerId != 0 && f.Container == null)
                        {
                            throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " for fragment " + f);
                        }
                        f.PerformCreateView(f.OnGetLayoutInflater(null));
                        f.OnActivityCreated(null);
                        f.OnViewStateRestored(null);
                        f.State = FragmentState.ActivityCreated;
                        f.DispatchChildren(FragmentState.ActivityCreated);
                        break;
                    case FragmentState.ActivityCreated:
                        f.OnStart();
                        f.State = FragmentState.Started;
                        f.DispatchChildren(FragmentState.Started);
                        break;
                    case FragmentState.Started:
                        f.OnResume();
                        f.State = FragmentState.Resumed;
                        f.DispatchChildren(FragmentState.Resumed);
                        break;
                    default:
                        return;
                }
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case FragmentState.Resumed:
                        f.DispatchChildren(FragmentState.Started);
                        f.OnPause();
                        f.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        f.DispatchChildren(FragmentState.ActivityCreated);
                        f.OnStop();
                        f.State = FragmentState.ActivityCreated;
                        break;
                    case FragmentState.ActivityCreated:
                        f.DispatchChildren(FragmentState.Created);
                        f.PerformDestroyView();
                        f.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        f.DispatchChildren(FragmentState.Initializing);
                        f.OnDestroy();
                        f.OnDetach();
                        f.State = FragmentState.Initializing;
                        break;
                }
            }
        }

        internal void DispatchSaveInstanceState(Bundle outState)
        {
            foreach (var f in Fragments)
            {
                f.OnSaveInstanceState(outState);
            }
        }

        internal IEnumerable<Fragment> MenuFragments() => Fragments.Where(f => !f.IsHidden && f.HasOptionsMenu && f.IsMenuVisible);

        public interface IOnBackStackChangedListener : IJavaObject
        {
            void OnBackStackChanged();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private enum Cmd
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show,
            Detach,
            Attach,
        }

        private sealed class Op
        {
            public Cmd Cmd;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
            public List<Fragment> Removed = new List<Fragment>();
        }

        private readonly FragmentManager manager;
        private readonly List<Op> ops = new List<Op>();
        private bool committed;
        private bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal string Name { get; private set; }

        private FragmentTransaction AddOp(Cmd cmd, Fragment f, int containerId = 0, string tag = null)
        {
            ops.Add(new Op { Cmd = cmd, Fragment = f, ContainerId = containerId, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => AddOp(Cmd.Add, fragment, 0, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => AddOp(Cmd.Add, fragment, containerViewId);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => AddOp(Cmd.Add, fragment, containerViewId, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => AddOp(Cmd.Replace, fragment, containerViewId);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => AddOp(Cmd.Replace, fragment, containerViewId, tag);
        public FragmentTransaction Remove(Fragment fragment) => AddOp(Cmd.Remove, fragment);
        public FragmentTransaction Hide(Fragment fragment) => AddOp(Cmd.Hide, fragment);
        public FragmentTransaction Show(Fragment fragment) => AddOp(Cmd.Show, fragment);
        public FragmentTransaction Detach(Fragment fragment) => AddOp(Cmd.Detach, fragment);
        public FragmentTransaction Attach(Fragment fragment) => AddOp(Cmd.Attach, fragment);

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// This call and the next three are ignored in this stub: nothing is recorded, so no custom
        /// animation, transition or reordering is ever applied, while the library applies them.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;
        /// <summary>
        /// This does nothing in this stub, while the library marks the transaction so that a later
        /// AddToBackStack throws IllegalStateException.
        /// </summary>
        public FragmentTransaction DisallowAddToBackStack() => this;
        public bool IsEmpty => ops.Count == 0;

        public int Commit()
        {
            CheckCommit();
            manager.Enqueue(this);
            return addToBackStack ? manager.BackStackEntryCount : -1;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            CheckCommit();
            Run();
        }

        public void CommitNowAllowingStateLoss() => CommitNow();

        private void CheckCommit()
        {
            if (committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }
            committed = true;
        }

        internal void Run()
        {
            foreach (var op in ops)
            {
                switch (op.Cmd)
                {
                    case Cmd.Add:
                        manager.AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case Cmd.Replace:
                        foreach (var old in manager.Fragments.Where(x => x.ContainerId == op.ContainerId && x != op.Fragment).ToList())
                        {
                            op.Removed.Add(old);
                            manager.RemoveFragment(old);
                        }
                        manager.AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case Cmd.Remove:
                    // In this stub, Detach removes the fragment exactly as Remove does: the
                    // fragment runs down through OnDestroy and OnDetach and its manager is
                    // cleared. The library keeps a detached fragment in its manager and destroys
                    // only its view.
                    case Cmd.Detach:
                        manager.RemoveFragment(op.Fragment);
                        op.Fragment.IsDetached = op.Cmd == Cmd.Detach;
                        break;
                    case Cmd.Attach:
                        op.Fragment.IsDetached = false;
                        manager.AddFragment(op.Fragment, op.Fragment.ContainerId, null);
                        break;
                    case Cmd.Hide:
                        manager.SetHidden(op.Fragment, true);
                        break;
                    case Cmd.Show:
                        manager.SetHidden(op.Fragment, false);
                        break;
                }
            }
            if (addToBackStack)
            {
                manager.AddToBackStack(this);
            }
        }

        internal void Reverse()
        {
            for (var i = ops.Count - 1; i >= 0; i--)
            {
                var op = ops[i];
                switch (op.Cmd)
                {
                    case Cmd.Add:
                        manager.RemoveFragment(op.Fragment);
                        break;
                    case Cmd.Replace:
                        manager.RemoveFragment(op.Fragment);
                        foreach (var old in op.Removed)
                        {
                            manager.AddFragment(old, op.ContainerId, null);
                        }
                        break;
                    case Cmd.Remove:
                    case Cmd.Detach:
                        manager.AddFragment(op.Fragment, op.Fragment.ContainerId, null);
                        break;
                    case Cmd.Attach:
                        manager.RemoveFragment(op.Fragment);
                        break;
                    case Cmd.Hide:
                        manager.SetHidden(op.Fragment, false);
                        break;
                    case Cmd.Show:
                        manager.SetHidden(op.Fragment, true);
                        break;
                }
            }
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        private bool dismissed;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public int Theme { get; private set; }

        /// <summary>
        /// This stub ignores the style argument and keeps only the theme, while the library also
        /// applies the style, such as no title or no frame.
        /// </summary>
        public void SetStyle(int style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            return transaction.Add(this, tag).Commit();
        }

        public void ShowNow(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).CommitNow();
        }

        public virtual void Dismiss() => DismissInternal();

        public virtual void DismissAllowingStateLoss() => DismissInternal();

        private void DismissInternal()
        {
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            Dialog?.Dismiss();
            if (Manager != null)
            {
                Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!dismissed)
            {
                DismissInternal();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public override LayoutInflater OnGetLayoutInflater(Bundle savedInstanceState)
        {
            if (!ShowsDialog)
            {
                return base.OnGetLayoutInflater(savedInstanceState);
            }
            Dialog = OnCreateDialog(savedInstanceState);
            return LayoutInflater.From(Dialog?.Context ?? Activity);
        }

        internal override void PerformCreateView(LayoutInflater inflater)
        {
            base.PerformCreateView(inflater);
            if (Dialog != null)
            {
                if (View != null && View.Parent == null)
                {
                    Dialog.SetContentView(View);
                }
                Dialog.SetCancelable(Cancelable);
                Dialog.SetOnDismissListener(this);
                Dialog.SetOnCancelListener(this);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog != null)
            {
                dismissed = true;
                Dialog.SetOnDismissListener(null);
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager supportFragmentManager;
        private readonly Dictionary<int, Fragment> resultFragments = new Dictionary<int, Fragment>();
        private int nextResultIndex = 1;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);

        public virtual void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.MoveAll(FragmentState.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.MoveAll(FragmentState.ActivityCreated);
            SupportFragmentManager.MoveAll(FragmentState.Started);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            SupportFragmentManager.MoveAll(FragmentState.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.MoveAll(FragmentState.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.MoveAll(FragmentState.ActivityCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.MoveAll(FragmentState.Initializing);
            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.DispatchSaveInstanceState(outState);
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.PopBackStackImmediate())
            {
                return;
            }
            base.OnBackPressed();
        }

        public virtual void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            if (requestCode < 0)
            {
                StartActivity(intent);
                return;
            }
            var index = nextResultIndex++;
            resultFragments[index] = fragment;
            // This stub silently masks a request code that needs more than 16 bits, while the
            // library throws IllegalArgumentException for it.
            StartActivityForResult(intent, ((index & 0xffff) << 16) + (requestCode & 0xffff));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            var index = requestCode >> 16;
            if (index != 0 && resultFragments.TryGetValue(index, out var fragment))
            {
                resultFragments.Remove(index);
                fragment.OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        internal IEnumerable<Fragment> AllMenuFragments()
        {
            foreach (var f in SupportFragmentManager.MenuFragments())
            {
                yield return f;
                foreach (var c in f.ChildFragmentManager.MenuFragments())
                {
                    yield return c;
                }
            }
        }
    }
}
