/*
 * Opens the device's SMS composer from the current top activity, prefilled with a message body and
 * recipients.
 */
using Android.Content;
using Android.Net;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;

namespace Chat.Droid.Services
{
	public class DroidComposeSmsService : Core.Interfaces.IComposeSmsService
    {
		public void ComposeSms(string body, string[] to)
		{
			// Recipients are joined with semicolons into one sms: URI; for example {"111","222"}
			// gives sms:111;222.
			var sendAddress = string.Format("sms:{0}", string.Join(";", to));
			var smsIntent = new Intent(Intent.ActionSendto, Uri.Parse(sendAddress));
			smsIntent.PutExtra("sms_body", body);
			smsIntent.PutExtra("compose_mode", true);

			var currentActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
			currentActivity.Activity.StartActivity(smsIntent);
		}
    }
}
