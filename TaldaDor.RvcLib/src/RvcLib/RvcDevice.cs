/*
 * Finds a known UVC camera among the DirectShow video inputs, opens it through the native RvcLib
 * wrapper and switches its flash light with I2C writes. ResetCamera picks the DirectShow index,
 * initialises the library and keeps the open handle in _dwDevInst. Flash opens lazily through
 * ResetCamera and then writes to that handle. release uninitialises the library and clears
 * _opened, so a later Flash reopens the camera. GetListCamera builds display names for every video
 * input and backs ListDeviceName.
 */
using System;
using System.Collections.Generic;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using System.Threading;
using DirectShowLib;

namespace TaldaDor.RvcLib
{
    enum CameraList
    {
        None = 0,
        Other,
        HH_8M
    }
    public class RvcDeviceSettings : DeviceSettings
    {
        public RvcDeviceSettings()
        { }
    }

    public class RvcDevice : Device
    {
        int _iCameraId;

        /// <summary>
        /// Each read calls GetListCamera, which initialises the native library and enumerates
        /// devices again, so nothing is cached.
        /// </summary>
        public List<string> ListDeviceName
        {
            get
            {
                return GetListCamera();
            } 
            
        }
        int _iDeviceNum = -1;
        int _dwDevInst;
        bool _opened;
        public RvcDeviceSettings _settings;

        public RvcDevice(string name, RvcDeviceSettings settings, bool enabled = true) : base(name, settings, enabled)
        {
            _settings = settings;
        }
        /// <summary>
        /// Queries DirectShow on every access; RvcLedLightTask reads it so the device is not
        /// enabled when no video input exists.
        /// </summary>
        public int CapDevicesNum
        {
            get
            {
                return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).Length;
            }
        }

        protected override void init()
        {
            System.Threading.Thread.Sleep(100);
            ResetCamera();
        }
        void ResetCamera()
        {
            _iDeviceNum = -1;
            //releas initialization
            _opened = false;
            if ((_iDeviceNum != -1) && (_opened == true))
            {
                reltek8MDLL.RvcLib_UnInitialize(true);
            }

            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if (devices.Length > 0)
            {
                //find capture device
                for (int i = 0; i < devices.Length; i++)
                {
                    // The loop does not stop at a match, so the last matching device wins: with
                    // matches at indexes 0 and 2, _iDeviceNum ends as 2.
                    if ((devices[i].Name == "10.1 TPC") || (devices[i].Name == "IZONE UVC 5M Camera"))
                    {
                        _iDeviceNum = i;
                    }
                }
                if (_iDeviceNum != -1)
                {
                    _log.Info(string.Format("Found camera {0} at index {1}", devices[_iDeviceNum].Name, _iDeviceNum));
                    try
                    {
                        //open device and get device number
                        reltek8MDLL.RvcLib_Initialize(false, true);
                        // UVC_Open receives the DirectShow index, and the returned handle is what
                        // Flash passes to every I2C write.
                        _dwDevInst = reltek8MDLL.UVC_Open(_iDeviceNum);
                        _opened = true;

                    }
                    catch (Exception ex)
                    {
                         // The index is reset and _opened stays false, so the exception reaches
                         // the caller and a later Flash repeats the whole search.
                         _iDeviceNum = -1;
                         throw (ex);
                    }

                }
                else
                {
                    // Without a matching camera the device disables itself and returns without
                    // throwing, leaving _opened false.
                    Enabled = false;
                    _log.Warning("Camera not found.");
                    return;
                }
            }
            else
            {
                Enabled = false;
                _log.Warning("No camera found.");
                return;
            }
        }

        protected override void release()
        {
            // Uninitialises only when a camera was found and opened; _opened is cleared either way
            // so the next Flash runs ResetCamera again.
            if ((_iDeviceNum != -1) && (_opened == true))
            {
                reltek8MDLL.RvcLib_UnInitialize(true);
            }
            _opened = false;
        }
        public List<string> GetListCamera()
        {
            try
            {
                List<string> cameraNames = new List<string>();
                reltek8MDLL.RvcLib_Initialize(false, true);
                DsDevice[] devices;
                _dwDevInst = reltek8MDLL.UVC_Open(_iDeviceNum);
                //search capture device
                devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                if (devices.Length > 0)
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        string szDes = "";
                        // A DevicePath without "vid_" gets an empty description, so a camera named
                        // Cam with such a path is listed as "Cam()".
                        if (devices[i].DevicePath.IndexOf("vid_") != -1)
                        {
                            szDes = devices[i].DevicePath.Substring(20, 17);
                        }
                        cameraNames.Add(devices[i].Name + "(" + szDes + ")");
                    }  

                }
                return cameraNames;

            }
            catch (Exception)
            {
                // Any failure, including one from the native calls, marks the device as errored
                // and yields an empty list instead of throwing.
                SetState(Common.Devices.DeviceState.Error, "Camera error");
                return new List<string>();
            }

        }


        /// <summary>
        /// The parameter Enabled hides the inherited Enabled property, so the branches below follow
        /// the requested state, not the device flag.
        /// </summary>
        public void Flash(bool Enabled)
        {
            try
            {
                if (!_opened)
                {
                    ResetCamera();
                }
                // Checked again because ResetCamera can return without opening when no matching
                // camera exists, and then nothing is written.
                if (_opened)
                {
                    if (Enabled)
                    {
                        byte[] open = { 0x01, 0xA4 };
                        reltek8MDLL.UVC_I2CGenericWrite(_dwDevInst, 0x66, 2, open);
                    }
                    else
                    {
                        //set RegVal1[2] as TC_STD_EN which current is 0x04
                        byte[] open2 = { 0x01, 0x04 };
                        reltek8MDLL.UVC_I2CGenericWrite(_dwDevInst, 0x66, 2, open2);
                    }

                }

            }
            catch (AccessViolationException)
            {
                // Only access violations become an Error state; other exceptions, such as those
                // rethrown by ResetCamera, reach the caller.
                SetState(Common.Devices.DeviceState.Error, "Camera error");
            }
        }
    }
}
