/*
 * Settings for the RF521 reader, marked for DataContract serialization. Every property setter
 * raises a change notification with the property's own name. Model and Version are written by the
 * reader from its version reply and cleared on release. The format, sensitivity and digit fields
 * are sent to the device and overwritten by its reply to a parameter request. Each of those fields
 * carries ConditionalParameter pairs naming Version "V2.03" and InputReaderMode "VirtualKeyboard".
 */
using TaldaDor.Common;
using TaldaDor.Common.Devices;
using System.Runtime.Serialization;

namespace TaldaDor.RF521
{
    public enum RFReaderMode
    {
        Continous = 0,
        Once = 1
    }
    [DataContract]
    public class RF521ReaderSettings : ReaderSettings
    {
        RFReaderMode _RFMode;
        /// <summary>
        /// Its Parameter attribute is given Continous, StoreType.App and
        /// PermissionLevel.SuperAdmin.
        /// </summary>
        [DataMember, Order(4), Parameter(RFReaderMode.Continous, StoreType.App, PermissionLevel.SuperAdmin), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public RFReaderMode RFMode { get => _RFMode; set { _RFMode = value; NotifyPropertyChanged("RFMode"); } }

        string _Model;
        /// <summary>
        /// Filled from the device's version reply and reset to an empty string on release.
        /// </summary>
        [DataMember, Order(-2)]
        public string Model { get => _Model; set { _Model = value; NotifyPropertyChanged("Model"); } }

        string _Version;
        /// <summary>
        /// The exact string "V2.03" is what lets the reader send and fetch the parameters below.
        /// </summary>
        [DataMember, Order(-1)]
        public string Version { get => _Version; set { _Version = value; NotifyPropertyChanged("Version"); } }

        DataTransmissionFormats _DataTransmissionFormat;
        /// <summary>
        /// This and the next five fields are copied into the set-parameters message in the same
        /// order as the reply handler copies them back.
        /// </summary>
        [DataMember, Order(50), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public DataTransmissionFormats DataTransmissionFormat { get => _DataTransmissionFormat; set { _DataTransmissionFormat = value; NotifyPropertyChanged("DataTransmissionFormat"); } }

        UIDFormats _UIDFormat;
        [DataMember, Order(51), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public UIDFormats UIDFormat { get => _UIDFormat; set { _UIDFormat = value; NotifyPropertyChanged("UIDFormat"); } }

        Sensitivity _ISO1444ASensitivity;
        [DataMember, Order(52), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public Sensitivity ISO1444ASensitivity { get => _ISO1444ASensitivity; set { _ISO1444ASensitivity = value; NotifyPropertyChanged("ISO1444ASensitivity"); } }

        Sensitivity _ISO1444BSensitivity;
        [DataMember, Order(53), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public Sensitivity ISO1444BSensitivity { get => _ISO1444BSensitivity; set { _ISO1444BSensitivity = value; NotifyPropertyChanged("ISO1444BSensitivity"); } }

        Sensitivity _ISO15693Sensitivity;
        [DataMember, Order(54), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public Sensitivity ISO15693Sensitivity { get => _ISO15693Sensitivity; set { _ISO15693Sensitivity = value; NotifyPropertyChanged("ISO15693Sensitivity"); } }

        Sensitivity _ISO18092Sensitivity;
        [DataMember, Order(55), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public Sensitivity ISO18092Sensitivity { get => _ISO18092Sensitivity; set { _ISO18092Sensitivity = value; NotifyPropertyChanged("ISO18092Sensitivity"); } }

        int _SendUIDDigitsForA0;
        /// <summary>
        /// Unlike the other parameter fields, it also has a Parameter attribute with 0,
        /// StoreType.Device and PermissionLevel.Admin.
        /// </summary>
        [DataMember, Order(56), ConditionalParameter("Version", "V2.03"), ConditionalParameter("InputReaderMode", "VirtualKeyboard"), Parameter(0, StoreType.Device, PermissionLevel.Admin)]
        public int SendUIDDigitsForA0 { get => _SendUIDDigitsForA0; set { _SendUIDDigitsForA0 = value; NotifyPropertyChanged("SendUIDDigitsForA0"); } }

        public RF521ReaderSettings() : base()
        {
        }
    }
}
