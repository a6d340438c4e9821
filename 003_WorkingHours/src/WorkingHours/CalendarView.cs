/*
 * Declares two RecyclerView view holders that only wrap the view they receive, and three spinner
 * adapters that differ only in name, each fixing the base layout to list_item_spinner and its
 * third argument to 0.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace WorkingHours;

internal sealed class TaskViewHolder(View view)
    : RecyclerView.ViewHolder(view)
{
}

internal sealed class TagViewHolder(View view)
    : RecyclerView.ViewHolder(view)
{
}

/// <summary>
/// The activity and options list go straight to the base constructor, unchanged.
/// </summary>
internal sealed class ProjectSpinnerAdapter(Activity activity, List<string> options)
    : MeltaRo.NoFilterArrayAdapter(activity,
        Resource.Layout.list_item_spinner, 0, options)
{
}

internal sealed class TagSpinnerAdapter(Activity activity, List<string> options)
    : MeltaRo.NoFilterArrayAdapter(activity,
        Resource.Layout.list_item_spinner, 0, options)
{
}

internal sealed class LocationsAdapter(Activity activity, List<string> options)
    : MeltaRo.NoFilterArrayAdapter(activity,
        Resource.Layout.list_item_spinner, 0, options)
{
}
