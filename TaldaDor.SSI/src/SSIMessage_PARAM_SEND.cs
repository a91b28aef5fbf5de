/*
 * Parameter write whose body is the Beep byte (zero by default) followed by the bytes given to the
 * constructor, which are also kept in Data. The readers pass two-byte settings, and no response is
 * expected.
 */
using System.Collections.Generic;

namespace TaldaDor.SSI
{
    public class SSIMessage_PARAM_SEND : SSIMessage
    {
        public byte Beep { get; set; } = 0x00;
        public byte[] Data { get; set; }

        public SSIMessage_PARAM_SEND(byte[] data) : base(data, SSIMessageType.PARAM_SEND)
        {
            Data = data;
        }
        protected override byte[] CreateMessageBody()
        {
            List<byte> c = new List<byte>(new byte[] { Beep });
            c.AddRange(Data);
            return c.ToArray();
        }

        internal override SSIMessage GetResponse()
        {
            return null;
        }
    }
}
