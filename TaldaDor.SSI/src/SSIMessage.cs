/*
 * Builds and parses frames of a serial scanner protocol: a length byte, a type byte, a source
 * byte, a status byte, the body and a two-byte checksum. Outgoing frames come from GetMessage,
 * which wraps the body a subclass returns from CreateMessageBody. Incoming bytes go to Create,
 * which picks a subclass by the type byte; that subclass's constructor checks size and checksum
 * before reading the header. GetResponse names the reply a received message calls for.
 */
using System;
using System.Collections.Generic;

namespace TaldaDor.SSI
{
    public enum SSIMessageType
    {
        Unknown = -1,

        //sent from device
        DECODE_DATA = 0xF3,
        CMD_ACK = 0xD0,
        CMD_NAK = 0xD1,

        //send to device
        CMD_ACK_ACTION = 0xd8,

        //both
        PARAM_DEFAULTS = 0xC8,
        PARAM_SEND = 0xc6,
        PARAM_REQUEST = 0xc7
    }

    public enum SSIMessageSource
    {
        Unknown = -1,
        Device = 0x00,
        Host = 0x04
    }
    public abstract class SSIMessage
    {
        public SSIMessageType Type { get; private set; }
        public SSIMessageSource Source { get; private set; }

        public bool Retransmit { get; private set; }
        public bool Continuation { get; private set; }
        public bool PermanentChange { get; private set; }

        public bool IsCorrupt { get; private set; }

        protected SSIMessage(SSIMessageType type)
        {
            Source = SSIMessageSource.Host;
            Type = type;
        }

        protected SSIMessage(byte[] data, SSIMessageType type) : this(type)
        {
            // The length byte counts every byte except the checksum, so a whole frame is length +
            // 2 bytes. An empty body gives length 4 and a 6-byte frame, the smallest frame Create
            // accepts.
            int length = data[0];
            IsCorrupt = false;
            if (data.Length != length + 2)
            {
                IsCorrupt = true;
                return;
            }
            //check sum
            byte[] c = GetChecksum(data, length);

            if (data[length] != c[0] || data[length + 1] != c[1])
            {
                //wrong CRC
                IsCorrupt = true;
                return;
            }

            // Header fields are read only after both checks pass, so a corrupt message keeps
            // Source as Host and every flag false.
            Source = (SSIMessageSource)data[2];
            Retransmit = (data[3] & 0x01) > 0;
            Continuation = (data[3] & 0x02) > 0;
            PermanentChange = (data[3] & 0x08) > 0;

        }
        protected abstract byte[] CreateMessageBody();

        /// <summary>
        /// Returns null for frames under 6 bytes or with a type other than NAK, ACK or decode data.
        /// A returned message can still be corrupt, so callers check IsCorrupt.
        /// </summary>
        public static SSIMessage Create(byte[] data)
        {
            if (data.Length < 6)
            {
                return null;
            }

            var type = (SSIMessageType)data[1];
            SSIMessage ssiMessage;

            switch (type)
            {
                case SSIMessageType.CMD_NAK:
                    ssiMessage = new SSIMessage_CMD_NAK(data);
                    break;
                case SSIMessageType.CMD_ACK:
                    ssiMessage = new SSIMessage_CMD_ACK(data);
                    break;
                case SSIMessageType.DECODE_DATA:
                    ssiMessage = new SSIMessage_DECODE_DATA(data);
                    break;
                default:
                    ssiMessage = null;
                    break;
            }

            return ssiMessage;
        }
        public byte[] GetMessage()
        {
            byte[] b = CreateMessageBody();
            List<byte> arr = new List<byte>();
            arr.Add((byte)(b.Length + 4));
            arr.Add((byte)Type);

            arr.Add(0);
            arr.Add(0);

            arr.AddRange(b);

            byte[] c = GetChecksum(arr.ToArray(), arr.Count);
            arr.AddRange(c);
            return arr.ToArray();
        }

        /// <summary>
        /// Sums the first len bytes modulo 65536 and negates the result, returning the high byte
        /// first. Example: 04 C8 00 00 sums to 0x00CC, which gives 0xFF34, sent as FF 34.
        /// </summary>
        private byte[] GetChecksum(byte[] data, int len)
        {

            int crc = 0;
            for (int i = 0; i < len && i < data.Length; i++)
            {
                crc = (crc + data[i]) & 0xFFFF;
            }
            crc = (~crc + 1) & 0xFFFF;

            byte crc1 = (byte)((crc & 0xFF00) >> 8);
            byte crc2 = (byte)(crc & 0x00FF);
            return new byte[] { crc1, crc2 };
        }

        /// <summary>
        /// Returns the frame the host should send back for this message, or null when no reply is
        /// due.
        /// </summary>
        internal abstract SSIMessage GetResponse();

        public override string ToString()
        {
            return String.Format("{0} from {1}", Type, Source);
        }
    }
}
