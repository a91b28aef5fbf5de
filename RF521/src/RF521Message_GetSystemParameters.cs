/*
 * Parses the reader's reply to a get-system-parameters request and also serves as the empty
 * request itself. The reply body is read as text made of two-character hex fields at fixed
 * positions, which map to the transmission format, the UID order, four sensitivity levels and a
 * UID digit count.
 */
using TaldaDor.Common.Devices;
using System.Text;

namespace RF521
{
    public class RF521Message_GetSystemParameters : RF521Message
    {
        public DataTransmissionFormats DataTransmissionFormat { get; private set; }
        public UIDFormats UIDFormat { get; set; }
        public Sensitivity ISO1444ASensitivity { get; set; }
        public Sensitivity ISO1444BSensitivity { get; set; }
        public Sensitivity ISO15693Sensitivity { get; set; }
        public Sensitivity ISO18092Sensitivity { get; set; }
        public int SendUIDDigitsForA0 { get; set; }
        public string Response { get; private set; }
        public bool OK { get; set; }
        public RF521Message_GetSystemParameters(byte[] data) : base(data)
        {
            var len = data.Length;

            // Offset 7 skips the header and STX, and len - 9 also drops ETX and the checksum,
            // leaving exactly the body.
            var s = Encoding.Default.GetString(data, 7, len - 9);
            // Shorter bodies are marked corrupt so the fixed-position Substring calls below cannot
            // run past the end.
            if (s.Length < 20)
            {
                IsCorrupt = true;
                return;
            }
            // An unrecognised code leaves the property at its enum default rather than failing.
            switch (s.Substring(0, 2))
            {
                case "00":
                    DataTransmissionFormat = DataTransmissionFormats.NormalBinaryFormat;
                    break;
                case "01":
                    DataTransmissionFormat = DataTransmissionFormats.ASCII;
                    break;
                case "02":
                    DataTransmissionFormat = DataTransmissionFormats.ProsoftFormat;
                    break;
            }
            switch (s.Substring(2, 2))
            {
                case "00":
                    UIDFormat = UIDFormats.Order;
                    break;
                case "01":
                    UIDFormat = UIDFormats.Reverse;
                    break;
            }
            // Each field is parsed as hex, so "0A" gives 10, and a non-hex pair makes int.Parse
            // throw. The ISO1444A level is capped at _212kbps, the same cap SetSystemParameters
            // applies when sending.
            ISO1444ASensitivity = (Sensitivity)int.Parse(s.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            if (ISO1444ASensitivity > Sensitivity._212kbps)
            {
                ISO1444ASensitivity = Sensitivity._212kbps;
            }
            ISO1444BSensitivity = (Sensitivity)int.Parse(s.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            ISO15693Sensitivity = (Sensitivity)int.Parse(s.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
            ISO18092Sensitivity = (Sensitivity)int.Parse(s.Substring(10, 2), System.Globalization.NumberStyles.HexNumber);
            // For example, a field of "10" gives 16 digits.
            SendUIDDigitsForA0 = int.Parse(s.Substring(12, 2), System.Globalization.NumberStyles.HexNumber);
        }
        public RF521Message_GetSystemParameters() : base(RF521MessageType.GetSystemParameters)
        {
        }
        /// <summary>
        /// The request carries no body, so its frame is the nine-byte minimum.
        /// </summary>
        protected override byte[] GetMessageBody()
        {
            return new byte[] { };
        }
    }
}
