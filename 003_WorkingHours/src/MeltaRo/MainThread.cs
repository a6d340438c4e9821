/*
 * Runs work on the Android main looper, calling it inline when already on that thread and posting
 * it through one shared Handler otherwise. The async variants wrap the posted work in a
 * TaskCompletionSource so callers can await its completion or receive its exception.
 */
using Android.OS;

namespace MeltaRo;

internal static class MainThread
{
	public static void BeginInvokeOnMainThread(Action action)
	{
		if (IsMainThread)
		{
			action();
		}
		else
		{
			handler.Post(action);
		}
	}

	public static Task InvokeOnMainThreadAsync(Action action)
	{
		if (IsMainThread)
		{
			action();
			return Task.CompletedTask;
		}

		TaskCompletionSource tcs = new();
		BeginInvokeOnMainThread(() =>
		{
			try
			{
				action();
				tcs.SetResult();
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}
		});
		return tcs.Task;
	}

	public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
	{
		if (IsMainThread)
		{
			return funcTask();
		}

		TaskCompletionSource tcs = new();
		BeginInvokeOnMainThread(async () =>
		{
			try
			{
				// With ConfigureAwait(false) the rest of this lambda, including SetResult, may run
				// off the main thread.
				await funcTask().ConfigureAwait(false);
				tcs.SetResult();
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}
		});
		return tcs.Task;
	}

	static Handler handler = new(Looper.MainLooper);
	public static bool IsMainThread => Looper.MainLooper.IsCurrentThread;
}
