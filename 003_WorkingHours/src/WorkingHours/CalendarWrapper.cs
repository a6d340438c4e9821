/*
 * Wraps a calendar for selection. The name gets its owner's name in parentheses, a fixed color
 * replaces a null or empty hex color, and IDs in HiddenCalendars count as unselected.
 */
using System;
using Android.Graphics;
using MeltaRo;

namespace WorkingHours;

sealed class CalendarWrapper
{
    public CalendarWrapper()
    { }

    public CalendarWrapper(MicrosoftCalendar cal)
    {
        ID = cal.id;
        Name = cal.name + (cal.owner?.name is string ownerName ? " (" + ownerName + ")" : "");
        Color = Tools.GetColor(string.IsNullOrEmpty(cal.hexColor) ? "#5875F7" : cal.hexColor);
    }

    public string Name { get; set; }
    public bool IsSelected => !Settings.HiddenCalendars.Contains(ID);
    public Color Color { get; set; }
    public string ID { get; set; }
}
