/*
 * Receives Firebase instance-ID token refreshes and stores each new token, tagged as FCM, in the
 * shared ChatApp push information, logging the token at debug level first.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using CalraRen.Chat;
using CalraRen.Chat.Model;

namespace chat.Droid
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class ChatFirebaseIidService : FirebaseInstanceIdService
	{
		const string Tag = "ChatFirebaseIIDService";

		public override void OnTokenRefresh()
		{
			var refreshedToken = FirebaseInstanceId.Instance.Token;
			
			Log.Debug(Tag, "Refreshed token: " + refreshedToken);
			ChatApp.Instance.PushInformation = new ChatApp.PushInfo (token: refreshedToken, platform: PushPlatform.Fcm);
		}
	}

}
