// Stands in for Plugin.NFC on Android: listens for NFC tags through the activity's foreground dispatch and reports
// each tag read (its identifier and NDEF text records) to the app.
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;

namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public interface ITagInfo
    {
        byte[] Identifier { get; }

        NFCNdefRecord[] Records { get; }
    }

    public class NFCNdefRecord
    {
        public byte[] Payload { get; set; }

        /// <summary>The text of a well-known text record, without its language code; null for other records.</summary>
        public string Message { get; set; }
    }

    public interface INFC
    {
        bool IsAvailable { get; }

        bool IsEnabled { get; }

        event NdefMessageReceivedEventHandler OnMessageReceived;

        void StartListening();
    }

    public static class CrossNFC
    {
        private static NFCImplementation _current;

        /// <summary>True when the device has NFC hardware.</summary>
        public static bool IsSupported => _current?.Adapter != null;

        public static INFC Current => _current ?? throw new InvalidOperationException("Plugin.NFC: call CrossNFC.Init(activity) in the activity's OnCreate first.");

        public static void Init(Activity activity)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            _current = new NFCImplementation(activity);
        }

        /// <summary>Hands a new intent of the activity to the plugin, which reads it when it carries a tag.</summary>
        public static void OnNewIntent(Intent intent) => _current?.HandleNewIntent(intent);
    }

    internal sealed class NFCImplementation : INFC
    {
        private readonly Activity _activity;
        private bool _isListening;

        public NFCImplementation(Activity activity)
        {
            _activity = activity;
            Adapter = NfcAdapter.GetDefaultAdapter(activity);
        }

        internal NfcAdapter Adapter { get; }

        public bool IsAvailable => Adapter != null;

        public bool IsEnabled => Adapter != null && Adapter.IsEnabled;

        public event NdefMessageReceivedEventHandler OnMessageReceived;

        /// <summary>Makes this activity receive the tags touched to the device while it is in front.</summary>
        public void StartListening()
        {
            if (Adapter == null) throw new InvalidOperationException("NFC is not available on this device.");
            var intent = new Intent(_activity, _activity.GetType()).AddFlags(ActivityFlags.SingleTop);
            var pendingIntent = PendingIntent.GetActivity(_activity, 0, intent, PendingIntentFlags.Mutable);
            var filters = new[]
            {
                new IntentFilter(NfcAdapter.ActionNdefDiscovered),
                new IntentFilter(NfcAdapter.ActionTagDiscovered),
                new IntentFilter(NfcAdapter.ActionTechDiscovered),
            };
            Adapter.EnableForegroundDispatch(_activity, pendingIntent, filters, null);
            _isListening = true;
        }

        internal void HandleNewIntent(Intent intent)
        {
            if (intent == null || !_isListening) return;
            if (intent.Action != NfcAdapter.ActionTagDiscovered && intent.Action != NfcAdapter.ActionNdefDiscovered && intent.Action != NfcAdapter.ActionTechDiscovered) return;
            if (!(intent.GetParcelableExtra(NfcAdapter.ExtraTag) is Tag tag)) return;

            var records = (intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages) ?? Array.Empty<IParcelable>())
                .OfType<NdefMessage>()
                .SelectMany(m => m.GetRecords())
                .Select(ToRecord)
                .ToArray();
            OnMessageReceived?.Invoke(new TagInfo(tag.GetId(), records));
        }

        private static NFCNdefRecord ToRecord(NdefRecord record)
        {
            var payload = record.GetPayload();
            string message = null;
            if (record.Tnf == NdefRecord.TnfWellKnown && record.GetTypeInfo().SequenceEqual(NdefRecord.RtdText) && payload.Length > 0)
            {
                // Status byte: bit 7 = UTF-16, bits 0-5 = length of the language code that follows.
                var languageLength = payload[0] & 0x3F;
                var encoding = (payload[0] & 0x80) != 0 ? Encoding.BigEndianUnicode : Encoding.UTF8;
                message = encoding.GetString(payload, 1 + languageLength, payload.Length - 1 - languageLength);
            }
            return new NFCNdefRecord { Payload = payload, Message = message };
        }

        private sealed class TagInfo : ITagInfo
        {
            public TagInfo(byte[] identifier, NFCNdefRecord[] records)
            {
                Identifier = identifier;
                Records = records;
            }

            public byte[] Identifier { get; }

            public NFCNdefRecord[] Records { get; }
        }
    }
}
