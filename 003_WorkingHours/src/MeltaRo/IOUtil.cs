/*
 * Helpers that move bytes between the app and Android content URIs through the ContentResolver.
 * Writes and opens run on the thread pool via Task.Run. Each toast and success callback is sent
 * back through Tools.RunOnUiThread. Reads return tasks for callers to await.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using AndroidX.Activity.Result;
using Java.IO;
using Java.Nio.Channels;
using SkiaSharp;
using Uri = Android.Net.Uri;

namespace MeltaRo
{
    static class IOUtil
    {
        /// <summary>
        /// A null URI returns false with no message. Only the "content" scheme is accepted, so any
        /// other scheme shows a toast first.
        /// </summary>
        public static bool CanReadUri(Uri? uri)
        {
            if (uri == null) return false;
            if (uri.Scheme == "content") return true;
            Tools.RunOnUiThread(() => Tools.ShowToast("Cannot read file. Please use another app to select it."));
            return false;
        }
        public static void WriteToUrl(ActivityResult result,
            Func<byte[]> getBytes, Action? successCallback = null)
        {
            Task.Run(() =>
            {
                // If the picker was cancelled, it returns before getBytes runs, so no bytes are
                // produced.
                if (result.ResultCode != (int)Android.App.Result.Ok) return;
                var bytes = getBytes();
                // Null bytes end the write with no toast and no callback.
                if (bytes == null) return;
                // A full disk is recognised by the prefix of the native write error's message; any
                // other error shows its own message.
                try
                {
                    using var oStream = Application.Context.ContentResolver.OpenOutputStream(result.Data.Data);
                    oStream.Write(bytes);
                    Tools.RunOnUiThread(() => successCallback?.Invoke());
                }
                catch (System.IO.IOException ex) when(ex.Message.StartsWith("write failed: ENOSPC"))
                {
                    Tools.RunOnUiThread(() => Tools.ShowToast("No space left on device"));
                }
                catch (Exception ex)
                {
                    Tools.RunOnUiThread(() => Tools.ShowToast(ex.Message ?? "Error"));
                }
            });
        }
        public static void WriteToUrl(string from_path, Uri to_uri, Action successCallback)
        {
            Task.Run(() =>
            {
                try
                {
                    using AssetFileDescriptor? dFileDescriptor = Application.Context.ContentResolver.OpenAssetFileDescriptor(to_uri, "w");
                    using FileOutputStream outStream = new FileOutputStream(dFileDescriptor.FileDescriptor);
                    using FileInputStream fromStream = new FileInputStream(from_path);
                    // CopyTo closes both streams itself. The using declarations then dispose them
                    // again when the block ends.
                    CopyTo(fromStream, outStream);
                    dFileDescriptor.Close();
                    Tools.RunOnUiThread(() => successCallback?.Invoke());
                }
                catch (Java.IO.IOException ex)
                {
                    Tools.RunOnUiThread(() => Tools.ShowToast(ex.Message ?? "Error"));
                }
            });
        }
        /// <summary>
        /// TransferTo may move fewer bytes than asked, so the loop keeps asking for the rest from
        /// pos. For example, with 10 MB and a first transfer of 8 MB, the next call asks for 2 MB
        /// starting at 8 MB. The loop stops once pos reaches the size read at the start.
        /// </summary>
        public static void CopyTo(FileInputStream from, FileOutputStream to)
        {
            long pos = 0;
            long count = from.Channel.Size();
            while (pos < count)
                pos += from.Channel.TransferTo(pos, count - pos, to.Channel);
            from.Close(); to.Close();
        }
        public static async Task<byte[]> ReadPickedFile(Android.Net.Uri uri)
        {
            // ConfigureAwait(false) lets the rest of the method continue on a pool thread. The
            // whole file is then buffered in memory.
            using var fd = await GetAssetFileDescriptor(uri).ConfigureAwait(false);
            try
            {
                await using var inStream = fd.CreateInputStream();
                using var ms = new System.IO.MemoryStream();
                await inStream.CopyToAsync(ms);
                return ms.ToArray();
            }
            finally
            {
                fd.Close();
            }
        }
        /// <summary>
        /// Opens the stream off the calling thread. The caller owns the stream and must dispose it.
        /// </summary>
        public static Task<System.IO.Stream> GetStream(Uri uri)
            => Task.Run(() => Application.Context.ContentResolver.OpenInputStream(uri));
        public static Task<AssetFileDescriptor?> GetAssetFileDescriptor(Uri? uri)
            => Task.Run(() => Application.Context.ContentResolver.OpenAssetFileDescriptor(uri, "r"));
    }
}
