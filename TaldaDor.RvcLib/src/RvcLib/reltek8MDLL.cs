/*
 * Declares the RvcLib.dll entry points called through P/Invoke with the default calling convention
 * and marshalling. UVC_Open returns the handle that UVC_I2CGenericWrite takes as devInst, and
 * UVC_GetDevVIDPIDSN takes raw pointers, so the project must allow unsafe code.
 */
using System.Runtime.InteropServices;

namespace TaldaDor.RvcLib
{
    class reltek8MDLL
    {
        [DllImport("RvcLib.dll")]
        public static extern bool RvcLib_Initialize(bool Log, bool LibType);
        [DllImport("RvcLib.dll")]
        public static extern bool RvcLib_UnInitialize(bool LibType);
        [DllImport("RvcLib.dll")]
        public unsafe static extern bool UVC_GetDevVIDPIDSN(int devInst, ushort* pVID, ushort* pPID, ushort* pRev, System.Text.StringBuilder pSN);
        [DllImport("RvcLib.dll")]
        public static extern int UVC_Open(int index);
        [DllImport("RvcLib.dll")]
        public static extern int UVC_Close(int index);
        [DllImport("RvcLib.dll")]
        public static extern int UVC_I2CGenericWrite(int devInst, byte byI2CSlaveAddr, uint uLength, byte[] lpData);
    }
}
