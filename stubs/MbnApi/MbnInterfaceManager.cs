// Stand-in for the Mobile Broadband COM class MbnInterfaceManager that csrfctl and wwanatcommand
// create; see README.md. It is compiled into each program against the program's own MbnApi
// interface declarations. The modems are the MobileBroadband radios of the radio stand-in's file,
// in file order, so both views agree.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Radios;

namespace MbnApi
{
    public class MbnInterfaceManager : IMbnInterfaceManager
    {
        private readonly MbnConnectionPoint radioEvents = new MbnConnectionPoint();

        public Array GetInterfaces()
        {
            return Radio.GetRadiosAsync().GetResults()
                .Where(r => r.Kind == RadioKind.MobileBroadband)
                .Select(r => (IMbnInterface)new MbnInterface(r, radioEvents))
                .ToArray();
        }

        /// <summary>Only the radio-events connection point (IMbnRadioEvents) is offered.</summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IMbnRadioEvents).GUID)
                throw new ArgumentException("No connection point for " + riid);
            ppCP = radioEvents;
        }

        /// <summary>The declarations' placeholder for a native method that is not declared; never called.</summary>
        void IMbnInterfaceManager._VtblGap1_1() { throw new NotSupportedException(); }
    }

    internal class MbnConnectionPoint : IConnectionPoint
    {
        internal readonly Dictionary<uint, IMbnRadioEvents> Sinks = new Dictionary<uint, IMbnRadioEvents>();
        private uint lastCookie;

        public void Advise(object pUnkSink, out uint pdwCookie)
        {
            pdwCookie = ++lastCookie;
            Sinks[pdwCookie] = (IMbnRadioEvents)pUnkSink;
        }

        public void Unadvise(uint dwCookie)
        {
            Sinks.Remove(dwCookie);
        }

        void IConnectionPoint._VtblGap1_2() { throw new NotSupportedException(); }
    }

    internal class MbnInterface : IMbnInterface, IMbnRadio
    {
        private static uint lastRequestID;
        private readonly Radio radio;
        private readonly MbnConnectionPoint radioEvents;

        internal MbnInterface(Radio radio, MbnConnectionPoint radioEvents)
        {
            this.radio = radio;
            this.radioEvents = radioEvents;
        }

        public string InterfaceID { get { return radio.Name; } }

        void IMbnInterface._VtblGap1_2() { throw new NotSupportedException(); }

        void IMbnRadio._VtblGap1_2() { throw new NotSupportedException(); }

        public MBN_READY_STATE GetReadyState()
        {
            return radio.State == RadioState.On ? MBN_READY_STATE.MBN_READY_STATE_INITIALIZED : MBN_READY_STATE.MBN_READY_STATE_OFF;
        }

        /// <summary>Switches the radio, then reports completion to every advised sink.</summary>
        public void SetSoftwareRadioState(MBN_RADIO radioState, out uint requestID)
        {
            requestID = ++lastRequestID;
            RadioAccessStatus status = radio.SetStateAsync(radioState == MBN_RADIO.MBN_RADIO_ON ? RadioState.On : RadioState.Off).GetResults();
            // S_OK, or E_ACCESSDENIED when the radio could not be switched.
            int hresult = status == RadioAccessStatus.Allowed ? 0 : unchecked((int)0x80070005);
            foreach (IMbnRadioEvents sink in radioEvents.Sinks.Values.ToList())
                sink.OnSetSoftwareRadioStateComplete(this, requestID, hresult);
        }
    }
}
