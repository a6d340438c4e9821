/*
 * Shows the shared project collection from DatabaseHelper.Projects in a RecyclerView, following
 * the same pattern as the tag list. A tap opens TaskActivity for the project. A long press opens a
 * duplicate/delete menu, starts a drag, and passes moves to Helper.MoveTaskInList. The add button
 * calls Helper.TryAddTask, and there is no empty-state view. The CollectionChanged handler
 * attached in OnCreateView is detached in OnDestroyView.
 */
namespace WorkingHours;

using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using MeltaRo;

internal sealed class TasksFragment : Fragment,
    IItemTouchHelperAdapter,
    RecyclerViewClickListener2,
    RecyclerViewClickListener
{
    /// <summary>
    /// The adapter below is built from this collection, which is why click positions index straight
    /// into it.
    /// </summary>
    SortedObservableCollection<Project> taskList = DatabaseHelper.Projects;
    RecyclerView? recyclerView;
    DragItemTouchHelper? itemTouchHelper;

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View? view = inflater.Inflate(Resource.Layout.fragment_tasks, container, false);

        // Without this subscription, changes made elsewhere to the shared project list would not
        // reach the RecyclerView.
        this.taskList.CollectionChanged += this.List_CollectionChanged;

        this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.taskList)!;
        this.recyclerView.HasFixedSize = true;
        this.recyclerView.SetAdapter(new TaskListAdapter(this.taskList, this));
        this.itemTouchHelper = new DragItemTouchHelper(new LongPressTouchHelperCallback(this));
        this.itemTouchHelper.AttachToRecyclerView(this.recyclerView);

        var fab = view.FindViewById<ExtendedFloatingActionButton>(Resource.Id.fabAdd)!;
        fab.Click += (_, _) => Helper.TryAddTask();

        Tools.SetWindowInsetsListener(this.recyclerView, (v, insets) =>
        {
            float fabSize = this.Resources!.GetDimension(Resource.Dimension.fab_size);
            int marginPx = Tools.DpToPxRounded(16f);
            // The bottom padding is the inset plus the FAB height plus a margin on each side, so
            // the last row can scroll above the add button.
            v.SetPadding(insets.Left, 0, insets.Right, (int)(insets.Bottom + fabSize + (marginPx * 2)));

            var lp = (ViewGroup.MarginLayoutParams)fab.LayoutParameters!;
            lp.RightMargin = insets.Right + marginPx;
            lp.LeftMargin = insets.Left + marginPx;
            lp.BottomMargin = insets.Bottom + marginPx;
            fab.LayoutParameters = lp;
        });

        return view;
    }

    public override void OnDestroyView()
    {
        this.taskList.CollectionChanged -= this.List_CollectionChanged;
        // Clearing the adapter releases the reference the adapter holds to this fragment as its
        // listener.
        this.recyclerView!.SetAdapter(null);
        base.OnDestroyView();
    }

    public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        Project task = this.taskList[position];
        // The project's ProjectId is sent under the "task" extra key.
        this.StartActivity(new Intent(this.Activity, typeof(TaskActivity)).PutExtra("task", task.ProjectId));
    }

    public void OnLongItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        var task = this.taskList[position];

        // This reuses the tag context menu resource; only its duplicate and delete items are
        // handled here.
        var anchor = Tools.ShowContextMenu(viewHolder.ItemView, Resource.Menu.tag_context, (_, e) =>
        {
            if (e.Item!.ItemId == Resource.Id.duplicate)
                ListManager.DuplicateTask(task);
            else if (e.Item.ItemId == Resource.Id.delete)
                DatabaseHelper.TryDeleteTask(task);
        });

        this.itemTouchHelper!.StartDrag(viewHolder, anchor);
    }

    /// <summary>
    /// Forwards each change to the RecyclerView so rows are inserted, removed or moved to match the
    /// collection.
    /// </summary>
    void List_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        e.HandleCollectionChange(this.recyclerView!);

    public void ScrollToTop() => this.recyclerView!.ScrollToPosition(0);

    /// <summary>
    /// The drag helper calls this when a row moves; Helper.MoveTaskInList performs the reorder.
    /// </summary>
    public void OnItemMove(int fromPosition, int toPosition) => Helper.MoveTaskInList(fromPosition, toPosition);
}
