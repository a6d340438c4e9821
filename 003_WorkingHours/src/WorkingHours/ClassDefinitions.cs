/*
 * Declares types for sync and error handling. Each provider's sync status adds that provider's
 * remote file descriptor to the shared SyncStatus base. A Google error body supplies the code and
 * message that form the exception's text.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Graphics;
using SkiaSharp;
using Task = System.Threading.Tasks.Task;

namespace WorkingHours
{
    internal sealed class DropboxSyncStatus : SyncStatus
    {
        public DropboxMetadata RemoteFile { get; set; }
    }

    internal sealed class GoogleRequestError
    {
        public int code { get; set; }
        public string message { get; set; }
        public IList<SingleError> errors { get; set; }
    }

    internal sealed class GoogleException : Exception
    {
        public GoogleRequestError error { get; set; }
        public override string Message
        {
            // With error null, both operands are null and the concatenation yields ": " rather
            // than throwing.
            get { return error?.code + ": " + error?.message; }
        }
    }

    internal sealed class OneDriveSyncStatus : SyncStatus
    {
        public DriveItem RemoteFile { get; set; }
    }
    internal sealed class WebDavSyncStatus : SyncStatus
    {
        public WebDavResource RemoteFile { get; set; }
    }
}
