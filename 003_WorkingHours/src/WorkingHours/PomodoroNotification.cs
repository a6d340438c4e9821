/*
 * Holds a notification's heading, text and id, and picks the continue-button label from the next
 * item's type.
 */
using MeltaRo;

namespace WorkingHours;

internal sealed class PomodoroNotification
{
    public string Heading { get; set; }

    public string Text { get; set; }

    public string NotificationId { get; set; }

    public PomodoroItemType NextItemType { get; set; }

    public string ContinueButtonText
    {
        get
        {
            // Break gives the start-break key; any other type gives start-session.
            return Localized.L(NextItemType == PomodoroItemType.Break ? "FocusSession_StartBreak" : "FocusSession_StartSession");
        }
    }
}
