// Stands in for Android.Nfc and Android.Nfc.Tech: the device's NFC adapter, tags and NDEF
// messages. A tag the user holds to the device (Device.TapNfc) goes to the activity with foreground
// dispatch, else to the activity whose filter matches its first record, as Android's tag dispatch does.
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        internal static readonly NfcAdapter Instance = new();
        internal Activity dispatchActivity;
        internal PendingIntent dispatchIntent;

        NfcAdapter()
        {
        }

        public static NfcAdapter GetDefaultAdapter(Context context) => Instance;

        public bool IsEnabled => global::Device.Device.NfcEnabled;

        /// <summary>
        /// Filters and tech lists are ignored, so every tag comes here; Android sends only tags
        /// that match them, null matching all.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) =>
            (dispatchActivity, dispatchIntent) = (activity, intent);

        public void DisableForegroundDispatch(Activity activity)
        {
            if (dispatchActivity == activity)
                (dispatchActivity, dispatchIntent) = (null, null);
        }
    }

    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        internal Tag(NdefMessage message, bool writable) => (Message, Writable) = (message, writable);

        internal NdefMessage Message { get; set; }
        internal bool Writable { get; }
    }

    public sealed class NdefMessage(NdefRecord[] records) : Java.Lang.Object, IParcelable
    {
        public NdefRecord[] GetRecords() => records;
    }

    public sealed class NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload) : Java.Lang.Object, IParcelable
    {
        public const short TnfWellKnown = 1;
        public const short TnfMimeMedia = 2;
        public const short TnfAbsoluteUri = 3;

        /// <summary>The start of NFC Forum's URI prefix table (a well-known "U" record's first byte).</summary>
        static readonly string[] prefixes = ["", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:"];

        public static NdefRecord CreateUri(string uriString)
        {
            int code = Enumerable.Range(1, prefixes.Length - 1).Where(i => uriString.StartsWith(prefixes[i])).OrderByDescending(i => prefixes[i].Length).FirstOrDefault();
            return new(TnfWellKnown, "U"u8.ToArray(), [], [(byte)code, .. Encoding.UTF8.GetBytes(uriString[prefixes[code].Length..])]);
        }

        public short Tnf => tnf;
        public byte[] GetPayload() => payload;
        public byte[] GetId() => id;

        public string ToMimeType() => tnf switch
        {
            TnfMimeMedia => Encoding.ASCII.GetString(type).ToLowerInvariant(),
            TnfWellKnown when type is [(byte)'T'] => "text/plain",
            _ => null,
        };

        /// <summary>
        /// A prefix code past this table's end gives null here, where Android's longer table still
        /// maps it.
        /// </summary>
        public Android.Net.Uri ToUri() => tnf switch
        {
            TnfWellKnown when type is [(byte)'U'] && payload.Length > 0 && payload[0] < prefixes.Length =>
                Android.Net.Uri.Parse(prefixes[payload[0]] + Encoding.UTF8.GetString(payload, 1, payload.Length - 1)).NormalizeScheme(),
            TnfAbsoluteUri => Android.Net.Uri.Parse(Encoding.UTF8.GetString(type)).NormalizeScheme(),
            _ => null,
        };
    }
}

namespace Android.Nfc.Tech
{
    /// <summary>An NDEF-formatted tag.</summary>
    public sealed class Ndef : Java.Lang.Object
    {
        readonly Tag tag;
        bool connected;

        Ndef(Tag tag)
        {
            this.tag = tag;
            CachedNdefMessage = tag.Message;
        }

        public static Ndef Get(Tag tag) => tag.Message == null && !tag.Writable ? null : new(tag);

        public NdefMessage CachedNdefMessage { get; }
        public bool IsWritable => tag.Writable;
        public void Connect() => connected = true;
        public void Close() => connected = false;

        public void WriteNdefMessage(NdefMessage msg)
        {
            if (!connected)
                throw new Java.Lang.IllegalStateException("Call connect() first!");
            if (!tag.Writable)
                throw new Java.IO.IOException("Tag is read-only");
            tag.Message = msg;
        }
    }
}
