/*
 * Parameter request whose body is the All byte twice, 0xFE unless changed. It can only be built by
 * the host and expects no response.
 */
namespace TaldaDor.SSI
{
    public class SSIMessage_REQUEST_ALL_PARAM : SSIMessage
    {
        public byte All { get; set; } = 0xFE;
        public SSIMessage_REQUEST_ALL_PARAM() : base(SSIMessageType.PARAM_REQUEST)
        {
        }
        protected override byte[] CreateMessageBody()
        {
            return new byte[2] { All, All };
        }

        internal override SSIMessage GetResponse()
        {
            return null;
        }
    }
}
