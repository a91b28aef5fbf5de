/*
 * Holds a pointer to a WMIONativeObject returned by Module1.@new in the constructor and releases
 * it through Module1.delete. Public Dispose calls Dispose(true), which frees the pointer and sets
 * the field to null, then suppresses finalization. Dispose(false) frees it but leaves the field
 * set. GetInstance hands out the raw pointer without checking it.
 */
using System;
using System.Runtime.InteropServices;

namespace CLI
{
    public class HelperClass : IDisposable
    {
        public unsafe HelperClass()
        {
            m_Instance = (WMIONativeObject*)Module1.@new(1ul);
            // Keeps this object reachable at least until the pointer has been stored in the field.
            GC.KeepAlive(this);
        }

        unsafe void DestroyInstance()
        {
            var p = m_Instance;
            // A null pointer is skipped, so a failed allocation or a second Dispose does not reach
            // delete.
            if (p != null)
                Module1.delete(p);
            m_Instance = null;
            GC.KeepAlive(this);
        }

        unsafe void FinalizeInstance()
        {
            var p = m_Instance;
            if (p != null)
                Module1.delete(p);
            GC.KeepAlive(this);
        }

        public unsafe WMIONativeObject* GetInstance() => m_Instance;

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyInstance();
            }
            else
            {
                FinalizeInstance();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected unsafe WMIONativeObject* m_Instance;
    }
}
