// Stands in for AndroidX.CardView.Widget: CardView, a frame with a card background colour.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace AndroidX.CardView.Widget
{
    [Register("androidx/cardview/widget/CardView")]
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context) { }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal ColorStateList CardBackgroundColor { get; private set; }

        /// <summary>
        /// Only stored here; AndroidX also paints the card's background with it.
        /// </summary>
        public void SetCardBackgroundColor(int color) => CardBackgroundColor = ColorStateList.ValueOf(new Color(color));
    }
}
