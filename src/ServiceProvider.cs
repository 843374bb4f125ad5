/*
 * Fetches Visual Studio shell services by casting the DTE2 automation object to the OLE
 * IServiceProvider and querying it with the GUIDs of the requested service and interface types;
 * returns null when no service pointer comes back.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE80;

namespace ZalriLio.SQLQueryKeeper
{
    public class ServiceProvider
    {
        private readonly DTE2 _dte2;

        public ServiceProvider(DTE2 dte2)
        {
            _dte2 = dte2;
        }

        public object GetService(Type serviceType, Type interfaceType)
        {
            var sid = serviceType.GUID;
            var iid = interfaceType.GUID;

            return GetService(sid, iid);
        }

        private object GetService(Guid sid, Guid iid)
        {
            var pServiceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)_dte2;
            IntPtr serviceIntPtr;
            pServiceProvider.QueryService(ref sid, ref iid, out serviceIntPtr);
            object obj;
            if (serviceIntPtr != IntPtr.Zero)
            {
                // GetObjectForIUnknown takes its own reference for the runtime wrapper, so the
                // pointer from QueryService is released in finally to keep the COM reference count
                // balanced even if wrapping throws.
                try { obj = Marshal.GetObjectForIUnknown(serviceIntPtr); }
                finally { Marshal.Release(serviceIntPtr); }
            }
            else
            {
                return null;
            }
            return obj;
        }
    }
}
