/*
 * Requests the reader's version and parses the reply body, split on spaces, into a version and a
 * model.
 */
using System;
using System.Text;

namespace RF521
{
    public class RF521Message_ReadVersion : RF521Message
    {
        public string Model { get; private set; }
        public string Version { get; private set; }
        public RF521Message_ReadVersion(byte[] data) : base(data)
        {
            var len = data.Length;
            // A body such as "V1 M2" gives Version "V1" and Model "M2"; any other number of
            // space-separated parts marks the message corrupt.
            var a = Encoding.Default.GetString(data, 7, len - 9).Split(' ');
            if (a.Length != 2)
            {
                IsCorrupt = true;
                return;
            }
            Version = a[0];
            Model = a[1];
        }
        public RF521Message_ReadVersion() : base(RF521MessageType.ReadVersion)
        {
            Model = "";
            Version = "";
        }
        protected override byte[] GetMessageBody()
        {
            return new byte[] { };
        }
    }
}
