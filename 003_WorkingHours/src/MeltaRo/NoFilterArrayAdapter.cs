/*
 * An array adapter whose filter never changes what it holds, so an attached dropdown keeps
 * offering every string it was constructed with.
 */
using Android.Widget;
using Java.Lang;

namespace MeltaRo
{
    /// <summary>
    /// Lists all its items whatever was typed; the anchor's Tag is the selected index.
    /// </summary>
    internal class NoFilterArrayAdapter : ArrayAdapter<string>
    {
        /// <summary>
        /// The anchor view passed to the constructor, exposed to subclasses.
        /// </summary>
        protected readonly Android.Views.View autoCompleteTextView;

        public NoFilterArrayAdapter(Android.Views.View anchor, int resource, int textViewResourceId, IList<string> objects) : base(anchor.Context!, resource, textViewResourceId, objects)
            => autoCompleteTextView = anchor;

        /// <summary>
        /// Each access builds a fresh filter.
        /// </summary>
        public override Filter Filter => new KNoFilter();

        private sealed class KNoFilter : Filter
        {
            /// <summary>
            /// Returns empty results without reading the constraint.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence? constraint) => new();

            /// <summary>
            /// Does nothing, so the adapter's items stay as given.
            /// </summary>
            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
            }
        }
    }
}
