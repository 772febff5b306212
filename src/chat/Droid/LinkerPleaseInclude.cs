/*
 * Each method takes an Android control, a Preference, or a collection-change or command interface,
 * and either subscribes to one of its events or reads and writes one of its properties, so the
 * assembly holds direct references to those members. The handlers only reassign the same values or
 * discard what they read.
 */
namespace Chat.Droid
{
    using System;
    using System.Collections.Specialized;
    using System.Windows.Input;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Media;
    using Android.OS;
    using Android.Preferences;
    using Android.Runtime;
    using Android.Support.V4.Content;
    using Android.Text;
    using Android.Views;
    using Android.Views.Animations;
    using Android.Widget;
    
    public class LinkerPleaseInclude
	{
        public void Include(Button button)
        {
            button.Click += (s, e) => { button.Text = button.Text + ""; };

            button.Selected = true;
        }
        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => {
                checkBox.Checked = !checkBox.Checked;
            };
        }

		public void Include(TextView text)
		{
            text.TextChanged += (object sender, TextChangedEventArgs args) => { text.Text = text.Text + ""; };
            text.Hint = text.Hint + "";
		}

		public void Include(Preference pref)
		{
			pref.Title = pref.Title + " ";
			pref.Enabled = true;
		}

		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += (sender, args) =>
				cb.Checked = !cb.Checked;
		}

		public void Include(SeekBar sb)
		{
			sb.ProgressChanged += (sender, args) => sb.Progress = sb.Progress + 1;
		}

		public void Include(INotifyCollectionChanged changed)
		{
			changed.CollectionChanged += (s, e) => {
				// The interpolated string reads every property of the event arguments, and its
				// value is discarded.
				var test = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}";
			};
		}

		public void Include(ICommand command)
		{
			command.CanExecuteChanged += (s, e) => {
				if (command.CanExecute(null))
					command.Execute(null);
			};
		}

		/// <summary>
		/// The body is empty, so the method only gives the signature a reference to
		/// Java.Lang.Exception.
		/// </summary>
		public void Report(Java.Lang.Exception ex)
		{
		}
	}
}
