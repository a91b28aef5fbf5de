using TaldaDor.Common.Model;

namespace TaldaDor.Common.Devices
{
    public enum DeviceState { Standby, Init, Run, Release, Error }

    public enum IODeviceType
    {
        None, Unknown, WIFI, LTE, Bluetooth, Webcam, Barcode, RFID, GPS, GPSAntenna, ExpandUSB, ExpandCOM, Light, AllLED,
        Suspend, Reset, ChargingState, BatteryState, VerticalViewingAngle, BarcodeLed, RFIDLed, PatchComplete, LightSensor,
        READY, NOT_READY, CURRENT, ALARM, PAUSE, VOLUME, HOT_POINT, HOT_PROCESS, RESET
    }

    public enum ReaderMode { Normal, VirtualKeyboard }

    public enum RegexMode { Filter, Replace }

    public enum DataTransmissionFormats { NormalBinaryFormat, ASCII, ProsoftFormat }

    public enum UIDFormats { Order, Reverse }

    public enum Sensitivity { _106kbps, _212kbps, _424kbps, _848kbps }

    public enum OpenMode { }

    /// <summary>
    /// A device whose inputs the machine loop reads on each pass, on the loop thread.
    /// </summary>
    public interface IReadableDevice
    {
        void ReadValues();
    }

    /// <summary>
    /// A device whose outputs the machine loop writes on each pass, on the loop thread.
    /// </summary>
    public interface IWriteableDevice
    {
        void WriteValues();
    }

    /// <summary>
    /// The I/O board firmware interface; each call returns the firmware's success flag.
    /// </summary>
    public interface IWMIO
    {
        bool GetDevice(out byte status);
        bool GetDevice2(out byte status);
        bool SetDevice(byte flags);
        bool SetDevice2(byte flags);
        bool SetFlashOn();
        bool SetFlashOff();
        bool GetTocuhModelVersion(out string model, out string version);
        bool GetTouchMode(out TouchMode value);
        bool GetMouseMultiTouchMode(out MouseMode value);
        bool SetTouchMode(TouchMode value);
        bool SetMouseMultiTouchMode(MouseMode value);
        bool FunctionButtonUnlock();
        bool FunctionButtonLock();
        bool MenuButtonUnlock();
        bool MenuButtonLock();
        bool GetBatteryStatus(out int status);
        bool SetHotSwap();
        bool GetAccelerometer(out double[] acceleration);
        bool GetACStatus(out int value);
        bool GetBattery1Percentage(out int value);
        bool GetBattery2Percentage(out int value);
        string GetECVersion();
    }
}
