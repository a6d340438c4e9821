/*
 * Reloads the license, passes the launching intent to NotificationTimerReceiver.HandleInteraction,
 * and then finishes, in that order.
 */
namespace WorkingHours
{
	[Android.App.Activity(Theme = "@android:style/Theme.Translucent")]
	internal sealed class ShortcutActivity : AndroidX.Fragment.App.FragmentActivity
	{
		protected override async void OnCreate(Android.OS.Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			await IapHelper.ReloadLicense(false);
			NotificationTimerReceiver.HandleInteraction(this, Intent!);
			Finish();
		}
	}
}
