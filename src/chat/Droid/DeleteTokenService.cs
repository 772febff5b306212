/*
 * A background intent service that deletes the Firebase instance ID and then logs the token
 * reported afterwards. It runs when the intent action in its filter is sent.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using CalraRen.Chat.Logging;

namespace chat.Droid
{
    [Service]
    [IntentFilter(new[] { "com.calraren.chat.DeleteTokenService" })]
    public class DeleteTokenService : IntentService
    {
        private static readonly Logger Log = new Logger(typeof(DeleteTokenService));
        public DeleteTokenService() : base("DeleteTokenService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            // Any exception from the deletion or from reading the token is caught and discarded.
            try
            {
                FirebaseInstanceId.Instance.DeleteInstanceId();
                Log.Info($"New token: {FirebaseInstanceId.Instance.Token}");
            }
            catch
            {
            }
        }
    }
}
