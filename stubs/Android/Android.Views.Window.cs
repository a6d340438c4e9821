// Stands in for Android.Views.Window (written with the activities, area A2): the window of an
// activity or dialog; its decor view holds the content frame (android.R.id.content).
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var decor = new FrameLayout(context);
            decor.AddView(Content = new FrameLayout(context) { Id = Android.Resource.Id.Content });
            DecorView = decor;
        }

        public View DecorView { get; }

        internal FrameLayout Content { get; }
    }
}
