/*
 * A list dialog for choosing calendars to exclude. The caller must set Calendars before showing
 * it. Each row tap flips its checkbox and immediately toggles that calendar's ID through
 * CalendarHelper, so the OK button only closes the dialog. Calendars is not saved in the fragment
 * state, so after recreation it is null and OnResume dismisses the dialog.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using MeltaRo;

using static MeltaRo.Tools;

namespace WorkingHours
{
	sealed class SelectCalendarsDialog : AndroidX.Fragment.App.DialogFragment
	{
		ListView calendarList;

		public List<CalendarWrapper> Calendars { get; set; }

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.select_calendars_dialog, null!);
			calendarList = view.FindViewById<ListView>(Resource.Id.calendarList);
			calendarList.ItemClick += CalendarList_ItemClick;
			return new MaterialAlertDialogBuilder(Activity).SetView(view).SetTitle(Resource.String.settings_exclude_calendars)
					.SetPositiveButton(Resource.String.alert_ok).Create();
		}

		private void CalendarList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			CheckBox v = e.View.FindViewById<CheckBox>(Resource.Id.checkbox);
			v.Checked = !v.Checked;
			// e.Position indexes Calendars directly, which holds because the adapter is built from
			// the same list.
			CalendarHelper.ToggleCalendarID(Calendars[e.Position].ID);
		}

		public override void OnResume()
		{
			base.OnResume();
			if (Calendars == null)
			{
				DismissAllowingStateLoss();
				return;
			}
			// The adapter is attached in OnResume, after the null check, not when the dialog is
			// created.
			calendarList.Adapter = new CalendarSpinnerAdapter(Activity, Calendars);
		}
	}

	sealed class CalendarSpinnerAdapter : ArrayAdapter<CalendarWrapper>
	{
		/// <summary>
		/// The checkbox serves as the adapter's text view, so the base class writes each item's
		/// string into it, and GetView then overwrites the text with the calendar's Name.
		/// </summary>
		public CalendarSpinnerAdapter(Context context,  IList<CalendarWrapper> calendars) : base(context, Resource.Layout.calendar_item, Resource.Id.checkbox, calendars) { }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var calendar = GetItem(position);
			View view = base.GetView(position, convertView, parent);
			CheckBox v = view.FindViewById<CheckBox>(Resource.Id.checkbox);
			v.Text = calendar.Name;
			v.Checked = calendar.IsSelected;
			v.SetMaxLines(2);
			// The checkbox's compound drawables are tinted with the calendar's own colour.
			v.CompoundDrawableTintList = ColorHelper.ToColorStateList(calendar.Color);
			return view;
		}
	}
}
