/*
 * Builds the body of a set-system-parameters request as uppercase ASCII hex pairs, in the same
 * field order that RF521Message_GetSystemParameters reads: transmission format, UID order, four
 * sensitivities, then the UID digit count.
 */
using TaldaDor.Common.Devices;
using System.Linq;
using System.Text;

namespace RF521
{
    public class RF521Message_SetSystemParameters : RF521Message
    {
        public DataTransmissionFormats DataTransmissionFormat { get; set; }
        public UIDFormats UIDFormat { get; set; }
        public Sensitivity ISO1444ASensitivity { get; set; }
        public Sensitivity ISO1444BSensitivity { get; set; }
        public Sensitivity ISO15693Sensitivity { get; set; }
        public Sensitivity ISO18092Sensitivity { get; set; }
        public int SendUIDDigitsForA0 { get; set; }
        /// <summary>
        /// The reply constructor parses nothing beyond the base frame checks.
        /// </summary>
        public RF521Message_SetSystemParameters(byte[] data) : base(data)
        {
        }
        public RF521Message_SetSystemParameters() : base(RF521MessageType.SetSystemParameters)
        {
        }
        protected override byte[] GetMessageBody()
        {
            var s = new StringBuilder();
            // A transmission format without its own case is sent as "01", and a UID format without
            // its own case as "00".
            switch (DataTransmissionFormat)
            {
                case DataTransmissionFormats.NormalBinaryFormat:
                    s.Append("00");
                    break;
                case DataTransmissionFormats.ProsoftFormat:
                    s.Append("02");
                    break;
                case DataTransmissionFormats.ASCII:
                default:
                    s.Append("01");
                    break;
            }
            switch (UIDFormat)
            {
                case UIDFormats.Order:
                default:
                    s.Append("00");
                    break;
                case UIDFormats.Reverse:
                    s.Append("01");
                    break;
            }
            // Clamping writes back to the properties, so after GetBytes they hold the values
            // actually sent.
            if (ISO1444ASensitivity > Sensitivity._212kbps)
            {
                ISO1444ASensitivity = Sensitivity._212kbps;
            }
            s.AppendFormat("{0:X2}", (int)ISO1444ASensitivity);
            s.AppendFormat("{0:X2}", (int)ISO1444BSensitivity);
            s.AppendFormat("{0:X2}", (int)ISO15693Sensitivity);
            s.AppendFormat("{0:X2}", (int)ISO18092Sensitivity);
            // The digit count is kept within 0 to 16; for example 20 is sent as "10" and -3 as
            // "00".
            if (SendUIDDigitsForA0 < 0)
            {
                SendUIDDigitsForA0 = 0;
            }
            if (SendUIDDigitsForA0 > 16)
            {
                SendUIDDigitsForA0 = 16;
            }
            s.AppendFormat("{0:X2}", SendUIDDigitsForA0);
            // For ASCII format, normal UID order, all sensitivities 0 and 8 digits, the body is
            // the 14 characters "01000000000008".
            return Encoding.ASCII.GetBytes(s.ToString());
        }
    }
}
