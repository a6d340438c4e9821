// Stands in for Material's alert dialog builder (Google.Android.Material.Dialog): AppCompat's
// AlertDialog.Builder whose setters return the Material builder, with background insets.
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.App;

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AlertDialog.Builder
    {
        /// <summary>
        /// Unlike Material, the context gets no Material alert dialog theme overlay here.
        /// </summary>
        public MaterialAlertDialogBuilder(Context context) : base(context)
        {
        }

        public MaterialAlertDialogBuilder(Context context, int overrideThemeResId) : base(context, overrideThemeResId)
        {
        }

        /// <summary>The space between the dialog's background and the window's top and bottom, in pixels.</summary>
        public int BackgroundInsetTop { get; private set; }
        public int BackgroundInsetBottom { get; private set; }

        /// <summary>
        /// The insets are only kept; unlike Material, the built dialog's background is not inset by
        /// them.
        /// </summary>
        public MaterialAlertDialogBuilder SetBackgroundInsetTop(int backgroundInsetTop)
        {
            BackgroundInsetTop = backgroundInsetTop;
            return this;
        }

        public MaterialAlertDialogBuilder SetBackgroundInsetBottom(int backgroundInsetBottom)
        {
            BackgroundInsetBottom = backgroundInsetBottom;
            return this;
        }

        public override MaterialAlertDialogBuilder SetTitle(string title) => (MaterialAlertDialogBuilder)base.SetTitle(title);
        public override MaterialAlertDialogBuilder SetTitle(int titleId) => (MaterialAlertDialogBuilder)base.SetTitle(titleId);
        public override MaterialAlertDialogBuilder SetMessage(string message) => (MaterialAlertDialogBuilder)base.SetMessage(message);
        public override MaterialAlertDialogBuilder SetMessage(int messageId) => (MaterialAlertDialogBuilder)base.SetMessage(messageId);
        public override MaterialAlertDialogBuilder SetView(View view) => (MaterialAlertDialogBuilder)base.SetView(view);
        public override MaterialAlertDialogBuilder SetCancelable(bool cancelable) => (MaterialAlertDialogBuilder)base.SetCancelable(cancelable);
        public override MaterialAlertDialogBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetItems(items, handler);
        public override MaterialAlertDialogBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetPositiveButton(text, handler);
        public override MaterialAlertDialogBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetPositiveButton(textId, handler);
        public override MaterialAlertDialogBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNegativeButton(text, handler);
        public override MaterialAlertDialogBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNegativeButton(textId, handler);
        public override MaterialAlertDialogBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNeutralButton(text, handler);
        public override MaterialAlertDialogBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => (MaterialAlertDialogBuilder)base.SetNeutralButton(textId, handler);
    }
}
