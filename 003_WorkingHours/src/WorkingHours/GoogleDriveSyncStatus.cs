/*
 * Sync status that also holds the Drive folder and the remote main and backup files.
 */
#nullable enable

namespace WorkingHours;

sealed class GoogleDriveSyncStatus : SyncStatus
{
    public string FolderId { get; set; } = null!;
    public GFile? RemoteFile { get; set; }
    public GFile? RemoteBackupFile { get; set; }
}
