/*
 * Holds the six function-key bindings as serializable members in orders 2 through 7: short and
 * long presses of two keys, plus a plus key and a minus key. Each setter stores the new
 * FunctionKey and raises a property-change notification with the property's name.
 * ClientMachineBase reads these bindings when a key is handled.
 */
using System.Runtime.Serialization;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Machine
{
    [DataContract]
    public class Hotkeys : SettingsBase
    {

        /// <summary>
        /// Leaves every binding null until it is assigned or deserialized.
        /// </summary>
        public Hotkeys() : base()
        {
           
        }



        private FunctionKey _Fn1;

        [DataMember]
        [Order(2)]
        public FunctionKey Fn1
        {
            get { return _Fn1; }
            set { _Fn1 = value; NotifyPropertyChanged("Fn1"); }
        }




        private FunctionKey _Fn1_long;

        [DataMember]
        [Order(3)]
        public FunctionKey Fn1_long
        {
            get { return _Fn1_long; }
            set { _Fn1_long = value; NotifyPropertyChanged("Fn1_long"); }
        }



        private FunctionKey _Fn2;

        [DataMember]
        [Order(4)]
        public FunctionKey Fn2
        {
            get { return _Fn2; }
            set { _Fn2 = value; NotifyPropertyChanged("Fn2"); }
        }



        private FunctionKey _Fn2_long;

        [DataMember]
        [Order(5)]
        public FunctionKey Fn2_long
        {
            get { return _Fn2_long; }
            set { _Fn2_long = value; NotifyPropertyChanged("Fn2_long"); }
        }



        private FunctionKey _FnPlus;

        [DataMember]
        [Order(6)]
        public FunctionKey FnPlus
        {
            get { return _FnPlus; }
            set { _FnPlus = value; NotifyPropertyChanged("FnPlus"); }
        }


        private FunctionKey _FnMinus;

        [DataMember]
        [Order(7)]
        public FunctionKey FnMinus
        {
            get { return _FnMinus; }
            set { _FnMinus = value; NotifyPropertyChanged("FnMinus"); }
        }


    }
}
