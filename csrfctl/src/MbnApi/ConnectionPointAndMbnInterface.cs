using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace MbnApi
{
    /// <summary>
    /// Enumerates the mobile broadband interfaces present on the device.
    /// </summary>
    [Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IMbnInterfaceManager
    {
        /// <summary>
        /// Holds the slot of GetInterface, which comes before GetInterfaces in the native vtable.
        /// </summary>
        void _VtblGap1_1();

        /// <summary>
        /// Members of an IUnknown-based COM interface map to native vtable slots by declaration
        /// order, so methods must not be reordered or inserted. The returned SAFEARRAY of IUnknown
        /// pointers arrives as an Array whose elements are cast to IMbnInterface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnInterface))]
        Array GetInterfaces();
    }

    /// <summary>
    /// Manages the device radio power state.
    /// </summary>
    [Guid("DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IMbnRadio
    {
        /// <summary>
        /// Holds the slots of the SoftwareRadioState and HardwareRadioState getters, which come
        /// before SetSoftwareRadioState in the native vtable.
        /// </summary>
        void _VtblGap1_2();

        /// <summary>
        /// The request ID only correlates with the later OnSetSoftwareRadioStateComplete callback.
        /// Completion is reported asynchronously, not by this call returning.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSoftwareRadioState([In] MBN_RADIO radioState, out uint requestID);
    }

    /// <summary>
    /// Receives notification events from an IMbnRadio interface.
    /// </summary>
    [Guid("DCDDDAB6-201F-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IMbnRadioEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRadioStateChange([In] [MarshalAs(UnmanagedType.Interface)] IMbnRadio newInterface);

        /// <summary>
        /// The status is received as a raw HRESULT, so failures arrive here instead of being thrown
        /// as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnSetSoftwareRadioStateComplete([In] [MarshalAs(UnmanagedType.Interface)] IMbnRadio newInterface, [In] uint requestID, [In] [MarshalAs(UnmanagedType.Error)] int status);
    }

    /// <summary>
    /// Possible values for the radio state.
    /// </summary>
    [Guid("532A3FE4-BDE6-11DC-A8A8-001321F1405F")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_RADIO")]
    public enum MBN_RADIO
    {
        /// <summary>
        /// Members use implicit values, OFF = 0 and ON = 1, which must match the native constants,
        /// so order matters.
        /// </summary>
        MBN_RADIO_OFF,
        MBN_RADIO_ON
    }

    /// <summary>
    /// Possible values for the ready state.
    /// </summary>
    [Guid("DCBBBAB6-6003-4BBB-AAEE-338E368AF6FA")]
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_READY_STATE")]
    public enum MBN_READY_STATE
    {
        /// <summary>
        /// Values run from 0 in declaration order and must match the native enumeration.
        /// </summary>
        MBN_READY_STATE_OFF,
        MBN_READY_STATE_INITIALIZED,
        MBN_READY_STATE_SIM_NOT_INSERTED,
        MBN_READY_STATE_BAD_SIM,
        MBN_READY_STATE_FAILURE,
        MBN_READY_STATE_NOT_ACTIVATED,
        MBN_READY_STATE_DEVICE_LOCKED,
        MBN_READY_STATE_DEVICE_BLOCKED,
        MBN_READY_STATE_NO_ESIM_PROFILE
    }
}
