using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Chat.Core.Services;

namespace Chat.Droid
{
	/// <summary>
	/// The launcher, also started by BaseActivity when a screen is re-created after the process was
	/// killed: Setup sets the framework up once a process and then lets the app's start show its
	/// first screen. No history, so Back never returns to it. A quick-registration link
	/// (taltazo://SERVER?contactId=...) opens the app here too, and is kept in the settings.
	/// </summary>
	[Activity(MainLauncher = true, NoHistory = true, Label = "@string/app_name",
		ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "taltazo")]
	public class SplashScreen : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// A tapped push (PushNotificationBuilder) names its conversation.
			if (int.TryParse(Intent.GetStringExtra("group"), out var group))
				SessionService.Pushed = (Intent.GetStringExtra("type"), group);
			new Setup(ApplicationContext).Initialize();
			QuickRegistrationHelper.HandleQuickRegistrationLink(Intent.Data);
		}
	}
}
