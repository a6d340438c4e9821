using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.DatePicker;
using Insets = AndroidX.Core.Graphics.Insets;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace MeltaRo;

internal interface RecyclerViewClickListener
{
	void OnItemClick(RecyclerView.ViewHolder viewHolder, int position);
}

internal interface RecyclerViewClickListener2 : RecyclerViewClickListener
{
	void OnLongItemClick(RecyclerView.ViewHolder viewHolder, int position);
}

/// <summary>
/// Reports taps, and long taps to a RecyclerViewClickListener2, with the item's position; without a
/// listener the item is not clickable. With useTag the view's Tag is the holder.
/// </summary>
internal abstract class ClickableViewHolder : RecyclerView.ViewHolder
{
	protected ClickableViewHolder(View itemView, RecyclerViewClickListener? listener, bool useTag) : base(itemView)
	{
		if (useTag)
			itemView.Tag = this;
		if (listener == null)
			return;
		itemView.Click += (_, _) =>
		{
			if (BindingAdapterPosition != RecyclerView.NoPosition)
				listener.OnItemClick(this, BindingAdapterPosition);
		};
		if (listener is RecyclerViewClickListener2 longListener)
			itemView.LongClick += (_, _) =>
			{
				if (BindingAdapterPosition != RecyclerView.NoPosition)
					longListener.OnLongItemClick(this, BindingAdapterPosition);
			};
	}
}

internal interface IItemTouchHelperAdapter
{
	void OnItemMove(int fromPosition, int toPosition);
}

/// <summary>
/// Vertical dragging, started by the caller rather than by a long press; the first move closes the
/// menu the long press opened.
/// </summary>
internal sealed class LongPressTouchHelperCallback(IItemTouchHelperAdapter adapter) : ItemTouchHelper.Callback
{
	internal PopupMenu? Menu;

	public override bool IsLongPressDragEnabled => false;

	public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => MakeMovementFlags(ItemTouchHelper.Up | ItemTouchHelper.Down, 0);

	public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
	{
		Menu?.Dismiss();
		Menu = null;
		adapter.OnItemMove(viewHolder.BindingAdapterPosition, target.BindingAdapterPosition);
		return true;
	}

	public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
	{
	}
}

internal sealed class DragItemTouchHelper(LongPressTouchHelperCallback callback) : ItemTouchHelper(callback)
{
	public void StartDrag(RecyclerView.ViewHolder viewHolder, PopupMenu menu)
	{
		callback.Menu = menu;
		StartDrag(viewHolder);
	}
}

public interface IOnColorSelectedListener
{
	/// <summary>
	/// A null colour stands for the system's dynamic colours; key is the picker's mode.
	/// </summary>
	void OnColorSelected(string? newColor, string? key = null, bool amoledChanged = false);
}

internal interface IDateRangeChanged
{
	void DateRangeChanged();
}

internal interface IAdBannerActivity
{
	void TryLoadAd();
}

internal sealed class MyOnBackPressedCallback(Action onBack) : OnBackPressedCallback(true)
{
	public override void HandleOnBackPressed() => onBack();
}

/// <summary>
/// The result of a permission request: whether it was granted.
/// </summary>
internal sealed class RequestPermissionCallback(Action<bool> onResult) : Java.Lang.Object, IActivityResultCallback
{
	public void OnActivityResult(Java.Lang.Object? result) => onResult(result is Java.Lang.Boolean granted && granted.BooleanValue());
}

internal sealed class ActivityResultCallback(Action<ActivityResult> onResult) : Java.Lang.Object, IActivityResultCallback
{
	public void OnActivityResult(Java.Lang.Object? result) => onResult((ActivityResult)result!);
}

/// <summary>
/// The content a GetContent contract picked; nothing when the pick was cancelled, the error
/// string as a toast when handling it fails (a newer database's own message).
/// </summary>
internal sealed class ContentResultCallback(Func<Android.Net.Uri, Task> onUri, int errorStringId) : Java.Lang.Object, IActivityResultCallback
{
	public async void OnActivityResult(Java.Lang.Object? result)
	{
		if (result is not Android.Net.Uri uri)
			return;
		try
		{
			await onUri(uri);
		}
		catch (SQLiteException e) when (e.Result == SQLite3.Result.SchemaChngd)
		{
			// A database of a newer app: its message asks the user to update.
			Tools.ShowToast(e.Message);
		}
		catch (Exception)
		{
			Tools.ShowToast(errorStringId);
		}
	}
}

/// <summary>
/// The picked date, or range, as dates; a single date is given as start and end.
/// </summary>
internal sealed class DatePickerResultListener(Action<DateTime, DateTime> onPicked) : Java.Lang.Object, IMaterialPickerOnPositiveButtonClickListener
{
	public void OnPositiveButtonClick(Java.Lang.Object? selection)
	{
		if (selection is AndroidX.Core.Util.Pair range)
			onPicked(Date(range.First!), Date(range.Second!));
		else
			onPicked(Date(selection!), Date(selection!));
	}

	static DateTime Date(Java.Lang.Object millis) => new(((Java.Lang.Long)millis).LongValue().FromAndroidMillis().Ticks);
}

/// <summary>
/// Hands the system bar and cutout insets to apply; with consume they go no further.
/// </summary>
internal sealed class WindowInsetsListener(Action<View, Insets> apply, bool consume) : Java.Lang.Object, AndroidX.Core.View.IOnApplyWindowInsetsListener
{
	public static readonly int TypeMask = WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout();

	public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
	{
		apply(v, insets.GetInsets(TypeMask));
		return consume ? WindowInsetsCompat.Consumed : insets;
	}
}

/// <summary>
/// Pads the bottom of the target, or of the view itself, by the keyboard's height.
/// </summary>
internal sealed class KeyboardPaddingListener(View? target = null) : Java.Lang.Object, View.IOnApplyWindowInsetsListener
{
	public WindowInsets OnApplyWindowInsets(View v, WindowInsets insets)
	{
		var view = target ?? v;
		view.SetPadding(view.PaddingLeft, view.PaddingTop, view.PaddingRight, WindowInsetsCompat.ToWindowInsetsCompat(insets, v).GetInsets(WindowInsetsCompat.Type.Ime()).Bottom);
		return insets;
	}
}

/// <summary>
/// A list that grows with its items up to 200 dp, then scrolls.
/// </summary>
[Register("meltaro.MaxHeightRecyclerView")]
internal sealed class MaxHeightRecyclerView(Context context, IAttributeSet attrs) : RecyclerView(context, attrs)
{
	protected override void OnMeasure(int widthSpec, int heightSpec)
		=> base.OnMeasure(widthSpec, MeasureSpec.MakeMeasureSpec(Tools.DpToPxRounded(200), MeasureSpecMode.AtMost));
}
