// Stands in for Android.Manifest: the names of the permissions the app asks for.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
        }
    }
}
