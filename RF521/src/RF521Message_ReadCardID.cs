using System.Text;

namespace RF521
{
    /// <summary>
    /// Response to a card-ID read. Byte 7 holds the card type; the ID runs from byte 8 up to the
    /// ETX and checksum, so a 12-byte packet gives a 2-character ID.
    /// </summary>
    public class RF521Message_ReadCardID : RF521Message
    {
        public string ID { get; private set; }
        public int CardType { get; private set; }
        public RF521Message_ReadCardID(byte[] data) : base(data)
        {
            // The base constructor does not stop on a corrupt packet. A packet without the card
            // type byte is marked corrupt here instead.
            var len = data.Length;
            if (len < 10)
            {
                IsCorrupt = true;
                return;
            }
            CardType = data[7];
            ID = Encoding.Default.GetString(data, 8, len - 10);
        }
        public RF521Message_ReadCardID() : base(RF521MessageType.ReadCardID)
        {
            CardType = -1;
            ID = "";
        }
        protected override byte[] GetMessageBody()
        {
            return new byte[] { };
        }
    }
}
