/*
 * Request with an empty body that both readers send during init under the "set defaults" step; no
 * response is expected.
 */
namespace TaldaDor.SSI
{
    public class SSIMessage_PARAM_DEFAULTS : SSIMessage
    {
        public SSIMessage_PARAM_DEFAULTS() : base(SSIMessageType.PARAM_DEFAULTS)
        {
        }
        public SSIMessage_PARAM_DEFAULTS(byte[] data) : base(data, SSIMessageType.PARAM_DEFAULTS)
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
