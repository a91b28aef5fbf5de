/*
 * Acknowledgement frame with an empty body: the host sends it to accept a decode packet, it can be
 * parsed when received, and it is never answered.
 */
namespace TaldaDor.SSI
{
    public class SSIMessage_CMD_ACK : SSIMessage
    {
        public SSIMessage_CMD_ACK() : base(SSIMessageType.CMD_ACK)
        {
        }
        public SSIMessage_CMD_ACK(byte[] data) : base(data, SSIMessageType.CMD_ACK)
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
