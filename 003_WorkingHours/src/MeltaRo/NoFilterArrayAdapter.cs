using Android.Widget;
using Java.Lang;

namespace MeltaRo
{
    internal class NoFilterArrayAdapter : ArrayAdapter<string>
    {
        private sealed class KNoFilter : Filter
        {
            /// <summary>
            /// Publishing nothing leaves the adapter's entries unchanged after filtering.
            /// </summary>
            protected override void PublishResults(ICharSequence arg0, FilterResults arg1)
            {
            }
        }
    }
}
