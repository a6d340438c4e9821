using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MeltaRo;

/// <summary>
/// An ObservableCollection that inserts a range with one notification.
/// </summary>
internal class ObservableRangeCollection<T> : ObservableCollection<T>
{
	protected new List<T> Items => (List<T>)base.Items;

	public virtual void AddRange(IEnumerable<T> collection) => InsertRange(Count, collection.ToList());

	protected void InsertRange(int index, List<T> items)
	{
		if (items.Count == 0) return;
		CheckReentrancy();
		Items.InsertRange(index, items);
		OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
		OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
	}
}

internal sealed partial class SortedObservableCollection<T>
{
	/// <summary>
	/// The index where item belongs between low and high: after its equals, before the first
	/// greater item. With ignoreIndex (the item's own place) the items are walked one by one.
	/// </summary>
	int SearchIndex(T item, int low, int high, int? ignoreIndex = null)
	{
		if (ignoreIndex != null) return SearchIndexByIteration(low, high, item, ignoreIndex);
		while (low <= high)
		{
			int mid = (low + high) / 2;
			if (item.CompareTo(this[mid]) < 0) high = mid - 1;
			else low = mid + 1;
		}
		return low;
	}

	/// <summary>
	/// For a list that is already in order, such as a query sorted by the same key.
	/// </summary>
	public void InitWithRange(IReadOnlyList<T> list) => InitWithRange(list, true);
}
