// Part of the Android host stand-in: platform fragments (Android.App.Fragment) and the preference screens built on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        internal ActivityState State = ActivityState.Initialized;
        internal int ContainerId;

        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public View View { get; private set; }

        public bool IsAdded => Activity != null;

        public bool IsResumed => State == ActivityState.Resumed;

        public Android.Content.Res.Resources Resources => Activity?.Resources;

        public virtual void OnAttach(Context context)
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

        internal void MoveTo(ActivityState target, ViewGroup container)
        {
            if (State == ActivityState.Initialized && target >= ActivityState.Created)
            {
                OnAttach(Activity);
                // Every lifecycle call here gets a null saved state, even when the activity is
                // recreated; the platform passes the saved bundle back in.
                OnCreate(null);
                View = OnCreateView(LayoutInflater.From(Activity), container, null);
                if (View != null)
                {
                    if (View.Parent == null)
                    {
                        container?.AddView(View);
                    }
                    OnViewCreated(View, null);
                }
                OnActivityCreated(null);
                State = ActivityState.Created;
            }
            if (State == ActivityState.Created && target >= ActivityState.Started)
            {
                OnStart();
                State = ActivityState.Started;
            }
            if ((State == ActivityState.Started || State == ActivityState.Paused) && target == ActivityState.Resumed)
            {
                OnResume();
                State = ActivityState.Resumed;
            }
            if (State == ActivityState.Resumed && target != ActivityState.Resumed)
            {
                OnPause();
                State = ActivityState.Paused;
            }
            if ((State == ActivityState.Paused || State == ActivityState.Started) && (target == ActivityState.Stopped || target == ActivityState.Destroyed))
            {
                OnStop();
                State = ActivityState.Stopped;
            }
            if (State == ActivityState.Stopped && target == ActivityState.Started)
            {
                OnStart();
                State = ActivityState.Started;
                MoveTo(target, container);
            }
            if (target == ActivityState.Destroyed && State != ActivityState.Destroyed && State != ActivityState.Initialized)
            {
                OnDestroyView();
                (View?.Parent as ViewGroup)?.RemoveView(View);
                View = null;
                OnDestroy();
                OnDetach();
                State = ActivityState.Destroyed;
                Activity = null;
            }
        }
    }

    /// <summary>The platform fragment manager: transactions run on the UI thread's next turn and follow the activity's state.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);

        /// <summary>
        /// Only the container id is matched here; the platform also finds a fragment by the id it
        /// was given when inflated from XML.
        /// </summary>
        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.ContainerId == id);

        internal ActivityState Target => activity.State == ActivityState.Paused ? ActivityState.Started : activity.State;

        internal void Add(Fragment f, int containerId, string tag)
        {
            f.Activity = activity;
            f.ContainerId = containerId;
            f.Tag = tag;
            fragments.Add(f);
            f.MoveTo(Target, containerId == 0 ? null : activity.FindViewById(containerId) as ViewGroup);
        }

        internal void Remove(Fragment f)
        {
            if (fragments.Remove(f))
            {
                f.MoveTo(ActivityState.Destroyed, null);
            }
        }

        internal void ReplaceIn(int containerId, Fragment f, string tag)
        {
            foreach (var old in fragments.Where(x => x.ContainerId == containerId).ToList())
            {
                Remove(old);
            }
            Add(f, containerId, tag);
        }

        internal void Dispatch(ActivityState state)
        {
            foreach (var f in fragments.ToArray())
            {
                f.MoveTo(state == ActivityState.Paused ? ActivityState.Started : state, f.ContainerId == 0 ? null : activity.FindViewById(f.ContainerId) as ViewGroup);
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(() => manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(() => manager.ReplaceIn(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(() => manager.Remove(fragment));
            return this;
        }

        public int Commit()
        {
            var run = ops.ToArray();
            Looper.MainLooper.Post(() =>
            {
                foreach (var op in run)
                {
                    op();
                }
            });
            return -1;
        }

        /// <summary>
        /// In this stub, Commit never throws after the activity has saved its state, so both
        /// commits behave alike; on the platform, only this one tolerates the lost state.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();
    }
}

namespace Android.Preferences
{
    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        public Preference(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public Context Context { get; }

        public string Key { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public bool Enabled { get; set; } = true;

        public string DefaultValue { get; set; }

        public PreferenceManager PreferenceManager { get; internal set; }

        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        public void SetTitle(int titleResId) => Title = Context.GetString(titleResId);

        public void SetSummary(int summaryResId) => Summary = Context.GetString(summaryResId);

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange?.Invoke(this, args);
            return args.Handled;
        }

        internal bool HasClickListener => PreferenceClick != null;

        /// <summary>A tap on the preference row.</summary>
        public virtual void PerformClick()
        {
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
        }
    }

    public abstract class PreferenceGroup : Preference
    {
        private readonly List<Preference> children = new List<Preference>();

        protected PreferenceGroup(Context context)
            : base(context)
        {
        }

        public int PreferenceCount => children.Count;

        public Preference GetPreference(int index) => children[index];

        /// <summary>Told when a preference is added (the screen that shows the group lists it).</summary>
        internal Action Added;

        /// <summary>
        /// A preference added twice is listed twice here; the platform group returns true without
        /// adding it again.
        /// </summary>
        public bool AddPreference(Preference preference)
        {
            children.Add(preference);
            Added?.Invoke();
            return true;
        }

        public bool RemovePreference(Preference preference) => children.Remove(preference);

        /// <summary>
        /// The group's own key is never compared here; the platform's lookup returns the group
        /// itself when its key matches.
        /// </summary>
        public Preference FindPreference(string key)
        {
            foreach (var p in children)
            {
                if (p.Key == key)
                {
                    return p;
                }
                if (p is PreferenceGroup g && g.FindPreference(key) is Preference found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context)
            : base(context)
        {
        }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context)
            : base(context)
        {
        }
    }

    public class ListPreference : Preference
    {
        public ListPreference(Context context)
            : base(context)
        {
        }

        public ListPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Entries and entry values start as empty arrays here, whereas the platform returns null
        /// until they are set.
        /// </summary>
        public string[] Entries { get; private set; } = new string[0];

        public string[] EntryValues { get; private set; } = new string[0];

        public string DialogTitle { get; set; }

        public string Value
        {
            get => SharedPreferences.GetString(Key, DefaultValue);
            // Setting Value here runs the change listener and can be vetoed by it; the platform
            // setter stores the value without asking the listener, which only a dialog choice
            // consults.
            set
            {
                if (CallChangeListener(new Java.Lang.String(value)))
                {
                    SharedPreferences.Edit().PutString(Key, value).Apply();
                }
            }
        }

        public string Entry
        {
            get
            {
                var index = Array.IndexOf(EntryValues, Value);
                return index < 0 || index >= Entries.Length ? null : Entries[index];
            }
        }

        public void SetEntries(string[] entries) => Entries = entries;

        public void SetEntries(int entriesResId) => Entries = Context.Resources.GetStringArray(entriesResId);

        public void SetEntryValues(string[] entryValues) => EntryValues = entryValues;

        public void SetEntryValues(int entryValuesResId) => EntryValues = Context.Resources.GetStringArray(entryValuesResId);

        public void SetDialogTitle(string dialogTitle) => DialogTitle = dialogTitle;

        public void SetDialogTitle(int dialogTitleResId) => DialogTitle = Context.GetString(dialogTitleResId);

        /// <summary>A tap opens the choice dialog.</summary>
        public override void PerformClick()
        {
            base.PerformClick();
            new Android.App.AlertDialog.Builder(Context)
                .SetTitle(DialogTitle ?? Title)
                .SetSingleChoiceItems(Entries, Array.IndexOf(EntryValues, Value), (s, e) =>
                {
                    Value = EntryValues[e.Which];
                    ((Android.App.Dialog)s).Dismiss();
                })
                .SetNegativeButton(Android.Resource.String.Cancel, (s, e) => { })
                .Show();
        }
    }

    public class TwoStatePreference : Preference
    {
        public TwoStatePreference(Context context)
            : base(context)
        {
        }

        public bool Checked
        {
            get => SharedPreferences.GetBoolean(Key, DefaultValue == "true");
            // Setting Checked here runs the change listener first; the platform setter writes the
            // state directly, and only a click asks the listener.
            set
            {
                if (CallChangeListener(new Java.Lang.Boolean(value)))
                {
                    SharedPreferences.Edit().PutBoolean(Key, value).Apply();
                }
            }
        }

        public override void PerformClick()
        {
            base.PerformClick();
            Checked = !Checked;
        }
    }

    public class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context)
            : base(context)
        {
        }
    }

    public class SwitchPreference : TwoStatePreference
    {
        public SwitchPreference(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// A tap here runs only the click listener and opens no edit dialog, unlike the platform, which
    /// shows a text box to change the value.
    /// </summary>
    public class EditTextPreference : Preference
    {
        public EditTextPreference(Context context)
            : base(context)
        {
        }

        public string Text
        {
            get => SharedPreferences.GetString(Key, DefaultValue);
            set
            {
                // The change listener is asked before the text is stored; the platform's setter
                // stores it without calling the listener.
                if (CallChangeListener(new Java.Lang.String(value)))
                {
                    SharedPreferences.Edit().PutString(Key, value).Apply();
                }
            }
        }
    }

    public class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);

        /// <summary>Writes the android:defaultValue of each keyed preference in the XML (once, unless readAgain).</summary>
        public static void SetDefaultValues(Context context, int resId, bool readAgain)
        {
            var marker = context.GetSharedPreferences("_has_set_default_values", FileCreationMode.Private);
            if (!readAgain && marker.GetBoolean("_has_set_default_values", false))
            {
                return;
            }
            var prefs = GetDefaultSharedPreferences(context);
            var editor = prefs.Edit();
            foreach (var p in Flatten(Parse(context, resId)))
            {
                if (p.Key == null || p.DefaultValue == null || prefs.Contains(p.Key))
                {
                    continue;
                }
                if (p is TwoStatePreference)
                {
                    editor.PutBoolean(p.Key, p.DefaultValue == "true");
                }
                else
                {
                    editor.PutString(p.Key, p.DefaultValue);
                }
            }
            editor.Apply();
            marker.Edit().PutBoolean("_has_set_default_values", true).Apply();
        }

        internal static IEnumerable<Preference> Flatten(PreferenceGroup group)
        {
            for (var i = 0; i < group.PreferenceCount; i++)
            {
                var p = group.GetPreference(i);
                yield return p;
                if (p is PreferenceGroup g)
                {
                    foreach (var c in Flatten(g))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static PreferenceScreen Parse(Context context, int resId)
        {
            var doc = AndroidHost.Current.Resources.LoadXml(resId);
            var screen = new PreferenceScreen(context);
            Fill(context, doc.Root, screen);
            return screen;
        }

        private static void Fill(Context context, XElement element, PreferenceGroup group)
        {
            var res = AndroidHost.Current.Resources;
            foreach (var child in element.Elements())
            {
                var attrs = new XmlAttributeSet(child);
                Preference p;
                switch (child.Name.LocalName)
                {
                    case "PreferenceCategory":
                        p = new PreferenceCategory(context);
                        break;
                    case "PreferenceScreen":
                        p = new PreferenceScreen(context);
                        break;
                    case "ListPreference":
                        var list = new ListPreference(context);
                        if (attrs.Get("entries") is string entries)
                        {
                            list.SetEntries(res.ResolveReference(entries));
                        }
                        if (attrs.Get("entryValues") is string values)
                        {
                            list.SetEntryValues(res.ResolveReference(values));
                        }
                        list.DialogTitle = attrs.Get("dialogTitle") is string dt ? res.ResolveText(dt) : null;
                        p = list;
                        break;
                    case "CheckBoxPreference":
                        p = new CheckBoxPreference(context);
                        break;
                    case "SwitchPreference":
                        p = new SwitchPreference(context);
                        break;
                    case "EditTextPreference":
                        p = new EditTextPreference(context);
                        break;
                    // An unknown tag becomes a plain preference here; the platform inflater
                    // instantiates the named class, so custom preference types lose their
                    // behavior.
                    default:
                        p = new Preference(context);
                        break;
                }
                p.Key = attrs.Get("key");
                p.Title = attrs.Get("title") is string t ? res.ResolveText(t) : null;
                p.Summary = attrs.Get("summary") is string s ? res.ResolveText(s) : null;
                p.DefaultValue = attrs.Get("defaultValue");
                if (attrs.Get("enabled") == "false")
                {
                    p.Enabled = false;
                }
                group.AddPreference(p);
                if (p is PreferenceGroup g)
                {
                    Fill(context, child, g);
                }
            }
        }
    }

    /// <summary>Shows the preferences as rows (title, summary) in a vertical list; a row tap performs the preference's click.</summary>
    public abstract class PreferenceFragment : Android.App.Fragment
    {
        public PreferenceScreen PreferenceScreen { get; private set; }

        public void AddPreferencesFromResource(int preferencesResId)
        {
            PreferenceScreen = PreferenceManager.Parse(Activity, preferencesResId);
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new LinearLayout(Activity) { Orientation = Orientation.Vertical, Id = Android.Resource.Id.List };
            if (PreferenceScreen != null)
            {
                foreach (var p in PreferenceManager.Flatten(PreferenceScreen))
                {
                    // Each row is a single text view holding only the title; the platform list
                    // also shows the summary and the preference's widget.
                    var row = new TextView(Activity) { Text = p.Title, Tag = p.Key, Enabled = p.Enabled };
                    var pref = p;
                    row.Click += (s, e) => pref.PerformClick();
                    list.AddView(row);
                }
            }
            return list;
        }
    }

    /// <summary>Shows its preference screen as a list of rows (title and summary); a tap goes to the preference, then, unless a click listener took it, to OnPreferenceTreeClick.</summary>
    public abstract class PreferenceActivity : Android.App.Activity
    {
        public PreferenceScreen PreferenceScreen { get; private set; }

        public void AddPreferencesFromResource(int preferencesResId)
        {
            PreferenceScreen = PreferenceManager.Parse(this, preferencesResId);
            PreferenceScreen.Added = ShowPreferences;
            ShowPreferences();
        }

        private void ShowPreferences()
        {
            var list = new LinearLayout(this) { Orientation = Orientation.Vertical, Id = Android.Resource.Id.List };
            // Nested screens and categories are flattened into one list here; the platform shows a
            // category as a header and opens a nested screen in its own list on a tap.
            foreach (var p in PreferenceManager.Flatten(PreferenceScreen))
            {
                var row = new LinearLayout(this) { Orientation = Orientation.Vertical, Tag = p.Key, Enabled = p.Enabled, Clickable = true };
                row.AddView(new TextView(this) { Text = p.Title, Enabled = p.Enabled });
                if (p.Summary != null)
                {
                    row.AddView(new TextView(this) { Text = p.Summary, Enabled = p.Enabled });
                }
                var pref = p;
                row.Click += (s, e) =>
                {
                    pref.PerformClick();
                    if (!pref.HasClickListener)
                    {
                        OnPreferenceTreeClick(PreferenceScreen, pref);
                    }
                    ShowPreferences();
                };
                list.AddView(row);
            }
            SetContentView(list);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (PreferenceScreen != null)
            {
                ShowPreferences();
            }
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        public virtual bool OnPreferenceTreeClick(PreferenceScreen preferenceScreen, Preference preference) => false;
    }
}
