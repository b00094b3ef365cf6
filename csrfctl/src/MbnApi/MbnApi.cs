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
        /// Holds the slots of GetConnectionInterface and GetConnectionPointContainer, which come
        /// before Advise in the native vtable.
        /// </summary>
        void _VtblGap1_2();

        /// <summary>
        /// Returns a cookie that identifies the advise registration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Advise([In][MarshalAs(UnmanagedType.IUnknown)] object pUnkSink, out uint pdwCookie);

        /// <summary>
        /// Ends the advise registration that the cookie identifies.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Unadvise([In] uint dwCookie);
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

        /// <summary>
        /// Holds the slots of GetInterfaceCapability and GetSubscriberInformation, which come
        /// between the getter and GetReadyState in the native vtable.
        /// </summary>
        void _VtblGap1_2();

        [MethodImpl(MethodImplOptions.InternalCall)]
        MBN_READY_STATE GetReadyState();
        }

    }
