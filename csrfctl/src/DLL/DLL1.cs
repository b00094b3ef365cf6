/*
 * Declares cdecl P/Invoke entry points into the native dll1.dll. Each takes a uint setting, one
 * also takes a WWAN string, and each returns a uint result.
 */
using System.Runtime.InteropServices;

namespace DLL
    {
    class DLL1
        {
        [DllImport("dll1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint dll_SetCellularFailover(uint setValue);

        [DllImport("dll1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DashONsetBTstatus(uint setValue);

        [DllImport("dll1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DashONsetWIFIstatus(uint setValue);

        /// <summary>
        /// No CharSet is given, so by the .NET default the string parameters here and in
        /// DashONsetWWANlist are marshaled as ANSI text.
        /// </summary>
        [DllImport("dll1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DashONsetWWANstatus(string strWWAN, uint setValue);

        [DllImport("dll1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DashONsetWWANlist(string input);
        }
    }
