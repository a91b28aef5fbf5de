/*
 * Settings type for the serial reader; it adds no members to ReaderSettings.
 */
using TaldaDor.Common.Devices;
using System.Runtime.Serialization;

namespace TaldaDor.Serial
{
    [DataContract]
    public class SerialReaderSettings : ReaderSettings
    {
        public SerialReaderSettings()
        { }
    }
}
