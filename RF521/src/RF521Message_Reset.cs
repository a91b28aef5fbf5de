/*
 * Sends a reset request with an empty body and keeps the reply body as unchecked text in Response.
 */
using System.Text;

namespace RF521
{
    public class RF521Message_Reset : RF521Message
    {
        public string Response { get; private set; }
        public RF521Message_Reset(byte[] data) : base(data)
        {
            var len = data.Length;
            // Offset 7 and length len - 9 take only the bytes between STX and ETX.
            Response = Encoding.Default.GetString(data, 7, len - 9);
        }
        public RF521Message_Reset() : base(RF521MessageType.Reset)
        {
            Response = "";
        }
        protected override byte[] GetMessageBody()
        {
            return new byte[] { };
        }
    }
}
