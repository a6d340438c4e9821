/*
 * Holds one calendar appointment for a list. DurationString puts start and end times on two lines
 * and adds the end date only when the appointment ends on another day.
 */
using System;
using Android.Graphics;

namespace WorkingHours;

sealed class AppointmentEntry : ListEntry
{
	public AppointmentType Type { get; set; }
	public string DurationString => Helper.FormatTime(Start) + "\n" + (Start.Date == End.Date ? "" : Helper.FormatDate(End) + " ") + Helper.FormatTime(End);
	public string ID { get; set; }
	public string UID => ID + Start.Ticks.ToString() + End.Ticks.ToString() + Title;
	public string Title { get; set; }
	public string Details { get; set; }
	public string CalendarName { get; set; }
	public DateTime End { get; set; }
	public Color Color { get; set; }
}
