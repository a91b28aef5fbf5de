/*
 * Adds no members to DeviceSettings; it is a separate DataContract type that inherits all its
 * fields.
 */
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Devices
{
    [DataContract]
    public class WMIODeviceSettings : DeviceSettings
    {
    }
}
