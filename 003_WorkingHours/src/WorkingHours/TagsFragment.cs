/*
 * Shows the shared tag collection from DatabaseHelper.Tags in a RecyclerView and keeps the list in
 * step with it through the collection's CollectionChanged event for as long as the view exists. A
 * tap opens TagActivity for that tag, and the floating add button opens TagActivity with no tag. A
 * long press does two things: it opens a duplicate/delete context menu and it starts a drag.
 * Finished moves go to Helper.MoveTagInList. The handler attached in OnCreateView has to be
 * detached in OnDestroyView, because the collection is shared state that does not belong to this
 * fragment.
 */
namespace WorkingHours;

using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using MeltaRo;

internal sealed class TagsFragment : Fragment,
    IItemTouchHelperAdapter,
    RecyclerViewClickListener2,
    RecyclerViewClickListener
{
    /// <summary>
    /// The adapter is built from this same collection, so the adapter positions passed to the click
    /// handlers can be used directly as indices into it.
    /// </summary>
    SortedObservableCollection<Tag> tagList = DatabaseHelper.Tags;
    LinearLayout? noItemsWrapper;
    RecyclerView? recyclerView;
    DragItemTouchHelper? itemTouchHelper;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View? view = inflater.Inflate(Resource.Layout.fragment_tags, container, false);

        this.noItemsWrapper = view.FindViewById<LinearLayout>(Resource.Id.no_items_wrapper)!;
        view.FindViewById<TextView>(Resource.Id.no_items)!.Text = Helper.GetNoTagsText();
        // Subscribing here keeps the empty-state view and the RecyclerView updated on every add,
        // remove or move in the shared tag list.
        this.tagList.CollectionChanged += this.List_CollectionChanged;

        this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.tagList)!;
        this.recyclerView.HasFixedSize = true;
        this.recyclerView.SetAdapter(new TagListAdapter(this.tagList, this));
        this.itemTouchHelper = new DragItemTouchHelper(new LongPressTouchHelperCallback(this));
        this.itemTouchHelper.AttachToRecyclerView(this.recyclerView);

        var fab = view.FindViewById<ExtendedFloatingActionButton>(Resource.Id.fabAdd)!;
        fab.Click += (_, _) => this.StartActivity(new Intent(this.Activity, typeof(TagActivity)));

        // The bottom padding is the inset plus the FAB size plus one margin above and one below
        // it, so the last row can scroll clear of the button. For example, with a 48 px inset, a
        // 140 px FAB and a 42 px margin the padding is 48 + 140 + 84 = 272 px.
        Tools.SetWindowInsetsListener(this.recyclerView, (v, insets) =>
        {
            float fabSize = this.Resources!.GetDimension(Resource.Dimension.fab_size);
            int marginPx = Tools.DpToPxRounded(16f);
            v.SetPadding(insets.Left, 0, insets.Right, (int)(insets.Bottom + fabSize + (marginPx * 2)));

            var lp = (ViewGroup.MarginLayoutParams)fab.LayoutParameters!;
            lp.RightMargin = insets.Right + marginPx;
            lp.LeftMargin = insets.Left + marginPx;
            lp.BottomMargin = insets.Bottom + marginPx;
            // The parameters are assigned back so the changed margins take effect.
            fab.LayoutParameters = lp;
        });

        // This sets the empty-state visibility once at creation; after that,
        // List_CollectionChanged keeps it current.
        this.CheckForNoItems();

        return view;
    }

    public override void OnDestroyView()
    {
        this.tagList.CollectionChanged -= this.List_CollectionChanged;
        // Detaching the adapter lets go of the adapter and this fragment, which was passed to it
        // as its click listener.
        this.recyclerView!.SetAdapter(null);
        base.OnDestroyView();
    }

    public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        Tag tag = this.tagList[position];
        this.StartActivity(new Intent(this.Activity, typeof(TagActivity)).PutExtra("tag", tag.TagId));
    }

    public void OnLongItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        var tag = this.tagList[position];

        // The menu callback captures the tag read at the moment of the long press, so duplicate or
        // delete acts on that tag.
        var anchor = Tools.ShowContextMenu(viewHolder.ItemView, Resource.Menu.tag_context, (_, e) =>
        {
            if (e.Item!.ItemId == Resource.Id.duplicate)
                ListManager.DuplicateTag(tag);
            else if (e.Item.ItemId == Resource.Id.delete)
                DatabaseHelper.TryDeleteTag(tag);
        });

        // The value returned by ShowContextMenu is handed to the drag helper, so one long press
        // both shows the menu and begins a drag.
        this.itemTouchHelper!.StartDrag(viewHolder, anchor);
    }

    void CheckForNoItems()
    {
        // The "no tags" wrapper is visible only when the collection is empty.
        this.noItemsWrapper!.Visibility = Tools.SetVisible(this.tagList.Count == 0);
    }

    void List_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        this.CheckForNoItems();
        // The adapter is notified after the empty-state check so the RecyclerView reflects this
        // exact change.
        e.HandleCollectionChange(this.recyclerView!);
    }

    public void ScrollToTop() => this.recyclerView!.ScrollToPosition(0);

    /// <summary>
    /// Called by the drag helper while a row is dragged; the reorder itself happens in
    /// Helper.MoveTagInList.
    /// </summary>
    public void OnItemMove(int fromPosition, int toPosition) => Helper.MoveTagInList(fromPosition, toPosition);
}
