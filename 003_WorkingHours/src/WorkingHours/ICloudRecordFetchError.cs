/*
 * Extends ICloudRecord with error details for a record (reason, server error code, a UUID and a
 * redirect URL). Preserve keeps every member from linker trimming.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SQLite;

namespace WorkingHours
{
    [SQLite.Preserve(AllMembers = true)]
    public class ICloudRecordFetchError : ICloudRecord
    {
        public string reason { get; set; }
        public string serverErrorCode { get; set; }
        public System.Guid uuid { get; set; }
        public string redirectURL { get; set; }
    }
}
