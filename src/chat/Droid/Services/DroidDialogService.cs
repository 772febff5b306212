/*
 * Shows alert and confirm dialogs on Android and exposes the user's answer as a Task.
 * DroidDialogService creates a TaskCompletionSource, moves to the main thread and hands the source
 * to MyAlertDialogFragment, whose button handlers complete it with true for OK and false for
 * Cancel. The completion source and dialog kind live in static fields set by newInstance, so the
 * latest call decides what an open fragment completes. When no Activity is current, the task
 * completes with false and nothing is shown.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Chat.Droid.Services;
using Cirrious.MvvmCross.Plugins.Messenger;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Chat.Core.Interfaces;

namespace Chat.Droid.Services
{
	public class MyAlertDialogFragment : DialogFragment
	{
		private static bool _isConfirm;
		private static TaskCompletionSource<bool> _tcs;

		public static MyAlertDialogFragment newInstance(string title, string message, TaskCompletionSource<bool> tcs, bool isConfirm)
		{
			_tcs = tcs;
			_isConfirm = isConfirm;
			MyAlertDialogFragment frag = new MyAlertDialogFragment();
			Bundle args = new Bundle();
			args.PutString("title", title);
			args.PutString("message", message);
			frag.Arguments = args;
			return frag;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			string title = Arguments.GetString("title");
			string message = Arguments.GetString("message");

			AlertDialog.Builder builder = null;
			// Confirm dialogs get both OK and Cancel buttons; plain alerts get only OK, which
			// completes the task with true.
			if (_isConfirm)
			{
				builder = new AlertDialog.Builder(Activity)
							.SetMessage(message)
							.SetPositiveButton(Android.Resource.String.Ok, (sender, args) =>
							{
								_tcs.TrySetResult(true);
							})
							.SetNegativeButton(Android.Resource.String.Cancel, (sender, args) =>
							{
								_tcs.TrySetResult(false);
							})
							.SetTitle(title);
			}
			else
			{
				builder = new AlertDialog.Builder(Activity)
							.SetMessage(message)
							.SetPositiveButton(Android.Resource.String.Ok, (sender, args) =>
							{
								_tcs.TrySetResult(true);
							})
							.SetTitle(title);
			}

			// Don't dismiss on outside click
			// As of Xamarin Android 1.0.6, there is apparently no simple way to implement this via the AlertDialog.Builder fluid interface
			// http://stackoverflow.com/questions/5127407/how-to-implement-onbackpressed-in-dialogfragment
			// http://stackoverflow.com/questions/13341560/how-to-make-an-alertdialog-modal
			Cancelable = false;

			return builder.Create();
		}
	}

	public class DroidDialogService : IDialogService
	{
		public Task Show(string message, string title = "Information")
		{
			if (ActivityContext.Current == null)
			{
				// best effort.
				return Task.FromResult(false);
			}

			var tcs = new TaskCompletionSource<bool>();

			Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
			{
				// Checked again inside the dispatched action because the current Activity can be
				// cleared between the request and its run on the main thread; the task then
				// completes with false instead of staying pending.
				if (ActivityContext.Current == null)
				{
					// best effort.
					tcs.TrySetResult(false);
					return;
				}

				var dialog = MyAlertDialogFragment.newInstance(title, message, tcs, false);
				dialog.Show(ActivityContext.Current.FragmentManager, "SHOW_DIALOG");
			});

			// The returned task completes only when a button is pressed, not when the dialog
			// appears.
			return tcs.Task;
		}

		public Task<bool> Confirm(string message, string title = "Question")
		{
			if (ActivityContext.Current == null)
			{
				// best effort.
				return Task.FromResult(false);
			}

			var tcs = new TaskCompletionSource<bool>();
			Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
			{
				// Same re-check as in Show: without a current Activity on the main thread the
				// confirmation resolves as false.
				if (ActivityContext.Current == null)
				{
					// best effort.
					tcs.TrySetResult(false);
					return;
				}

				var dialog = MyAlertDialogFragment.newInstance(title, message, tcs, true);
				dialog.Show(ActivityContext.Current.FragmentManager, "CONFIRM_DIALOG");
			});

			return tcs.Task;
		}
	}
}
