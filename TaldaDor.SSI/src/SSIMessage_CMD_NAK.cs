/*
 * Negative acknowledgement with an empty body: the host sends it to reject a bad or unknown frame,
 * it can be parsed when received, and it is never answered.
 */
namespace TaldaDor.SSI
{
    public class SSIMessage_CMD_NAK : SSIMessage
    {
        public SSIMessage_CMD_NAK() : base(SSIMessageType.CMD_NAK)
        {
        }
        public SSIMessage_CMD_NAK(byte[] data) : base(data, SSIMessageType.CMD_NAK)
        {

        }
        protected override byte[] CreateMessageBody()
        {
            return new byte[0];
        }

        internal override SSIMessage GetResponse()
        {
            return null;
        }
    }
}
