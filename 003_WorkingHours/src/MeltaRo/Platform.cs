namespace MeltaRo;

/// <summary>
/// Follows the app's activities, so the one in front is known.
/// </summary>
internal static class Platform
{
	public static Activity? CurrentActivity { get; private set; }

	public static void Init(Application application) => application.RegisterActivityLifecycleCallbacks(new ActivityTracker());

	sealed class ActivityTracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// Created, started and resumed all set it, so the newest activity counts as current.
		/// Pausing and stopping leave it set.
		/// </summary>
		public void OnActivityCreated(Activity activity, Bundle? savedInstanceState) => CurrentActivity = activity;
		public void OnActivityStarted(Activity activity) => CurrentActivity = activity;
		public void OnActivityResumed(Activity activity) => CurrentActivity = activity;
		public void OnActivityPaused(Activity activity) { }
		public void OnActivityStopped(Activity activity) { }
		public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }

		public void OnActivityDestroyed(Activity activity)
		{
			// Only the current activity clears it; destroying an older one leaves the newer one in
			// place.
			if (CurrentActivity == activity)
				CurrentActivity = null;
		}
	}
}
