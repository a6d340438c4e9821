/*
 * A bottom sheet that offers the pro upgrade as a one-time purchase, a monthly subscription, or a
 * license key entered by hand. Show replaces any sheet already tagged "proversion". OnCreateDialog
 * builds the feature list and buttons, then starts LoadIapInfo without awaiting it. LoadIapInfo
 * fills in product details and prices and re-enables the buttons. The click handlers branch on
 * whether durableProductDetails and subscriptionProductDetails were loaded. The sheet closes on
 * GoogleBillingHelper.DismissDialog, which it listens to from OnCreate to OnDestroy, or after a
 * license check makes Settings.IsProVersion true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using Google.Android.Material.TextView;
using MeltaRo;

using static MeltaRo.Tools;
using static MeltaRo.Localized;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;

namespace WorkingHours
{
	sealed class ProVersionDialog : BottomSheetDialogFragment, View.IOnClickListener
	{
		/// <summary>
		/// This SKU is used both to check for an existing subscription and to load the subscription
		/// offer.
		/// </summary>
		public const string MonthlySku = "pro_version_monthly";

		/// <summary>
		/// Both fields stay null until LoadIapInfo fills them, and a null value sends the click
		/// handlers to their fallback branches.
		/// </summary>
		ProductDetails durableProductDetails, subscriptionProductDetails;
		MaterialButton durable_btn, subscription_btn;
		LinearLayout monthlyPanel;
		TextInputEditText licenseKeyText;
		MaterialTextView licenseHint;

		/// <summary>
		/// Nothing is shown unless the running activity is a FragmentActivity. Any existing
		/// instance is dismissed first, so at most one sheet carries the tag.
		/// </summary>
		public static void Show(bool isGumroadLink = false)
		{
			if (RunningActivity is not FragmentActivity context)
				return;

			(context.SupportFragmentManager.FindFragmentByTag("proversion") as ProVersionDialog)?.Dismiss();
			// The flag is kept in Arguments so it survives fragment recreation, and LoadIapInfo
			// reads it back.
			var arguments = new Bundle(1).WithBoolean("gumroad", isGumroadLink);
			new ProVersionDialog { Arguments = arguments }.ShowAllowStateLoss(context.SupportFragmentManager, "proversion");
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = new BottomSheetDialog(Activity);
			dialog.SetContentView(Resource.Layout.pro_version_page);
			dialog.Behavior.State = BottomSheetBehavior.StateExpanded;
			dialog.Behavior.SkipCollapsed = true;

			var contentScroller = dialog.FindViewById(Resource.Id.scroll_view);
			var scrimView = dialog.FindViewById(Resource.Id.touch_outside);
			ViewCompat.SetOnApplyWindowInsetsListener(scrimView,
				new WindowInsetsListener((v, insets) =>
				{
					v.SetPadding(insets.Left, insets.Top, insets.Right, 0);
					contentScroller.SetPadding(0, 0, 0, insets.Bottom);
				}, true));

			var coordinator = dialog.FindViewById(Resource.Id.coordinator);
			coordinator.SetOnApplyWindowInsetsListener(new KeyboardPaddingListener());

			licenseHint = dialog.FindViewById<MaterialTextView>(Resource.Id.license_hint);
			licenseHint.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
			// The platform hint is followed by a space and the localized help text. pos marks
			// where the help text starts, so the URL span covers only that appended part.
			// LinkMovementMethod is what makes the span clickable.
			var hintText = new SpannableStringBuilder(GetPlatformLicenseHint() + " ");
			int pos = hintText.Length();
			hintText.Append(L(Resource.String.widget_help));
			hintText.SetSpan(new URLSpan("https://timetracker.example/faq?topic=pro_version"), pos, hintText.Length(), SpanTypes.InclusiveExclusive);
			licenseHint.TextFormatted = hintText;
			licenseKeyText = dialog.FindViewById<TextInputEditText>(Resource.Id.license_key_text);

			durable_btn = dialog.FindViewById<MaterialButton>(Resource.Id.durable_btn);
			// The button is disabled while a purchase flow runs, to prevent a second launch.
			// Without product details it either opens the gumroad product page or, when that
			// option is off, retries loading.
			durable_btn.Click += async (_, _) =>
			{
				if (durableProductDetails != null)
				{
					durable_btn.Enabled = false;
					await GoogleBillingHelper.Instance.PurchaseIap(Activity, durableProductDetails);
					durable_btn.Enabled = true;
				}
				else if (GoogleBillingHelper.ShowGumroadOption)
					GumroadHelper.Product.OpenPage();
				else
					await LoadIapInfo(dialog);
			};
			// The first text has no price, and LoadIapInfo rewrites it once details arrive.
			SetBuyButtonText(durable_btn, Resource.String.widget_pro_version, null);

			subscription_btn = dialog.FindViewById<MaterialButton>(Resource.Id.monthly_btn);
			subscription_btn.Click += async (_, _) =>
			{
				// A null subscriptionProductDetails means the subscription is already owned or
				// could not be loaded, so the click opens the store's subscription management page
				// instead of a purchase.
				if (subscriptionProductDetails == null)
					LaunchUri("https://play.google.com/store/account/subscriptions?sku=pro_version_monthly&package=zenvafen.workinghours");
				else
				{
					subscription_btn.Enabled = false;
					await GoogleBillingHelper.Instance.PurchaseIap(Activity, subscriptionProductDetails);
					subscription_btn.Enabled = true;
				}
			};
			SetBuyButtonText(subscription_btn, Resource.String.widget_pro_version_monthly, null);

			FillProVersionPage(
			[
				Tuple.Create(Resource.Drawable.progress_pro, Resource.String.feat_num_sessions),
				Tuple.Create(Resource.Drawable.ic_use_pomodoro, Resource.String.widget_use_pomodoro),
				Tuple.Create(Resource.Drawable.ic_note_fill, Resource.String.work_unit_note),
				Tuple.Create(Resource.Drawable.amp_stories, Resource.String.work_unit_label),
				Tuple.Create(Resource.Drawable.ic_quantity, Resource.String.work_unit_quantity),
				Tuple.Create(Resource.Drawable.ic_calc_money, Resource.String.report_calculate_income),
				Tuple.Create(Resource.Drawable.ic_calendar, Resource.String.settings_import_schedule),
				Tuple.Create(Resource.Drawable.ic_green_sticker, Resource.String.feat_set_overwork),
				Tuple.Create(Resource.Drawable.ic_baseline_schedule_24, Resource.String.feat_overwork_summary),
			], dialog.FindViewById<LinearLayout>(Resource.Id.licenseLayout), 4, true);
			// monthlyPanel is assigned inline here because LoadIapInfo later hides it on the
			// gumroad path.
			FillProVersionPage([Tuple.Create(Resource.Drawable.ic_no_ads, Resource.String.widget_pro_version_monthly)], monthlyPanel = dialog.FindViewById<LinearLayout>(Resource.Id.monthlyPanel), 1, true);
			// The task is not awaited, so the sheet appears at once with both buttons disabled
			// until loading finishes.
			LoadIapInfo(dialog);
			return dialog;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The handler is removed in OnDestroy, so the static event does not keep calling a
			// destroyed fragment.
			GoogleBillingHelper.DismissDialog += GoogleBillingHelper_DismissDialog;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			GoogleBillingHelper.DismissDialog -= GoogleBillingHelper_DismissDialog;
		}

		private void GoogleBillingHelper_DismissDialog(object sender, EventArgs e) => DismissAllowingStateLoss();

		private async Task LoadIapInfo(BottomSheetDialog dialog)
		{
			// Both buttons stay disabled until the end of the try block. On the gumroad path no
			// durable product is requested.
			durable_btn.Enabled = subscription_btn.Enabled = false;
			bool gumroad = Arguments.GetBoolean("gumroad");
			durableProductDetails = gumroad ? null : await GoogleBillingHelper.Instance.LoadDurableIap();
			try
			{
				SetBuyButtonText(durable_btn, Resource.String.widget_pro_version, durableProductDetails?.GetOneTimePurchaseOfferDetails()?.FormattedPrice);
				// The compound OR makes the static flag true for good once any sheet is opened
				// with the gumroad argument. For example, if the flag is false and gumroad is
				// true, the flag becomes true and this branch runs, and later sheets shown without
				// the argument also take this branch.
				if (GoogleBillingHelper.ShowGumroadOption |= gumroad)
				{
					durable_btn.Text = L(Resource.String.widget_buy_on_gumroad);
					monthlyPanel.Visibility = licenseHint.Visibility = ViewStates.Gone;
					var layout = dialog.FindViewById<TextInputLayout>(Resource.Id.license_key_layout);
					layout.Visibility = ViewStates.Visible;
					// Tapping the end icon of the license field calls OnClick, which validates the
					// entered key.
					layout.SetEndIconOnClickListener(this);
				}
				else
				{
					// The comparison with true means only a definite true counts as owned. Any
					// other result falls through to loading the offer.
					if (await GoogleBillingHelper.Instance.HasSubscriptionPurchase(MonthlySku) == true)
					{
						subscriptionProductDetails = null;
						subscription_btn.Text = L(Resource.String.widget_already_purchased);
					}
					else
					{
						subscriptionProductDetails = await GoogleBillingHelper.Instance.LoadSubscription(MonthlySku);
						// The price comes from the first pricing phase of the first offer. A null
						// anywhere in the chain leaves the price null, and the button then shows
						// no price.
						SetBuyButtonText(subscription_btn, Resource.String.widget_pro_version_monthly,
							subscriptionProductDetails?.GetSubscriptionOfferDetails()?.FirstOrDefault()?.PricingPhases?.PricingPhaseList?.FirstOrDefault()?.FormattedPrice);
					}
				}
				durable_btn.Enabled = subscription_btn.Enabled = true;
			}
			catch(ObjectDisposedException) { }
		}

		/// <summary>
		/// The button gets two lines: the title plus a newline in bold at 1.3 times the size, then
		/// the platform sentence ending in "*". A non-null price is appended in brackets, for
		/// example "… Android* (4.99)". The spans are set before the append with an exclusive end,
		/// so the appended text stays plain.
		/// </summary>
		private static void SetBuyButtonText(MaterialButton button, int titleId, string price)
		{
			string text = string.Format(L(Resource.String.widget_this_allows_to_platform), IsChromeOS ? "ChromeOS" : "Android") + "*";
			if (price != null)
				text += $" ({price})";
			SpannableStringBuilder builder = new SpannableStringBuilder(L(titleId) + "\n");
			builder.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, builder.Length(), SpanTypes.InclusiveExclusive);
			builder.SetSpan(new RelativeSizeSpan(1.3f), 0, builder.Length(), SpanTypes.InclusiveExclusive);
			builder.Append(text);
			// Multi-line mode must be set, or the newline between title and sentence would not
			// show.
			button.SetSingleLine(false);
			button.TextFormatted = builder;
		}


		/// <summary>
		/// The method is async void because it implements the click interface. The progress dialog
		/// covers the license check, and the sheet closes only if the check turned on the pro
		/// version.
		/// </summary>
		public async void OnClick(View v)
		{
			MyProgressDialog.Show(ChildFragmentManager, "Validating license…");
			await GumroadHelper.CheckLicense(licenseKeyText.Text);
			MyProgressDialog.DismissDialog();
			if (Settings.IsProVersion)
				DismissAllowingStateLoss();
		}
	}
}
