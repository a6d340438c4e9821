namespace MeltaRo;

internal static class ListExtensions
{
	/// <summary>
	/// Consecutive parts of at most size items, in order; the last one may be shorter.
	/// </summary>
	public static IEnumerable<List<T>> SplitList<T>(this List<T> list, int size)
	{
		for (var i = 0; i < list.Count; i += size)
			yield return list.GetRange(i, Math.Min(size, list.Count - i));
	}
}
