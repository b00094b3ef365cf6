using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MbnApi
{
    /// <summary>
    /// Only the methods this tool calls are declared, with a _VtblGap placeholder for the native
    /// methods before them; order in a COM interface declaration defines its vtable, so adding
    /// members requires matching the native layout.
    /// </summary>
    [GuidAttribute("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]

    public interface IMbnInterfaceManager
    {
        /// <summary>
        /// Holds the slot of GetInterface, which comes before GetInterfaces in the native vtable.
        /// </summary>
        void _VtblGap1_1();

        /// <summary>
        /// The SAFEARRAY of IUnknown is marshalled into an Array that Program then casts to
        /// IMbnInterface[].
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnInterface))]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        Array GetInterfaces();

    }

    [GuidAttribute("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]

    public interface IMbnInterface
    {
        /// <summary>
        /// Holds the slots of the InterfaceID getter, GetInterfaceCapability and
        /// GetSubscriberInformation, which come before GetReadyState in the native vtable.
        /// </summary>
        void _VtblGap1_3();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        MBN_READY_STATE GetReadyState();

    }

    [GuidAttribute("DCBBBAB6-6003-4BBB-AAEE-338E368AF6FA")]
    public enum MBN_READY_STATE
    {
        /// <summary>
        /// The values must match the native ready-state numbers, since GetReadyState returns them
        /// as raw integers.
        /// </summary>
        MBN_READY_STATE_OFF = 0x0,
        MBN_READY_STATE_INITIALIZED = 0x1,
        MBN_READY_STATE_SIM_NOT_INSERTED = 0x2,
        MBN_READY_STATE_BAD_SIM = 0x3,
        MBN_READY_STATE_FAILURE = 0x4,
        MBN_READY_STATE_NOT_ACTIVATED = 0x5,
        MBN_READY_STATE_DEVICE_LOCKED = 0x6,
        MBN_READY_STATE_DEVICE_BLOCKED = 0x7,
        MBN_READY_STATE_NO_ESIM_PROFILE = 0x8,
    }
} // namespace MbnApi
