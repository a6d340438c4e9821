using System.Collections.Specialized;
using System.Globalization;
using System.Numerics;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.Slider;
using Google.Android.Material.TextField;
using MeltaRo.Dialogs;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Insets = AndroidX.Core.Graphics.Insets;
using Path = System.IO.Path;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using Uri = Android.Net.Uri;

namespace MeltaRo;

/// <summary>
/// The app-wide helpers: app state, logging, toasts and dialogs, pickers and sharing, views,
/// formatting and parsing, and the shared HTTP client.
/// </summary>
internal static class Tools
{
	#region state

	public static Activity? RunningActivity => Platform.CurrentActivity;
	public static bool IsAppOpen { get; set; }
	/// <summary>
	/// UTC time a picker or share sheet was last opened; opening one stops and restarts the activities.
	/// </summary>
	public static DateTime LastPickerTime { get; set; }
	public static string ProVersionSettingsKey { get; set; } = "";
	public static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
	public static bool Is24hFormat => Android.Text.Format.DateFormat.Is24HourFormat(Application.Context);
	public static float DisplayDensity => Application.Context.Resources!.DisplayMetrics!.Density;
	public static Random Random { get; } = new();
	/// <summary>
	/// Every request goes through the device's own handler.
	/// </summary>
	public static HttpMessageHandler HttpMessageHandler { get; } = new Xamarin.Android.Net.AndroidMessageHandler();
	public static HttpClient HttpClient { get; } = new(HttpMessageHandler);
	public static string AppVersion => AppInfo.VersionString;
	public static bool IsChromeOS => Application.Context.PackageManager!.HasSystemFeature("org.chromium.arc");
	public static IEnumerable<string> ColorPickerPalette { get; } = "#F44336 #E91E63 #9C27B0 #673AB7 #3F51B5 #2196F3 #03A9F4 #00BCD4 #009688 #4CAF50 #8BC34A #CDDC39 #FFEB3B #FFC107 #FF9800 #FF5722 #795548 #9E9E9E #607D8B #5875F7".Split(' ');

	#endregion
	#region lifecycle and logging

	public static void Init(GumroadProduct product) => GumroadHelper.Product = product;

	public static void ConfigureCrashReporting()
	{
		AppDomain.CurrentDomain.UnhandledException += (_, e) => Mixpanel.LogException(e.ExceptionObject as Exception, false, new());
		TaskScheduler.UnobservedTaskException += (_, e) => Mixpanel.LogException(e.Exception, true, new());
	}

	/// <summary>
	/// The cached time zone is dropped when the device's changes, so local times follow it.
	/// </summary>
	public static void SetupTimeZoneChangedListener() => Application.Context.RegisterReceiver(new TimeZoneReceiver(), new IntentFilter(Intent.ActionTimezoneChanged));

	sealed class TimeZoneReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context? context, Intent? intent) => TimeZoneInfo.ClearCachedData();
	}

	public static void LogEvent(string name, Dictionary<string, object>? properties = null) => Mixpanel.LogEvent(name, properties ?? new());

	/// <summary>
	/// Debug output goes to the log (standard error on the device), not to analytics.
	/// </summary>
	public static void LogDebug(object message) => Console.Error.WriteLine(message);

	public static void RunOnUiThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

	#endregion
	#region toasts, dialogs, prompts

	static Toast? lastToast;

	public static void ShowToast(int resId, ToastLength length = ToastLength.Short) => ShowToast(Localized.L(resId), length);

	public static void ShowToast(string text, ToastLength? length = null, bool cancelPrevious = false) => RunOnUiThread(() =>
	{
		if (cancelPrevious)
			lastToast?.Cancel();
		(lastToast = Toast.MakeText(Application.Context, text, length ?? ToastLength.Short)!).Show();
	});

	/// <summary>
	/// Shown on the running activity, nothing without one. No negative text means no negative button;
	/// the destructive button is coloured red.
	/// </summary>
	public static void ShowDialog(string positiveText, string? negativeText, string message, string title, Action positiveAction, Action? negativeAction = null, Action? cancelAction = null, DialogDestructive destructive = DialogDestructive.None)
	{
		if (RunningActivity is not { } activity)
			return;
		var builder = new MaterialAlertDialogBuilder(activity).SetTitle(title)!.SetMessage(message)!
			.SetPositiveButton(positiveText, (_, _) => positiveAction())!;
		if (negativeText != null)
			builder.SetNegativeButton(negativeText, (_, _) => negativeAction?.Invoke());
		var dialog = builder.Show()!;
		if (cancelAction != null)
			dialog.CancelEvent += (_, _) => cancelAction();
		if (destructive != DialogDestructive.None)
			dialog.GetButton(destructive == DialogDestructive.Ok ? (int)DialogButtonType.Positive : (int)DialogButtonType.Negative)?.SetTextColor(Color.Red);
	}

	public static void ConfirmDelete(string confirmText, string message, string title, Action onConfirm)
		=> ShowDialog(confirmText, Application.Context.GetString(Android.Resource.String.Cancel), message, title, onConfirm, destructive: DialogDestructive.Ok);

	public static void ShowInfoDialog(string message, string title) => ShowDialog(Application.Context.GetString(Android.Resource.String.Ok), null, message, title, () => { });

	/// <summary>
	/// A button that only closes the dialog.
	/// </summary>
	public static MaterialAlertDialogBuilder SetNegativeButton(this MaterialAlertDialogBuilder builder, int textId) => builder.SetNegativeButton(textId, (_, _) => { })!;
	public static MaterialAlertDialogBuilder SetPositiveButton(this MaterialAlertDialogBuilder builder, int textId) => builder.SetPositiveButton(textId, (_, _) => { })!;

	/// <summary>
	/// Shows the dialog even after the host saved its state.
	/// </summary>
	public static void ShowAllowStateLoss(this DialogFragment dialog, FragmentManager manager, string tag)
		=> manager.BeginTransaction().Add(dialog, tag).CommitAllowingStateLoss();

	/// <summary>
	/// The menu shows once the caller has finished changing it; the popup is returned for that.
	/// </summary>
	public static PopupMenu ShowContextMenu(this View anchor, int menuId, EventHandler<PopupMenu.MenuItemClickEventArgs> onClick)
	{
		var popup = new PopupMenu(anchor.Context!, anchor);
		popup.Inflate(menuId);
		popup.SetForceShowIcon(true);
		popup.MenuItemClick += onClick;
		anchor.Post(popup.Show);
		return popup;
	}

	public static void ShowReviewPrompt(int daysSinceInstallation)
	{
		SettingsHelper.SetSetting("ReviewPromptShown", true);
		ShowDialog("Rate now", "Not now", $"You have been using {AppInfo.Name} for {daysSinceInstallation} days. Would you like to rate it?", AppInfo.Name, OpenReviewView);
	}

	/// <summary>
	/// The store's own in-app review; the listener marks it as shown.
	/// </summary>
	public static void ShowUnaskedReviewPrompt()
	{
		if (RunningActivity is not { } activity)
			return;
		var manager = Xamarin.Google.Android.Play.Core.Review.ReviewManagerFactory.Create(activity);
		manager.RequestReviewFlow().AddOnCompleteListener(new WorkingHours.InAppReviewCompleteListener(manager, activity));
	}

	public static void ShowMoreAppsPrompt()
	{
		SettingsHelper.SetSetting("MoreAppsShown", true);
		ShowDialog("Show", "Not now", "Have a look at more apps by the same developer.", "More apps", ShowMoreApps);
	}

	public static void ShowMoreApps() => LaunchUri("https://play.google.com/store/apps/developer?id=zenvafen");

	public static void OpenReviewView()
	{
		SettingsHelper.SetSetting("RatingGiven", true);
		GoToAppUpdates();
	}

	public static void GoToAppUpdates() => LaunchUri("https://play.google.com/store/apps/details?id=" + Application.Context.PackageName);

	public static void LaunchBatteryOptimizationIntent(Activity activity)
	{
		try
		{
			activity.StartActivity(new Intent("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS"));
		}
		catch (ActivityNotFoundException)
		{
			AppInfo.ShowSettingsUI(activity);
		}
	}

	public static void LaunchUri(string uri) => Launcher.OpenUrl(uri);

	public static void SendMail(string subject, string? body = null)
	{
		var intent = new Intent(Intent.ActionSendto, Uri.Parse("mailto:")).PutExtra(Intent.ExtraSubject, subject);
		if (body != null)
			intent.PutExtra(Intent.ExtraText, body);
		Application.Context.StartActivity(Intent.CreateChooser(intent, subject)!.AddFlags(ActivityFlags.NewTask));
	}

	/// <summary>
	/// Rows of feature icons with their names, columns to a row.
	/// </summary>
	public static void FillProVersionPage(IEnumerable<Tuple<int, int>> features, LinearLayout container, int columns, bool center)
	{
		LinearLayout? row = null;
		foreach (var (feature, i) in features.Select((x, i) => (x, i)))
		{
			if (i % columns == 0)
				container.AddView(row = new LinearLayout(container.Context) { Orientation = Orientation.Horizontal });
			var text = new TextView(container.Context) { Text = Localized.L(feature.Item2), Gravity = center ? GravityFlags.Center : GravityFlags.Start };
			text.SetCompoundDrawablesWithIntrinsicBounds(0, feature.Item1, 0, 0);
			row!.AddView(text, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1));
		}
	}

	public static string GetPlatformLicenseHint() => "A purchase belongs to your Google Play account and unlocks the pro version on all your Android devices.";

	/// <summary>
	/// A round colour swatch; a theme id other than -1 themes it.
	/// </summary>
	public static MaterialButton GetColorButton(Context context, string color, int themeId)
	{
		var size = DpToPxRounded(48);
		var button = new MaterialButton(themeId == -1 ? context : new ContextThemeWrapper(context, themeId))
		{
			LayoutParameters = new ViewGroup.MarginLayoutParams(size, size),
			BackgroundTintList = color.GetColor().ToColorStateList(),
			CornerRadius = size / 2,
			IconPadding = 0,
		};
		button.SetPadding(0, 0, 0, 0);
		return button;
	}

	#endregion
	#region files, permissions, intents

	public static bool HasPermission(string permission) => AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Application.Context, permission) == Android.Content.PM.Permission.Granted;

	/// <summary>
	/// The launcher is one for a GetContent contract.
	/// </summary>
	public static void PickFile(ActivityResultLauncher launcher, string mimeType)
	{
		LastPickerTime = DateTime.UtcNow;
		launcher.Launch(mimeType);
	}

	/// <summary>
	/// The launcher starts an activity for its result; the result names the document created.
	/// </summary>
	public static void SaveFile(ActivityResultLauncher launcher, string fileName)
	{
		LastPickerTime = DateTime.UtcNow;
		launcher.Launch(new Intent(Intent.ActionCreateDocument).AddCategory(Intent.CategoryOpenable).SetType("*/*").PutExtra(Intent.ExtraTitle, fileName));
	}

	public static void ShareFile(byte[] data, string fileName)
	{
		var path = CreateTempFile(fileName);
		File.WriteAllBytes(path, data);
		ShareFile(WorkingHours.MyFileProvider.GetUriForPath(path), fileName);
	}

	public static void ShareFile(Uri uri, string message)
	{
		LastPickerTime = DateTime.UtcNow;
		var intent = new Intent(Intent.ActionSend).SetType("*/*").PutExtra(Intent.ExtraStream, uri).PutExtra(Intent.ExtraText, message).AddFlags(ActivityFlags.GrantReadUriPermission);
		Application.Context.StartActivity(Intent.CreateChooser(intent, message)!.AddFlags(ActivityFlags.NewTask));
	}

	/// <summary>
	/// A path of that name in the app's cache.
	/// </summary>
	public static string CreateTempFile(string fileName) => Path.Combine(Application.Context.CacheDir!.AbsolutePath, fileName);

	public static string CleanFileName(string name) => string.Concat(name.Split(Path.GetInvalidFileNameChars()));

	public static string CleanInvalidXmlChars(string text) => new(text.Where(c => XmlConvert.IsXmlChar(c) || char.IsSurrogate(c)).ToArray());

	public static T? GetParcelableExtraCompat<T>(Intent intent, string key) where T : Java.Lang.Object => intent.GetParcelableExtra(key) as T;

	/// <summary>
	/// The drawable drawn at its own size times scale.
	/// </summary>
	public static Bitmap GetBitmap(int drawableId, Context? context = null, float scale = 1)
	{
		var drawable = AndroidX.Core.Content.ContextCompat.GetDrawable(context ?? Application.Context, drawableId)!;
		int width = (int)(drawable.IntrinsicWidth * scale), height = (int)(drawable.IntrinsicHeight * scale);
		var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888!)!;
		drawable.SetBounds(0, 0, width, height);
		drawable.Draw(new Canvas(bitmap));
		return bitmap;
	}

	#endregion
	#region views

	public static ViewStates SetVisible(this bool visible) => visible ? ViewStates.Visible : ViewStates.Gone;

	public static void SetMargins(this ViewGroup.MarginLayoutParams layoutParams, int margin) => layoutParams.SetMargins(margin, margin, margin, margin);

	public static float DpToPx(float dp) => dp * DisplayDensity;
	public static int DpToPxRounded(float dp) => (int)Math.Round(DpToPx(dp));
	public static int DpToPxRounded(this int dp) => DpToPxRounded((float)dp);

	public static Color GetColor(this string hex) => ColorHelper.FromHex(hex).ToPlatformColor();

	/// <summary>
	/// Hands the system bar and cutout insets to apply, without consuming them.
	/// </summary>
	public static void SetWindowInsetsListener(this View view, Action<View, Insets> apply) => ViewCompat.SetOnApplyWindowInsetsListener(view, new WindowInsetsListener(apply, false));

	public static void HideKeyboard(Activity activity) => HideKeyboard(activity.CurrentFocus ?? activity.Window!.DecorView);

	public static void HideKeyboard(View view) => (view.Context!.GetSystemService(Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);

	public static void FocusTextView(this TextView view)
	{
		view.RequestFocus();
		view.Post(() => (view.Context!.GetSystemService(Context.InputMethodService) as InputMethodManager)?.ShowSoftInput(view, ShowFlags.Implicit));
	}

	public static bool EnterClicked(TextView.EditorActionEventArgs e) => e.ActionId == ImeAction.Done || e.Event is { KeyCode: Keycode.Enter, Action: KeyEventActions.Down };

	/// <summary>
	/// Passes a collection change on to the list's adapter, so only the changed rows are redrawn.
	/// </summary>
	public static void HandleCollectionChange(this NotifyCollectionChangedEventArgs e, RecyclerView recyclerView)
	{
		var adapter = recyclerView.GetAdapter();
		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add: adapter?.NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems!.Count); break;
			case NotifyCollectionChangedAction.Remove: adapter?.NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems!.Count); break;
			case NotifyCollectionChangedAction.Move: adapter?.NotifyItemMoved(e.OldStartingIndex, e.NewStartingIndex); break;
			case NotifyCollectionChangedAction.Replace: adapter?.NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems!.Count); break;
			default: adapter?.NotifyDataSetChanged(); break;
		}
	}

	public static void AddOnChangeListener(Slider slider, Action<Slider> onChange) => slider.AddOnChangeListener(new SliderListener(onChange));

	sealed class SliderListener(Action<Slider> onChange) : Java.Lang.Object, Slider.IOnChangeListener
	{
		public void OnValueChange(Slider slider, float value, bool fromUser) => onChange(slider);
	}

	public static TextInputLayout? GetInputLayout(this EditText editText)
	{
		for (var parent = editText.Parent; parent != null; parent = parent.Parent)
			if (parent is TextInputLayout layout)
				return layout;
		return null;
	}

	public static Bundle WithString(this Bundle bundle, string key, string? value)
	{
		bundle.PutString(key, value);
		return bundle;
	}

	public static Bundle WithLong(this Bundle bundle, string key, long value)
	{
		bundle.PutLong(key, value);
		return bundle;
	}

	public static Bundle WithBoolean(this Bundle bundle, string key, bool value)
	{
		bundle.PutBoolean(key, value);
		return bundle;
	}

	#endregion
	#region formatting, parsing, conversion

	public static string ToShortTimeStringFixed(this DateTime date) => date.ToString(Is24hFormat ? "HH:mm" : "h:mm tt", CurrentCulture);

	/// <summary>
	/// The culture's long date without the weekday and with the short month name, e.g. "Mar 5, 2024".
	/// </summary>
	public static string ToMediumDateStringFixed(this DateTime date) => date.ToString(CurrentCulture.DateTimeFormat.LongDatePattern.Replace("dddd", "").Replace("MMMM", "MMM").Trim(' ', ',', '.'), CurrentCulture);

	public static string GetAbbreviatedDayName(this DateTime date) => CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek);

	/// <summary>
	/// Drops every trailing suffix: "1.2.0.0" without ".0" is "1.2".
	/// </summary>
	public static string TrimEnd(string text, string suffix)
	{
		while (text.EndsWith(suffix))
			text = text[..^suffix.Length];
		return text;
	}

	public static string EnsureMaxLength(string text, int maxLength) => text.Length > maxLength ? text[..maxLength] : text;

	/// <summary>
	/// Lenient parsing takes both '.' and ',' as the decimal separator.
	/// </summary>
	public static bool TryParse<T>(string? text, bool lenient, out T value) where T : INumberBase<T>
		=> T.TryParse(lenient ? text?.Replace(',', '.') : text, NumberStyles.Float, lenient ? CultureInfo.InvariantCulture : CurrentCulture, out value);

	/// <summary>
	/// Cut down to a whole multiple of ticks.
	/// </summary>
	public static DateTime Trim(this DateTime date, long ticks) => new(date.Ticks - date.Ticks % ticks, date.Kind);
	public static TimeSpan Trim(this TimeSpan span, long ticks) => new(span.Ticks - span.Ticks % ticks);

	/// <summary>
	/// The date at UTC midnight in Unix milliseconds, as the date pickers take it.
	/// </summary>
	public static long ToAndroidMillis(this DateTime date) => new DateTimeOffset(date.Date.Ticks, TimeSpan.Zero).ToUnixTimeMilliseconds();

	public static IEnumerable<T1> ExceptBy<T1, T2, TKey>(this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, TKey> firstKey, Func<T2, TKey> secondKey)
		=> first.ExceptBy(second.Select(secondKey), firstKey);

	public static IEnumerable<T> ExceptBy<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> key)
		=> first.ExceptBy(second.Select(key), key);

	#endregion
}
