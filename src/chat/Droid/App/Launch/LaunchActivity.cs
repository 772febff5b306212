/*
 * Acts as the launcher entry point: it opens the login screen only when it is the root of its
 * task, then finishes itself either way.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;

namespace chat.Droid.App.Launch
{
    [Activity(Theme = "@style/Evdavan.Splash", Name = "com.calraren.chat.LaunchActivity", MainLauncher = true, NoHistory = true)]
    public class LaunchActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (IsTaskRoot)
            {
                StartActivity(new Intent(this, typeof(Login.LoginActivity)));
            }

            Finish();
        }
    }
}
