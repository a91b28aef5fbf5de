/*
 * Holds one battery's state for data-contract serialization: its status level, whether it is
 * removable, a nullable charge value and a text line for the UI. Each setter stores the value and
 * then raises a property-change notification through the base class. The setter raises the
 * notification even when the new value equals the old one, which is why the battery task compares
 * values before it assigns them.
 */
using System.Runtime.Serialization;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// The BatteryModel
    /// </summary>
    [DataContract]
    public class BatteryModel : SettingsBase
    {
        /// <summary>
        /// Starts as Undefined until a task assigns a level.
        /// </summary>
        private BatteryStatus _Status = BatteryStatus.Undefined;
        /// <summary>
        /// What is the status of the battery 
        /// </summary>
        [DataMember]
        public BatteryStatus CurrentStatus
        {
            get { return this._Status; }
            set
            {
                this._Status = value;
                // The notification names the property with a string literal, so renaming a
                // property without changing this string stops bound views from refreshing.
                NotifyPropertyChanged("CurrentStatus");
            }
        }

        private bool _Removeable = false;
        /// <summary>
        /// Is battery removeable
        /// </summary>
        [DataMember]
        public bool Removeable
        {
            get { return this._Removeable; }
            set
            {
                this._Removeable = value;
                NotifyPropertyChanged("Removeable");
            }
        }

        /// <summary>
        /// Null means no charge has been assigned yet.
        /// </summary>
        private double? _Charge = null;
        /// <summary>
        /// Charge of the battery in 0..1 
        /// </summary>
        [DataMember]
        public double? Charge
        {
            get { return this._Charge; }
            set
            {
                this._Charge = value;
                NotifyPropertyChanged("Charge");
            }
        }

        private string _StatusMessage = null;
        /// <summary>
        /// Status string for the UI
        /// </summary>
        [DataMember]
        public string StatusMessage
        {
            get
            {
                return this._StatusMessage;
            }
            set
            {
                this._StatusMessage = value;
                NotifyPropertyChanged("StatusMessage");
            }
        }
    }
}
