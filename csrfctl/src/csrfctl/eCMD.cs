/*
 * Declares the eCMD enumeration, whose eleven members take default values 0 through 10 in
 * declaration order.
 */
using System.Management;


using System.Security.Principal;


namespace csrfctl
{
    public enum eCMD
    {
        /// <summary>
        /// As the first member, value 0, this is what an unassigned eCMD field holds.
        /// </summary>
        _cmd_now,
        _cmd_setbt,
        _cmd_setwifi,
        _cmd_setwwan,
        _cmd_status,
        _cmd_wwanget,
        _cmd_wwan1get,
        _cmd_wwan2get,
        _cmd_wwan1set,
        _cmd_wwan2set,
        _cmd_other
    }
}
