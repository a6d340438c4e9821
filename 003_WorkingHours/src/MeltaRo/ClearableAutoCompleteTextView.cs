/*
 * Autocomplete text field that shows a drawable at its right end and empties its text when a touch
 * is released over that drawable. Each constructor runs Init, which loads the drawable from the
 * static ClearDrawableResource, so that id must be set before any instance is created. Init also
 * registers the view as its own touch listener.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MeltaRo;

namespace MeltaRo
{
    [Register("meltaro.ClearableAutoCompleteTextView")]
    public class ClearableAutoCompleteTextView : AutoCompleteTextView, View.IOnTouchListener
    {
        Drawable imgClearButton;
        public static int ClearDrawableResource { get; set; }

        public ClearableAutoCompleteTextView(Context context)
           : base(context)
        {
            Init();
        }

        public ClearableAutoCompleteTextView(Context context, IAttributeSet attrs, int defStyle)
           : base(context, attrs, defStyle)
        {
            Init();
        }

        public ClearableAutoCompleteTextView(Context context, IAttributeSet attrs)
           : base(context, attrs)
        {
            Init();
        }

        void Init()
        {
            imgClearButton = Resources.GetDrawable(ClearDrawableResource, Context.Theme);
            SetCompoundDrawablesWithIntrinsicBounds(null, null, imgClearButton, null);
            SetOnTouchListener(this);
        }

        public bool OnTouch(View v, MotionEvent ev)
        {
            // Index 2 of the compound drawables is the right-hand one set in Init, and only the
            // release of a touch is checked.
            if (GetCompoundDrawables()[2] != null && ev.Action == MotionEventActions.Up)
            {

                // For example, with width 500, right padding 16 and an icon 48 wide, any release
                // at x above 436 clears the text.
                if (ev.GetX() > (Width - PaddingRight - imgClearButton.IntrinsicWidth))
                    Text = string.Empty;
            }
            // Returning false leaves the event unconsumed, so normal text editing still receives
            // it.
            return false;
        }
    }
}
