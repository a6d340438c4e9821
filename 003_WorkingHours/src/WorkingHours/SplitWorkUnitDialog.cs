/*
 * A dialog for splitting one work unit at a chosen time. Only the unit's ID travels in Arguments,
 * and the unit is looked up again in DatabaseHelper.AllWorkUnits. The slider runs from the unit's
 * start to its end in minutes of the day. OnValueChange turns the position into a fraction,
 * sliderPosition, and shows the two resulting durations. The positive button passes that fraction
 * to ListManager.SplitWorkUnit, and the label formatter shows slider values as clock times.
 */
using System;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Dialog;
using Google.Android.Material.Slider;
using Google.Android.Material.TextField;

using static MeltaRo.Tools;
using static MeltaRo.Localized;

namespace WorkingHours
{
	sealed class SplitWorkUnitDialog : AndroidX.Fragment.App.DialogFragment, ILabelFormatter
	{
		WorkUnit workUnit;
		double sliderPosition;
		TextView duration1, duration2;

		public static SplitWorkUnitDialog NewInstance(WorkUnit workUnit)
		{
			var bundle = new Bundle(1).WithLong("workUnitId", workUnit.WorkUnitId);
			return new SplitWorkUnitDialog { Arguments = bundle };
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var layout = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.split_work_unit, null!);
			// The ID is stored as a long but cast to int for the dictionary lookup.
			DatabaseHelper.AllWorkUnits.TryGetValue((int)Arguments.GetLong("workUnitId"), out workUnit);
			duration1 = layout.FindViewById<TextView>(Resource.Id.duration1);
			duration2 = layout.FindViewById<TextView>(Resource.Id.duration2);
			layout.FindViewById<TextView>(Resource.Id.time1).Text = Helper.FormatTime(workUnit.Start);
			layout.FindViewById<TextView>(Resource.Id.time2).Text = Helper.FormatTime(workUnit.End);
			Slider slider = layout.FindViewById<Slider>(Resource.Id.splitSlider);
			slider.SetLabelFormatter(this);
			// The assignments run right to left, so ValueFrom is set first and the slider starts
			// at the unit's start. For example, 09:00 gives 540 and an end of 17:30 gives 1050.
			slider.Value = slider.ValueFrom = (float)workUnit.Start.TimeOfDay.TotalMinutes;
			slider.ValueTo = (float)workUnit.End.TimeOfDay.TotalMinutes;
			AddOnChangeListener(slider, OnValueChange);
			OnValueChange(slider);
			return new MaterialAlertDialogBuilder(Activity).SetNegativeButton(Resource.String.alert_cancel).SetPositiveButton(Resource.String.alert_split, (_, _) =>
			{
				ListManager.SplitWorkUnit(workUnit, sliderPosition);
			}).SetView(layout).Create();
		}

		void OnValueChange(Slider slider)
		{
			// The fraction runs from 0 at the start to 1 at the end. With the range 540 to 1050
			// and a value of 795, it is (795-540)/(1050-540) = 0.5. An 8h30 Duration then gives a
			// first part of 4h15, trimmed to whole seconds.
			sliderPosition = (slider.Value - slider.ValueFrom) / (slider.ValueTo - slider.ValueFrom);
			var time = MeltaRo.Tools.Trim(workUnit.Duration.Multiply(sliderPosition), TimeSpan.TicksPerSecond);
			duration1.Text = L(Resource.String.work_unit_duration) + " 1: " + Helper.FormatTimeSpan(time);
			// The second part is the remainder of Duration, so the two shown durations always add
			// up to the whole.
			duration2.Text = L(Resource.String.work_unit_duration) + " 2: " + Helper.FormatTimeSpan(workUnit.Duration - time);
		}

		/// <summary>
		/// A value in minutes is added to today's date for formatting as a time, so 795 shows as
		/// 13:15.
		/// </summary>
		public string GetFormattedValue(float value)
		{
			return Helper.FormatTime(DateTime.Today + TimeSpan.FromMinutes(value));
		}
	}
}
