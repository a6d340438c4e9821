// The device's record of what pops up over the screen: toasts shown, and menus shown as popups.
namespace Device
{
    public static partial class Device
    {
        /// <summary>The texts of the toasts shown, oldest first.</summary>
        public static List<string> Toasts { get; } = new();

        /// <summary>The menus shown as popups (PopupMenu), newest last. The owner adds its menu on Show and
        /// removes it on dismiss; the device picks an item with IMenu.PerformIdentifierAction.</summary>
        public static List<Android.Views.IMenu> Popups { get; } = new();
    }
}
