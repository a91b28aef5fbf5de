/*
 * Decode packet carrying one barcode fragment, received from the device and parsed into a
 * symbology code and text. It cannot be serialized; its response is ACK when intact and NAK when
 * corrupt.
 */
using System;
using System.Linq;

namespace TaldaDor.SSI
{

    public enum BarcodeType
    {
        Unknown = 0x00,
        //short 45 - Aztec Code
        AztecCode = 0x2D,
        //short - Aztec Rune Code
        AztecRuneCode = 0x2E,
        //short, 22 - Bookland code
        Bookland = 0x16,
        //short 114 - Code 2 of 5 code
        C2of5 = 0x72
    }

    public class SSIMessage_DECODE_DATA : SSIMessage
    {
        public BarcodeType BarcodeType { get; set; } = BarcodeType.Unknown;
        public string Message { get; set; }

        internal SSIMessage_DECODE_DATA() : base(SSIMessageType.DECODE_DATA)
        {

        }

        internal SSIMessage_DECODE_DATA(byte[] data) : base(data, SSIMessageType.DECODE_DATA)
        {
            // The text runs from index 5 up to the checksum, because the length byte also counts
            // four header bytes and the barcode type byte. Example: length 10 gives 5 text bytes
            // at indexes 5 to 9.
            int length = data[0] - 5;
            BarcodeType = (BarcodeType)data[4];

            Message = System.Text.Encoding.Default.GetString(data, 5, length);

        }

        protected override byte[] CreateMessageBody()
        {
            throw new NotSupportedException("Decode data messages are only received from the device");
        }

        internal override SSIMessage GetResponse()
        {
            if (IsCorrupt)
            {
                return new SSIMessage_CMD_NAK();
            }
            else
            {
                return new SSIMessage_CMD_ACK();
            }
        }
    }
}
