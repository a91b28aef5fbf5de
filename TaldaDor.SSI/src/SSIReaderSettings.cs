/*
 * Settings type for the acknowledged packet reader; it adds nothing to ReaderSettings.
 */
using System.Runtime.Serialization;
using TaldaDor.Common.Devices;

namespace TaldaDor.SSI
{
    [DataContract]
    public class SSIReaderSettings : ReaderSettings
    {
        
        public SSIReaderSettings()
        {

        }

    }
}
