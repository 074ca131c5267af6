// Stand-in for what a native COM source does with the objects it passes in a notification:
// it passes their interface pointers and releases them after the call.
using System;
using System.Runtime.InteropServices;

namespace ComStubs
{
    /// <summary>
    /// The interface pointer of an object for an IID (GetIUnknownForObject + QueryInterface),
    /// IntPtr.Zero when the object lacks the interface; released on Dispose.
    /// </summary>
    public sealed class InterfacePointer : IDisposable
    {
        public IntPtr Pointer { get; private set; }

        public InterfacePointer(object component, Guid iid)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(component);
            IntPtr pointer;
            if (Marshal.QueryInterface(unknown, ref iid, out pointer) != 0)
            {
                pointer = IntPtr.Zero;
            }
            Marshal.Release(unknown);
            Pointer = pointer;
        }

        public void Dispose()
        {
            if (Pointer != IntPtr.Zero)
            {
                Marshal.Release(Pointer);
                Pointer = IntPtr.Zero;
            }
        }
    }
}
