/*
 * Builds an Android email intent and starts it from the current top activity. IsOutlookInstalled
 * checks for Outlook's package and SelectOutlookEmail asks the user through the dialog service.
 * Both compose methods go through Compose, and the Outlook path never carries an attachment.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Chat.Core;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Uri = Android.Net.Uri;

namespace Chat.Droid.Services
{
	/// <summary>
	/// Writes emails in the phone's mail app, or in Outlook, which needs its own compose intent. An
	/// attachment is handed on through the app's content provider.
	/// </summary>
	public class DroidComposeEmailService : IComposeEmailService
	{
		const string OutlookPackage = "com.microsoft.office.outlook";

		public bool IsOutlookInstalled
		{
			get
			{
				try
				{
					// GetPackageInfo throws NameNotFoundException when the package is absent, so
					// reaching the return means Outlook is installed.
					Android.App.Application.Context.PackageManager.GetPackageInfo(OutlookPackage, PackageInfoFlags.Activities);
					return true;
				}
				catch (PackageManager.NameNotFoundException)
				{
					return false;
				}
			}
		}

		public Task<bool> SelectOutlookEmail()
		{
			return Mvx.Resolve<IDialogService>().Confirm("Do you want to write this email with the Outlook app?", "Email");
		}

		public void ComposeEmail(string subject, string body, string[] to, string attachmentPath = null)
		{
			Compose(subject, body, to, attachmentPath, null);
		}

		public void ComposeOutlookEmail(string subject, string body, string[] to)
		{
			Compose(subject, body, to, null, OutlookPackage);
		}

		static void Compose(string subject, string body, string[] to, string attachmentPath, string package)
		{
			Intent intent;
			// SENDTO with a bare mailto: URI limits handlers to email apps, while SEND with the
			// rfc822 type is used when an EXTRA_STREAM must be carried.
			if (attachmentPath == null)
			{
				intent = new Intent(Intent.ActionSendto, Uri.Parse("mailto:"));
			}
			else
			{
				intent = new Intent(Intent.ActionSend);
				intent.SetType("message/rfc822");
				// The path follows the package name directly as authority, so it must begin with
				// "/", e.g. "/logs/app.txt".
				intent.PutExtra(Intent.ExtraStream, Uri.Parse("content://" + Android.App.Application.Context.PackageName + attachmentPath));
			}
			intent.PutExtra(Intent.ExtraEmail, to);
			intent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);
			intent.PutExtra(Intent.ExtraText, body ?? string.Empty);
			// A package restricts the intent to that one app.
			if (package != null)
				intent.SetPackage(package);

			// Started from the top activity so no new-task flag is needed.
			Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivity(intent);
		}
	}
}
