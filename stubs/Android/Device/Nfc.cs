// The NFC tags the user holds to the device (nfc blank|readonly|mime TYPE TEXT|uri URI|again): a
// blank writable tag, a locked one with nothing on it, or one holding a MIME record or a URI. The
// last tag is kept with what the app wrote on it, so it can be held to the device again.
using System.Text;
using Android.Nfc;

namespace Device
{
    public static partial class Device
    {
        static Tag heldTag;

        /// <summary>The user holds a tag to the device; what the app writes on it prints.</summary>
        static void HoldTag(string kind, string rest)
        {
            var tag = (kind, rest?.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries)) switch
            {
                ("blank", _) => new Tag(null, true),
                // An empty record (TNF_EMPTY) on a tag locked read-only.
                ("readonly", _) => new Tag(new NdefMessage([new NdefRecord(0, [], [], [])]), false),
                ("mime", [var type, var text]) => new Tag(new NdefMessage([new NdefRecord(NdefRecord.TnfMimeMedia, Encoding.ASCII.GetBytes(type), [], Encoding.UTF8.GetBytes(text))]), true),
                ("uri", [var uri]) => new Tag(new NdefMessage([NdefRecord.CreateUri(uri)]), true),
                ("again", _) => heldTag ?? throw new CommandException("no tag was held yet"),
                _ => throw new CommandException("nfc blank|readonly|mime TYPE TEXT|uri URI|again"),
            };
            heldTag = tag;
            var before = tag.Message;
            OnMain(() => TapNfc(tag));
            Main.WaitIdle();
            if (tag.Message != before)
                Print("nfc: the tag now holds " + string.Join(", ", tag.Message.GetRecords().Select(r => r.ToUri() is { } u
                    ? "uri " + u : $"{r.ToMimeType() ?? "record"} \"{Encoding.UTF8.GetString(r.GetPayload())}\"")));
        }
    }
}
