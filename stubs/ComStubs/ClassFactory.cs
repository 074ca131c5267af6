// Stand-in for the CLR's COM class registration on Windows: registers a managed class with the
// COM runtime's class registry (stubs/ole32, CoRegisterClassObject) and creates it when asked,
// as the CLR's COM activation does.
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Proxies;

namespace ComStubs
{
    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }

    /// <summary>
    /// Class factory of one managed class.
    /// </summary>
    public class ClassFactory : IClassFactory
    {
        public const uint CLSCTX_INPROC_SERVER = 0x1;

        private readonly Type type;

        [DllImport("ole32.dll")]
        private static extern int CoRegisterClassObject([In] ref Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        private ClassFactory(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Registers the class under its CLSID (Type.GUID) for the class context given.
        /// </summary>
        public static void Register(Type type, uint classContext)
        {
            Guid clsid = type.GUID;
            uint cookie;
            Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ClassFactory(type), classContext, 0, out cookie));
        }

        /// <summary>
        /// Creates the class through its ProxyAttribute when that is an ICustomFactory, else with its
        /// parameterless constructor, and answers the interface asked for.
        /// </summary>
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ICustomFactory customFactory = Attribute.GetCustomAttribute(type, typeof(ProxyAttribute), true) as ICustomFactory;
            object instance = customFactory != null ? customFactory.CreateInstance(type) : Activator.CreateInstance(type);

            IntPtr unknown = Marshal.GetIUnknownForObject(instance);
            int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            Marshal.Release(unknown);
            return hr;
        }

        public int LockServer(bool fLock)
        {
            return 0;
        }
    }
}
