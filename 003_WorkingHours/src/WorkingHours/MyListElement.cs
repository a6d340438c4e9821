/*
 * RelativeLayout for list rows whose children never receive touch events, because the layout takes
 * every touch itself. The Register name lets XML layouts refer to it, and the three constructors
 * cover creation from code and inflation.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.Content;
using Google.Android.Material.Button;
using Android.Widget;

namespace WorkingHours
{
    [Register("zenvafen.workinghours.MyListElement")]
    public class MyListElement : RelativeLayout
    {
        public MyListElement(Context context) : base(context) { }
        public MyListElement(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MyListElement(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return true;
        }
    }
}
