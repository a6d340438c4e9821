/*
 * Arranges every adapter item of a RecyclerView into wrapped rows in a single pass, with no
 * scrolling and no recycling beyond the scrap at the start. Items are measured in order. Plain
 * mode places each one at once. Centred mode collects a row in rowViews and places the whole row
 * when it closes. Under right-to-left direction, x positions are mirrored.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace MeltaRo;

/// <summary>
/// Lays out children left to right (mirrored under RTL), wrapping to a new row when the next item
/// would overflow the width; with center set, each finished row is shifted so it sits centred.
/// With columns, a row also ends after that many items; with autoFillLast the last item reaches
/// to the end of its row.
/// </summary>
public sealed class WrappingRowLayoutManager(int spacingDp = 4, bool center = false, int columns = 0, bool autoFillLast = false) : RecyclerView.LayoutManager
{
	/// <summary>
	/// Centred mode wraps only by width; columns and autoFillLast are read only in the plain
	/// branch.
	/// </summary>
	bool center = center;
	readonly int itemSpacingPx = Tools.DpToPxRounded(spacingDp);
	/// <summary>
	/// Holds the views of the row being built in centred mode; LayoutCenteredRow empties it after
	/// placing them.
	/// </summary>
	readonly List<View> rowViews = new(16);

	public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
	{
		// Every attached view is scrapped first, so each pass rebuilds the whole layout from
		// position 0.
		DetachAndScrapAttachedViews(recycler);

		int itemCount = state.ItemCount;
		if (itemCount == 0 || state.IsPreLayout)
		{
			return;
		}

		bool isRtl = LayoutDirection == (int)Android.Views.LayoutDirection.Rtl;
		int parentWidth = Width;
		int x = 0;
		int y = 0;
		int lineHeight = 0;

		void LayoutCenteredRow()
		{
			// x already includes one trailing spacing, which is removed here. Example: width 1000,
			// items 200 and 300, spacing 10 gives x 520, row width 510 and offset 245, so the
			// items land at 245 and 455. Under RTL the first spans 555 to 755.
			int rowWidth = x - itemSpacingPx;
			int offsetX = (parentWidth - rowWidth) / 2;

			foreach (View itemView in rowViews)
			{
				int itemWidth = GetDecoratedMeasuredWidth(itemView);
				int itemHeight = GetDecoratedMeasuredHeight(itemView);

				int itemX = isRtl ? (parentWidth - offsetX - itemWidth) : offsetX;
				// Items shorter than lineHeight are centred vertically within it; lineHeight is
				// set from item 0 only and reused for every row step.
				int itemY = y + ((lineHeight != itemHeight) ? (lineHeight - itemHeight) / 2 : 0);

				LayoutDecorated(itemView, itemX, itemY, itemX + itemWidth, itemY + itemHeight);
				offsetX += itemWidth + itemSpacingPx;
			}

			rowViews.Clear();
		}

		if (!center)
		{
			for (int i = 0; i < itemCount; i++)
			{
				View view = recycler.GetViewForPosition(i);
				AddView(view);
				MeasureChildWithMargins(view, 0, 0);

				int width = GetDecoratedMeasuredWidth(view);
				int height = GetDecoratedMeasuredHeight(view);

				if (i == 0)
				{
					lineHeight = height;
				}

				// The x > 0 check keeps an item wider than the parent on a row of its own instead
				// of wrapping before it again. With columns 3 the row also breaks before items 3,
				// 6 and so on.
				if (x > 0 && ((x + width) > parentWidth || columns > 0 && i % columns == 0))
				{
					x = 0;
					y += lineHeight + itemSpacingPx;
				}
				// The last item's layout rect is stretched to the row end; its measured width is
				// not changed.
				if (autoFillLast && i == itemCount - 1)
					width = parentWidth - x;

				int itemX = isRtl ? (parentWidth - x - width) : x;
				LayoutDecorated(view, itemX, y, itemX + width, y + height);

				x += width + itemSpacingPx;
			}

			return;
		}

		for (int i = 0; i < itemCount; i++)
		{
			View view = recycler.GetViewForPosition(i);
			AddView(view);
			MeasureChildWithMargins(view, 0, 0);

			int width = GetDecoratedMeasuredWidth(view);
			int height = GetDecoratedMeasuredHeight(view);

			if (i == 0)
			{
				lineHeight = height;
			}

			if (x > 0 && (x + width) > parentWidth)
			{
				LayoutCenteredRow();
				x = 0;
				y += lineHeight + itemSpacingPx;
			}

			rowViews.Add(view);
			x += width + itemSpacingPx;
		}

		if (rowViews.Count > 0)
		{
			LayoutCenteredRow();
		}
	}

	public override RecyclerView.LayoutParams? GenerateDefaultLayoutParams() =>
		new(RecyclerView.LayoutParams.WrapContent, RecyclerView.LayoutParams.WrapContent);

	public override bool AutoMeasureEnabled => true;
}
