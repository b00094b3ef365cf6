using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
    {
    /// <summary>
    /// COM interop declarations. With ComImport and IUnknown layout, method order maps to vtable
    /// slots, so members must not be reordered.
    /// </summary>
    [Guid("B196B286-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    [ComImport]
    public interface IConnectionPoint
        {
        /// <summary>
        /// Returns a cookie that identifies the advise registration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Advise([In][MarshalAs(UnmanagedType.IUnknown)] object pUnkSink, out uint pdwCookie);

        }

    [Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    [ComImport]
    public interface IMbnInterface
        {
        /// <summary>
        /// Property order matters here too: the getter occupies a vtable slot ahead of
        /// GetReadyState.
        /// </summary>
        [DispId(5134)]
        string InterfaceID
            {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            }

        [MethodImpl(MethodImplOptions.InternalCall)]
        MBN_READY_STATE GetReadyState();
        }

    }
