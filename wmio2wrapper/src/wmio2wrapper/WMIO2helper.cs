/*
 * Implements IWMIO as a thin layer over static Module1 functions: each method forwards its
 * arguments, converting enum and byte values to uint or sbyte, and returns the Module1 result
 * unchanged. The constructor creates a CLI.HelperClass, and every method calls its GetInstance
 * first but discards the pointer, so the native calls receive no instance. GC.KeepAlive(this)
 * after each call keeps the wrapper reachable until the native call has returned. The
 * WinIO_WriteCommand methods send fixed pairs of numbers rather than caller values.
 */
using System;
using TaldaDor.Common.Devices; 
using TaldaDor.Common.Model; 

namespace wmio2wrapper
{
    public class WMIO2helper : TaldaDor.Common.Devices.IWMIO
    {
        /// <summary>
        /// Each wrapper allocates its own native object through the helper.
        /// </summary>
        public WMIO2helper()
        {
            _ManagedHelper = new CLI.HelperClass();
        }

        public unsafe bool ModeOpen(OpenMode mode)
        {

            _ManagedHelper.GetInstance();
            // The enum's underlying numeric value is passed as uint; a value outside the named
            // OpenMode members is passed through unchanged.
            var ret = Module1.ModeOpen((uint) mode);
            GC.KeepAlive(this);
            return ret;
        } 

        public unsafe bool ModeClose()
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.ModeClose();
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetDevice(byte flags)
        {

            _ManagedHelper.GetInstance();
            // The cast to sbyte keeps the bit pattern, so flags of 128 and above arrive negative,
            // e.g. 0xFF becomes -1.
            var ret = Module1.SetDevice((sbyte) flags);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetDevice2(byte flags)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetDevice2((sbyte) flags);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetCPUPL1(byte value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetCPUPL1((sbyte) value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetLightSensorOnOff(uint uiValue)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetLightSensorOnOff(uiValue);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetFlashOn()
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetFlashOn();
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetFlashOff()
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetFlashOff();
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetTouchMode(TouchMode value)
        {

            _ManagedHelper.GetInstance();
            // TouchMode is narrowed to sbyte, so only its low eight bits reach Module1.
            var ret = Module1.SetTouchMode((sbyte) value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetMouseMultiTouchMode(MouseMode value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.SetMouseMultiTouchMode((sbyte) value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool FunctionButtonUnlock()
        {

            _ManagedHelper.GetInstance();
            // Lock and unlock for the function button share the first argument 0x5C and differ
            // only in the second, 0x01 versus 0x02.
            var ret = Module1.WinIO_WriteCommand(0x5C, 0x02);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool FunctionButtonLock()
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.WinIO_WriteCommand(0x5C, 0x01);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool MenuButtonUnlock()
        {

            _ManagedHelper.GetInstance();
            // Menu unlock and lock send 0x5A with 0x00 and 0x01, a different pairing of second
            // values from the function button methods above.
            var ret = Module1.WinIO_WriteCommand(0x5A, 0x00);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool MenuButtonLock()
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.WinIO_WriteCommand(0x5A, 0x01);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool SetHotSwap()
        {

            _ManagedHelper.GetInstance();
            // Sends 0x51 with 0x1, the same call shape as the button methods; no method in this
            // class sends any other value with 0x51.
            var ret = Module1.WinIO_WriteCommand(0x51, 0x1);
            GC.KeepAlive(this);
            return ret;
        }


        public unsafe bool GetDevice(out byte status)
        {

            _ManagedHelper.GetInstance();
            // status is assigned by Module1 whatever bool comes back, so callers should check the
            // result before reading it.
            var ret = Module1.GetDevice(out status);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetDevice2(out byte status)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetDevice2(out status);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetTocuhModelVersion(out string model, out string version)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetTocuhModelVersion(out model, out version);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetTouchMode(out TouchMode value)
        {

            _ManagedHelper.GetInstance();
            // The sbyte read back is cast to TouchMode without a range check, so a value matching
            // no named member still arrives as that number; the cast happens even when ret is
            // false.
            var ret = Module1.GetTouchMode(out sbyte mode);
            value = (TouchMode) mode;
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetMouseMultiTouchMode(out MouseMode value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetMouseMultiTouchMode(out sbyte mode);
            value = (MouseMode) mode;
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetBatteryStatus(out int status)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetBatteryStatus(out status);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetAccelerometer(out double[] acceleration)
        {

            _ManagedHelper.GetInstance();
            // The array, including its length, comes straight from Module1; this method neither
            // allocates nor checks it.
            var ret = Module1.GetAccelerometer(out acceleration);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetACStatus(out int value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetACStatus(out value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetBattery1Percentage(out int value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetBattery1Percentage(out value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe bool GetBattery2Percentage(out int value)
        {

            _ManagedHelper.GetInstance();
            var ret = Module1.GetBattery2Percentage(out value);
            GC.KeepAlive(this);
            return ret;
        }

        public unsafe string GetECVersion()
        {

            _ManagedHelper.GetInstance();
            // Unlike the other getters this returns the string itself, with no success flag.
            var ret = Module1.GetECVersion();
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Set once in the constructor; the methods above only call its GetInstance.
        /// </summary>
        CLI.HelperClass _ManagedHelper;
    }
}
