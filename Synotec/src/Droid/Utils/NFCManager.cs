using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Synotec.Common;
using Synotec.Mobile;

namespace Synotec.Droid.Utils
{
    /// <summary>
    /// Reads and writes NDEF tags for the NFC widget: DiscoverTag routes the next tag to the
    /// activity (and so to HandleIntent) until the timeout; a read reports the tag's records by
    /// key, a write of WriteValue reports no records, a failure an "Error" record.
    /// </summary>
    public class NFCManager
    {
        Timer _timeout;
        Activity _activity;

        public string CustomMimeType { get; set; }
        public string WriteValue { get; set; }
        public bool LockOnWrite { get; set; }
        public NfcAdapter NfcAdapter { get; private set; }

        public void DiscoverTag(Activity activity, Action onTimeout, int timeoutSeconds)
        {
            _activity = activity;
            NfcAdapter = NfcAdapter.GetDefaultAdapter(activity);
            if (NfcAdapter == null)
            {
                AppConfig.DeviceInfo.RaiseNFCCaptured(null);
                return;
            }
            if (!NfcAdapter.IsEnabled)
            {
                AppConfig.DeviceInfo.NFCNotEnabled?.Invoke();
                return;
            }

            var intent = new Intent(activity, activity.GetType()).AddFlags(ActivityFlags.SingleTop);
            var pending = PendingIntent.GetActivity(activity, 0, intent, PendingIntentFlags.Mutable);
            NfcAdapter.EnableForegroundDispatch(activity, pending, null, null);

            CancelTimeout();
            if (timeoutSeconds > 0)
                _timeout = new Timer(_ => activity.RunOnUiThread(() =>
                {
                    if (!CancelTimeout())
                        return;
                    NfcAdapter?.DisableForegroundDispatch(activity);
                    if (onTimeout != null)
                        onTimeout();
                    else
                        AppConfig.DeviceInfo.RaiseNFCTimedOut();
                }), null, timeoutSeconds * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// True when a pending timeout was cancelled, i.e. a discovery was still waiting.
        /// </summary>
        public bool CancelTimeout()
        {
            var timer = Interlocked.Exchange(ref _timeout, null);
            timer?.Dispose();
            return timer != null;
        }

        /// <summary>
        /// A tag was discovered: write WriteValue to it, or read its records.
        /// </summary>
        public void HandleIntent(Intent intent)
        {
            var tag = intent?.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
            if (tag == null)
                return;
            CancelTimeout();
            if (_activity != null)
                NfcAdapter?.DisableForegroundDispatch(_activity);

            try
            {
                if (WriteValue != null)
                {
                    Write(tag);
                    WriteValue = null;
                    AppConfig.DeviceInfo.RaiseNFCCaptured(new Dictionary<string, string>());
                }
                else
                {
                    AppConfig.DeviceInfo.RaiseNFCCaptured(ReadRecords(Ndef.Get(tag)?.CachedNdefMessage));
                }
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(nameof(NFCManager), e);
                AppConfig.DeviceInfo.RaiseNFCCaptured(new Dictionary<string, string> { { "Error", AppStrings.Current.NFCError } });
            }
        }

        void Write(Tag tag)
        {
            var record = string.IsNullOrEmpty(CustomMimeType)
                ? NdefRecord.CreateTextRecord("en", WriteValue)
                : NdefRecord.CreateMime(CustomMimeType, Encoding.UTF8.GetBytes(WriteValue));
            var ndef = Ndef.Get(tag) ?? throw new InvalidOperationException("Tag is not NDEF formatted");
            ndef.Connect();
            try
            {
                ndef.WriteNdefMessage(new NdefMessage(new[] { record }));
                if (LockOnWrite)
                    ndef.MakeReadOnly();
            }
            finally
            {
                ndef.Close();
            }
        }

        /// <summary>
        /// Records by key: the record id, else its type (the MIME type, "T" for text, "U" for a
        /// URI), numbered when repeated.
        /// </summary>
        static Dictionary<string, string> ReadRecords(NdefMessage message)
        {
            var records = new Dictionary<string, string>();
            foreach (var record in message?.GetRecords() ?? Array.Empty<NdefRecord>())
            {
                var id = record.GetId();
                var key = id != null && id.Length > 0 ? Encoding.UTF8.GetString(id) : Encoding.ASCII.GetString(record.GetTypeInfo() ?? Array.Empty<byte>());
                var unique = key;
                for (int i = 2; records.ContainsKey(unique); i++)
                    unique = key + i;
                records[unique] = PayloadText(record);
            }
            return records;
        }

        /// <summary>
        /// Text without its language code, a URI in full, anything else as UTF-8.
        /// </summary>
        static string PayloadText(NdefRecord record)
        {
            var payload = record.GetPayload() ?? Array.Empty<byte>();
            var type = Encoding.ASCII.GetString(record.GetTypeInfo() ?? Array.Empty<byte>());
            if (record.Tnf == NdefRecord.TnfWellKnown && type == "T" && payload.Length > 0)
            {
                var langLength = payload[0] & 0x3F;
                var utf16 = (payload[0] & 0x80) != 0;
                return (utf16 ? Encoding.BigEndianUnicode : Encoding.UTF8).GetString(payload, 1 + langLength, payload.Length - 1 - langLength);
            }
            if (record.Tnf == NdefRecord.TnfWellKnown && type == "U")
                return record.ToUri()?.ToString();
            return Encoding.UTF8.GetString(payload);
        }

        /// <summary>
        /// The text or URI of the first record of the tag in an NFC intent (app links), or null.
        /// </summary>
        public static string ReadIntent(Intent intent)
        {
            var tag = intent?.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
            var record = tag == null ? null : Ndef.Get(tag)?.CachedNdefMessage?.GetRecords()?.FirstOrDefault();
            return record == null ? null : PayloadText(record);
        }
    }
}
