/*
 * Keeps items in ascending CompareTo order by ignoring any caller-supplied insert index and
 * placing each item at the position SearchIndex returns. RearrangeItem moves an item back into
 * place after its sort key changes. AddRange and InitWithRange handle batches. Insert with an
 * explicit index always throws.
 */
using System.Collections.Specialized;

namespace MeltaRo;

internal sealed partial class SortedObservableCollection<T> : ObservableRangeCollection<T> where T : IComparable<T>
{
    private const string _ErrorMessage = "Inserting and moving an item using an explicit index are not support by sorted observable collection";

    public void RearrangeItem(T item)
    {
        if (item == null || Count < 2) return;

        var fromIndex = IndexOf(item);
        if (fromIndex == -1) return;

        // Passing fromIndex lets the search skip the item's own current slot.
        var toIndex = SearchIndex(item, 0, Count - 1, fromIndex);
        // if we move ourselves upward, everything gets moved up for the removal as well
        // therefore we need to compensate for that to actually move the correct spot 
        var targetIndex = toIndex > fromIndex ? toIndex - 1 : toIndex;
        if (fromIndex == targetIndex) return;

        Move(fromIndex, targetIndex);
    }

    protected override void InsertItem(int index, T item)
    {
        // The requested index is discarded, so both Add and Insert from the base class land in
        // sorted order.
        index = SearchIndex(item, 0, Count - 1);

        base.InsertItem(index, item);
    }

    private int SearchIndexByIteration(int lowIndex, int highIndex, T item, int? ignoreIndex = null)
    {
        for (var i = lowIndex; i <= highIndex; i++)
        {
            if (ignoreIndex == i) continue;
            if (item!.CompareTo(this[i]) < 0)
            {
                return i;
            }
        }

        // If no larger item is found, the new item goes at the end.
        return Count;
    }

    public void InitWithRange(IReadOnlyList<T> list, bool sorted)
    {
        // Writing to Items directly skips the per-item InsertItem and its notifications, and a
        // single Reset is raised afterwards. With sorted true, the caller's order is trusted
        // as-is.
        Items!.Clear();

        if (list.Count != 0)
        {
            Items!.InsertRange(0, sorted ? list : list.Order().ToList());
        }

        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public override void AddRange(IEnumerable<T> collection)
    {
        // For an ICollection, Count avoids enumerating the sequence; any other sequence is
        // enumerated once by Any.
        if (collection is ICollection<T> c)
        {
            if (c.Count == 0) return;
        }
        else if (!collection.Any()) return;

        CheckReentrancy();

        if (Count == 0)
        {
            InsertRange(0, collection.Order().ToList());

            return;
        }

        // Each new item is placed relative to the existing items only. Items that share a target
        // are sorted and inserted together as a block.
        var startIndexGroups = collection.GroupBy(x => SearchIndex(x, 0, Count - 1)).OrderBy(x => x.Key);

        var shiftIndex = 0;

        foreach (var grp in startIndexGroups)
        {
            var items = grp.Order().ToList();
            InsertRange(grp.Key + shiftIndex, items);

            // Earlier blocks push later positions down. For example, with groups at keys 0 and 2,
            // where the first holds 2 items, the second block goes in at index 4.
            shiftIndex += items.Count;
        }
    }

    /// <summary>
    /// Because `new` hides the base Insert, this applies only when the call goes through this type.
    /// </summary>
    [Obsolete(_ErrorMessage)]
    public new void Insert(int index, T item)
    {
        throw new NotSupportedException(_ErrorMessage);
    }
}
