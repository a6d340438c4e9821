using Android.Content;

namespace MeltaRo;

/// <summary>
/// Browser sign-in: the authorize URL opens in the browser, and the redirect to the callback URL
/// comes back through the app's callback activity. One sign-in runs at a time.
/// </summary>
internal static class UnifiedAuth
{
	internal static TaskCompletionSource<string?>? pending;
	internal static string authorizeUrl, callbackUrl;

	/// <summary>
	/// The result's Url is null when the user came back without a redirect.
	/// </summary>
	public static async Task<AuthResult> AuthenticateAsync(string authorizeUrl, string callbackUrl, CancellationToken cancelToken)
	{
		pending?.TrySetResult(null);
		var tcs = pending = new(TaskCreationOptions.RunContinuationsAsynchronously);
		UnifiedAuth.authorizeUrl = authorizeUrl;
		UnifiedAuth.callbackUrl = callbackUrl;
		using var registration = cancelToken.Register(() => tcs.TrySetCanceled(cancelToken));

		var context = Application.Context;
		context.StartActivity(new Intent(context, typeof(AuthorizationManagementActivity)).AddFlags(ActivityFlags.NewTask));
		return new AuthResult(await tcs.Task.ConfigureAwait(false));
	}
}

/// <summary>
/// Opens the browser and stays below it. When it shows again without the redirect having arrived,
/// the user left the sign-in.
/// </summary>
[Activity(Theme = "@android:style/Theme.Translucent", Exported = false)]
internal sealed class AuthorizationManagementActivity : Activity
{
	readonly TaskCompletionSource<string?>? flow = UnifiedAuth.pending;
	bool browserOpened;

	/// <summary>
	/// Called by the callback activity with the redirect; one that belongs to no pending sign-in
	/// is ignored.
	/// </summary>
	public static void OnCallback(Intent intent)
	{
		if (intent.Data?.ToString() is { } url && UnifiedAuth.callbackUrl is { } callbackUrl && url.StartsWith(callbackUrl, StringComparison.OrdinalIgnoreCase))
			UnifiedAuth.pending?.TrySetResult(url);
	}

	protected override void OnResume()
	{
		base.OnResume();
		if (!browserOpened)
		{
			browserOpened = true;
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(UnifiedAuth.authorizeUrl)));
			return;
		}

		flow?.TrySetResult(null);
		Finish();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		flow?.TrySetResult(null);
	}
}
