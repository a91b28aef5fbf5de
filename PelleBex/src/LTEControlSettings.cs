/*
 * Holds the serial-port choice for LTEControl. Each setter raises a change notification, and all
 * three values are serializable data members.
 */
using TaldaDor.Common;
using TaldaDor.Common.Devices;
using System.Runtime.Serialization;

namespace PelleBex
{
    [DataContract]
    public class LTEControlSettings : DeviceSettings
    {

        private bool _LTEControl;
        private string _Port;
        private string[] _PortNames;

        [DataMember]
        public bool LTEControl
        {
            get { return _LTEControl; }
            set { _LTEControl = value; NotifyPropertyChanged("LTEControl"); }
        }

        [DataMember]
        [Order(4)]
        [ConditionalParameter("LTEControl", "true")]
        public string Port
        {
            get { return _Port; }
            set { _Port = value; NotifyPropertyChanged("Port"); }
        }

        /// <summary>
        /// Filled by LTEControl.UpdatePortNames, and Order 3 places it before Port, which is tied
        /// to LTEControl being "true".
        /// </summary>
        [DataMember]
        [Order(3)]
        public string[] PortNames 
        { 
            get { return _PortNames; } 
            set
            {
                _PortNames = value;
                NotifyPropertyChanged("PortNames");
            }
        }
    }
}
